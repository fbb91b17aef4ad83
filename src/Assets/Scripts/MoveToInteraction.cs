/*
 * Always offered, it sends the player to the exact clicked point instead of beside the target.
 */
using UnityEngine;

public class MoveToInteraction : ObjectInteraction
{
    public override bool Check(GameObject player, Vector3 pos)
    {
        return true;
    }

    public override Vector3 GetDestination(GameObject player, Vector3 pos)
    {
        return pos;
    }
}
