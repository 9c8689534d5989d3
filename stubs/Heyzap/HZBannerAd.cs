// Stand-in for the Heyzap ad SDK's banner (Heyzap.HZBannerAd): it draws nothing, it logs what it would do and
// keeps whether a banner is up (none after EngineHost.Reset).
using UnityEngine;

namespace Heyzap
{
    public static class HZBannerAd
    {
        /// <summary>Stand-in only: whether a banner is shown (set by ShowWithOptions, cleared by Destroy).</summary>
        public static bool showing;

        static HZBannerAd()
        {
            EngineHost.Resetting += () => showing = false;
        }

        public static void ShowWithOptions(HZBannerShowOptions showOptions)
        {
            showing = true;
            Debug.Log("Heyzap: would show a banner at the " + (showOptions != null ? showOptions.Position : HZBannerShowOptions.POSITION_BOTTOM));
        }

        public static void Destroy()
        {
            showing = false;
            Debug.Log("Heyzap: would remove the banner");
        }
    }
}
