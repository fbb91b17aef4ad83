/*
 * Reads left-button and touch releases as taps or double taps on world objects, skipping releases
 * that finish a drag or began over UI. A tap casts a ray from the main camera, finds the closest
 * object up the hierarchy with ObjectInteraction components and lists in the interaction menu
 * those the current player passes, showing a NavMesh path for move orders. A second tap on the
 * same object runs the menu's default interaction. Start needs "UI/EventSystem",
 * "UI/Canvas/InteractionUI" and a GameManager, and nothing is handled while GameManager reports
 * input blocked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class InputManagerController : MonoBehaviour
{
    private InteractionsUIHandler iui;

    /// <summary>
    /// When the last tap that may begin a double tap happened; 0 means none is pending once play
    /// time exceeds doubleTapTime.
    /// </summary>
    private float lastClickTime;

    public float doubleTapTime = 1.0f;

    public LayerMask layerRaycast;

    private EventSystem eventsystem;
    private GameManager _gm;
    private RenderPath _rp;


    private GameObject takeDownSelector;

    /// <summary>
    /// Transform whose menu the last tap opened; a double tap acts on the default only when it hits
    /// this same one.
    /// </summary>
    private Transform lastTap;

    private bool pressed;
    private bool dragging;
    private bool skipTakedownselect;
    private float draggingMargin = 12.0f; //pixels
    private Vector3 pressPos = Vector3.zero;

    public bool displayPlayerPath = true;

    /// <summary>
    /// Marks a press that began over UI, so its release opens nothing in the world.
    /// </summary>
    private bool downOverUI;
    /// <summary>
    /// Receives OnSelectUI, and OnDeselectUI before the next menu is filled.
    /// </summary>
    private GameObject _selected;

    void Start()
    {
        _gm = FindObjectOfType<GameManager>();
        _rp = GetComponent<RenderPath>();
        eventsystem = GameObject.Find("UI/EventSystem").GetComponent<EventSystem>();

        iui = GameObject.Find("UI/Canvas/InteractionUI").GetComponent<InteractionsUIHandler>();
    }

    public bool IsDragging()
    {
        return dragging;
    }

    void LateUpdate()
    {
        if (_gm.IsAllGameInputBlocked()){
            return;
        }

        if (Input.GetMouseButtonDown(0) && IsInputOverUI())
        {
            downOverUI = true;
        }


        // Must come before the press/release block below, which resets dragging and downOverUI on
        // this same release; the other order would make every release a tap. With doubleTapTime 1,
        // a tap at 5.0 and a release at 5.4 is a double tap.
        if (!dragging && Input.GetMouseButtonUp(0) && !downOverUI)
        {
            if (Time.time - lastClickTime < doubleTapTime)
            {
                OnDoubleTap();
                lastClickTime = 0.0f;
            } else {
                OnTap();

                if (!IsInputOverUI())
                {
                    lastClickTime = Time.time;
                }
                else
                {
                    // A tap over UI leaves no double tap pending.
                    lastClickTime = 0;
                }
            }
        }

       
       

        if (Input.GetMouseButtonDown(0))
        {
            pressed = true;
            pressPos = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            pressed = false;
            dragging = false;
            downOverUI = false;
        }

        // Moving more than 12 pixels from the press point, say 20, turns the press into a drag.
        if (pressed && !dragging && Vector3.Distance(Input.mousePosition, pressPos) > draggingMargin)
        {
            dragging = true;
        }

        //clear last tap by pressing right button
        if (Input.GetMouseButtonDown(1)){
            // The next left release within doubleTapTime then reaches OnDoubleTap, which stops at
            // once since lastTap is null, so that click opens nothing.
            lastTap = null;
            lastClickTime = Time.time;
        }
    }

    /// <summary>
    /// Fills the menu for a given object without a raycast, with Vector3.zero as the position. It
    /// clears lastTap so no double tap follows, and it always returns true.
    /// </summary>
    public bool SelectObject(GameObject objectToSelect)
    {
        lastTap = null;

        iui.ClearUI();
        var oiss = FindInteractions(objectToSelect.transform);
        if (oiss != null && oiss.Length > 0)
        {
            skipTakedownselect = true;
            FillInteractionsUI(oiss, Vector3.zero);
        }
        return true;
    }

    void OnDrag(float xdrag, float ydrag)
    {
    }

    void OnTap()
    {
        // The menu is closed before the UI check, so even a tap on UI clears it.
        lastTap = null;

        lastClickTime = 0.0f;
        iui.ClearUI();
        //check that mouse not over ui
        if (IsInputOverUI())
        {
            return;
        }
        if (Camera.main)
        {
            RaycastHit thit = new RaycastHit();

            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out thit, Mathf.Infinity, layerRaycast))
            {

                ObjectInteraction[] ois = FindInteractions(thit.transform);
                if (ois != null && ois.Length > 0)
                {

                    lastTap = ois[0].transform; // remember last tapped gameobject
                    FillInteractionsUI(ois, thit.point);
                }
            }
        }
    }

    IEnumerator ClearInfoIn(float tm)
    {
        yield return new WaitForSeconds(tm);
    }

    //when double tap on a select, skip player task and 
    // do the default action which is the top first interaction
    void OnDoubleTap()
    {
        // A double tap needs an earlier tap that opened a menu.
        if (lastTap == null) 
        {
            return;
        }
        if (IsInputOverUI())
        {
            return;
        }
        if (Camera.main)
        {
            RaycastHit thit = new RaycastHit();

            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out thit, Mathf.Infinity, layerRaycast))
            {
                ObjectInteraction[] ois = FindInteractions(thit.transform);
                if (ois != null && ois.Length > 0)
                {
                    // Uses the menu that the previous tap built; hitting a different object starts
                    // a new tap instead.
                    if (lastTap == ois[0].transform)
                    {
                        iui.DoDefaultInteraction();
                    }
                    else
                    {
                        OnTap();
                    }
                }
            }
        }
    }

    bool IsInputOverUI()
    {
        // Mouse pointer first, then every active touch by its finger id.
        if (eventsystem.IsPointerOverGameObject())
        {
            return true;
        }

        for (int i = 0; i < Input.touches.Length; i++)
        {
            Touch touch = Input.touches[i];
            int fingerID = touch.fingerId;
            if (EventSystem.current.IsPointerOverGameObject(fingerID))
            {
                return true;
            }
        }
        return false;
    }

    void FillInteractionsUI(ObjectInteraction[] ois, Vector3 pos)
    {

        iui.ClearUI();
        // The old selection is deselected and the current player's order cancelled before the new
        // menu is built.
        _ClearSelection();

        CharacterControl currentPlayer = GameManager.instance.GetCurrentPlayer();
        currentPlayer.OrderCancel(false);
        EnableTakeDownSelector(false);

        foreach (ObjectInteraction oi in ois)
        {

            // Only the first interaction's object becomes selected, because _selected is set on
            // the first pass.
            if (_selected == null)
            {
                _selected = oi.gameObject;
                _selected.SendMessage("OnSelectUI", SendMessageOptions.DontRequireReceiver);
            }

            // An item is added only when the interaction is marked for UI and its Check passes for
            // the current player at the tap point.
            if (oi.showInUI && oi.Check(currentPlayer.gameObject, pos))
            {
                if (displayPlayerPath && oi is MoveToInteraction)
                {
                    NavMeshAgent playerAgent = currentPlayer.GetComponent<NavMeshAgent>();
                    if (playerAgent != null)
                    {
                        NavMeshPath playerPath = new NavMeshPath();
                        // The path is shown only if the agent can compute one to the tap point.
                        if (playerAgent.CalculatePath(pos, playerPath))
                        {
                            _rp.EnablePath(playerPath, pos,currentPlayer);
                        }
                    }
                }
                if (oi is TakeDownInteraction || oi is DragInteraction)
                {
                    // Takedown and drag entries hide any move path already shown.
                    _rp.DisablePath();
                   
                    GameObject target = oi.GetTarget();
                    Vector3 loc = target.transform.position;
                    loc.y += 0.1f;

                    CharacterControl targetCC = target.GetComponent<CharacterControl>();
                    if (targetCC)
                    {
                        loc = targetCC.GetPosition();
                        if (targetCC.IsAlive())
                        {
                            loc.y += 0.1f;
                        }
                        else
                        {
                            loc.y -= 0.1f;
                        }

                    }
                }

                iui.AddInteractionItem(oi, _gm.currentPlayer.gameObject, pos);
            }
        }
        //add last icon
        iui.AddCancelUI();
    }

    void EnableTakeDownSelector(bool enabled)
    {

        if (takeDownSelector != null)
        {
            takeDownSelector.SetActive(enabled);
        }
    }

    void _ClearSelection()
    {
        if (_selected)
        {
            _selected.SendMessage("OnDeselectUI", SendMessageOptions.DontRequireReceiver);
            _selected = null;
        }
    }
    /// <summary>
    /// A hit on any part of a character resolves first to the character root. The parent chain is
    /// then climbed, returning the first object's interactions, or null if none are found.
    /// </summary>
    ObjectInteraction[] FindInteractions(Transform thit)
    {
        Transform t = thit;

        var cc = CharacterUtil.GetCharacterRoot(t.gameObject);
        if (cc)
        {
            t = cc.transform;
        }
        while (t != null)
        {
            ObjectInteraction[] ois = t.gameObject.GetComponents<ObjectInteraction>();
            if (ois != null && ois.Length > 0)
            {
                return ois;
            }
            t = t.parent;
        }
        return null;
    }


}
