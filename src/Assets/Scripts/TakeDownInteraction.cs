/*
 * Offered while the target's character is alive and is not the player; on arrival it kills that
 * character.
 */
using UnityEngine;

public class TakeDownInteraction : ObjectInteraction
{
    public override bool Check(GameObject player, Vector3 pos)
    {
        return GetComponent<CharacterControl>().IsAlive() && GetTarget() != player;
    }

    public override void Interact(GameObject player)
    {
        GetComponent<CharacterControl>().Die();
    }
}
