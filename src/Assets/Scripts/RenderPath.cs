/*
 * Draws a navigation path's corners with the LineRenderer fetched in Awake, and hides the line on
 * request.
 */
using UnityEngine;
using UnityEngine.AI;

public class RenderPath : MonoBehaviour
{
    private LineRenderer _line;

    void Awake()
    {
        _line = GetComponent<LineRenderer>();
    }

    public void EnablePath(NavMeshPath path, Vector3 pos, CharacterControl player)
    {
        _line.positionCount = path.corners.Length;
        _line.SetPositions(path.corners);
        _line.enabled = true;
    }

    public void DisablePath()
    {
        _line.enabled = false;
    }
}
