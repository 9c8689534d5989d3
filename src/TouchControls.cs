using UnityEngine.EventSystems;

public static class TouchControls
{
    /// <summary>
    /// True while the pointer is over the UI, so a tap on a button isn't also a jump.
    /// </summary>
    public static bool IsPointerBlocked()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }
}
