using UnityEngine;

/// <summary>
/// Vibrates the phone while the vibration setting (isEnabled) is on.
/// </summary>
public static class Vibration
{
    public static bool isEnabled = true;

    public static void Vibrate()
    {
        if (isEnabled)
        {
            Handheld.Vibrate();
        }
    }

    /// <summary>
    /// A short haptic impact. Handheld has only its plain vibration, so the impact's strength and
    /// kind change nothing here.
    /// </summary>
    public static void Impact(int strength = 0, bool haptic = true)
    {
        Vibrate();
    }
}
