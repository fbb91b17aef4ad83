/*
 * Finds the nearest CharacterControl on an object or its ancestors, and tells whether an object
 * sits under a character rather than being it.
 */
using UnityEngine;

public static class CharacterUtil
{
    public static CharacterControl GetCharacterRoot(GameObject go)
    {
        // The walk starts at the object itself, so its own component wins over a parent's.
        for (var t = go.transform; t != null; t = t.parent)
        {
            var cc = t.GetComponent<CharacterControl>();
            if (cc)
            {
                return cc;
            }
        }
        return null;
    }

    //a part of a character, not the character's own object
    public static bool IsCharacterChild(GameObject go)
    {
        var cc = GetCharacterRoot(go);
        return cc && cc.gameObject != go;
    }
}
