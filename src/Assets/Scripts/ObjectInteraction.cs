using UnityEngine;

public abstract class ObjectInteraction : MonoBehaviour
{
    public bool showInUI = true;

    //whether it is offered to the player now
    public abstract bool Check(GameObject player, Vector3 pos);

    public GameObject GetTarget()
    {
        return gameObject;
    }

    //where the player walks to carry it out: beside the target
    public virtual Vector3 GetDestination(GameObject player, Vector3 pos)
    {
        var target = GetTarget().transform.position;
        return target + (player.transform.position - target).normalized;
    }

    //what the player does on arrival
    public virtual void Interact(GameObject player)
    {
    }
}
