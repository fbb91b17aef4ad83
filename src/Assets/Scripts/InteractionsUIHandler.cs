/*
 * Keeps the offered interactions as button objects under this one. Pressing any button runs its
 * action, if it has one, and then removes every button. DoDefaultInteraction presses the first
 * button added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InteractionsUIHandler : MonoBehaviour
{
    private List<GameObject> _items = new List<GameObject>();

    public void ClearUI()
    {
        foreach (var item in _items)
        {
            Destroy(item);
        }
        _items.Clear();
    }

    public void AddInteractionItem(ObjectInteraction oi, GameObject player, Vector3 pos)
    {
        AddItem(oi.GetType().Name, () => player.GetComponent<CharacterControl>().OrderInteraction(oi, pos));
    }

    public void AddCancelUI()
    {
        AddItem("Cancel", null);
    }

    //what pressing the first item does
    public void DoDefaultInteraction()
    {
        if (_items.Count > 0)
        {
            _items[0].GetComponent<Button>().onClick.Invoke();
        }
    }

    void AddItem(string itemName, UnityAction action)
    {
        var item = new GameObject(itemName);
        item.transform.parent = transform;
        var button = item.AddComponent<Button>();
        if (action != null)
        {
            button.onClick.AddListener(action);
        }
        // ClearUI is added after the action, so the action runs first. Cancel has only this
        // listener, so pressing it just clears the list.
        button.onClick.AddListener(ClearUI);
        _items.Add(item);
    }
}
