// Stand-in for the Heyzap ad SDK's entry point (Heyzap.HeyzapAds) and its show options (HZIncentivizedShowOptions,
// HZBannerShowOptions): Start and the mediation test suite only log, the GDPR consent is kept. No ad network is
// reached; which ads are ready is up to HZIncentivizedAd.standInReady and HZInterstitialAd.standInReady.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        /// <summary>The consent last passed to SetGdprConsent; null while none was passed (and after EngineHost.Reset).</summary>
        public static bool? gdprConsent;

        static HeyzapAds()
        {
            EngineHost.Resetting += () => gdprConsent = null;
        }

        public static void Start(string publisherId, int flags)
        {
            Debug.Log("Heyzap: started with publisher id " + publisherId + " (flags " + flags + ")");
        }

        public static void SetGdprConsent(bool consent)
        {
            gdprConsent = consent;
            Debug.Log("Heyzap: GDPR consent " + consent);
        }

        public static void ShowMediationTestSuite()
        {
            Debug.Log("Heyzap: would show the mediation test suite");
        }
    }

    public class HZIncentivizedShowOptions
    {
        private string tag = "default";

        /// <summary>The ad's tag, handed back to the display listener; "default" when not set.</summary>
        public string Tag
        {
            get { return tag; }
            set { tag = value ?? "default"; }
        }
    }

    public class HZBannerShowOptions
    {
        public const string POSITION_BOTTOM = "bottom";

        public string Position { get; set; } = POSITION_BOTTOM;
    }
}
