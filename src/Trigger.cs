/*
 * Marks a trigger volume with a type and a camera offset that GameCamera adds to its locked point.
 */
using UnityEngine;

public class Trigger : MonoBehaviour
{
    public enum Type
    {
        Generic,
        Pitfall,
        Finish,
        CameraXLock
    }

    public Type type;
    public Vector3 cameraOffset;

    private void OnDrawGizmos()
    {
        Color newColor = Color.yellow;
        switch (type)
        {
            case Type.Generic:
                break;
            case Type.Pitfall:
                newColor = Color.red;
                break;
            case Type.Finish:
                newColor = Color.blue;
                break;
            case Type.CameraXLock:
                newColor = Color.yellow;
                break;
        }

        Gizmos.color = newColor;
        // Draws a cube at the world scale; Generic and CameraXLock both draw yellow.
        Gizmos.DrawCube(transform.position, transform.lossyScale);
    }
}
