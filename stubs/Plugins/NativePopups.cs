// Stand-in for the native message popup plug-in (global namespace: NativePopups): no phone dialog here, the
// message is logged.
using UnityEngine;

public static class NativePopups
{
    public static void ShowMessagePopup(string message, string title)
    {
        Debug.Log("NativePopups: \"" + title + "\": " + message);
    }
}
