// Stand-in for the Android local notifications plug-in (global namespace: AndroidNotifications, NotificationIcon):
// no phone here, so a notification is only logged.
using System;
using UnityEngine;

public enum NotificationIcon
{
    Star,
}

public static class AndroidNotifications
{
    public static void CancelAll()
    {
        Debug.Log("AndroidNotifications: all notifications cancelled");
    }

    public static void SendWithAppIcon(TimeSpan delay, string title, string message, Color color, NotificationIcon icon)
    {
        Debug.Log("AndroidNotifications: in " + delay.TotalSeconds + " s, \"" + title + "\": " + message + " (" + icon + " icon, colour " + color + ")");
    }
}
