using UnityEngine;

namespace Rennotra
{
    /// <summary>
    /// Keeps the game's settings (sound and vibration, both on by default) in PlayerPrefs.
    /// </summary>
    public static class Prefs
    {
        public static void SaveGameSettings()
        {
            PlayerPrefs.SetInt("sound", Audio.enabled ? 1 : 0);
            PlayerPrefs.SetInt("vibration", Vibration.isEnabled ? 1 : 0);
            PlayerPrefs.Save();
        }

        public static void LoadGameSettings()
        {
            Audio.enabled = PlayerPrefs.GetInt("sound", 1) == 1;
            Vibration.isEnabled = PlayerPrefs.GetInt("vibration", 1) == 1;
        }
    }
}
