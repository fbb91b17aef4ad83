using UnityEngine;

public class DragInteraction : ObjectInteraction
{
    private bool _dragged;

    public override bool Check(GameObject player, Vector3 pos)
    {
        return !GetComponent<CharacterControl>().IsAlive() && !_dragged;
    }

    //from now on the body moves with the player
    public override void Interact(GameObject player)
    {
        _dragged = true;
        transform.parent = player.transform;
    }
}
