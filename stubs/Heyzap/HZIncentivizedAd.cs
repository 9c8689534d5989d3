// Stand-in for the Heyzap ad SDK's rewarded video and interstitial ads (Heyzap.HZIncentivizedAd, Heyzap.HZInterstitialAd).
// No ad is ready unless a test's own call sets standInReady; Fetch changes nothing. Showing a ready ad uses it up and
// tells the display listener at once that it was shown, for a rewarded ad that it completed, and that it was hidden,
// each with the ad's tag; showing one that isn't ready tells it "failed".
using UnityEngine;

namespace Heyzap
{
    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string state, string tag);

        /// <summary>Stand-in only: whether a rewarded ad is ready. Only a test sets it; false again after EngineHost.Reset.</summary>
        public static bool standInReady;

        /// <summary>Stand-in only: rewarded ads shown since the last EngineHost.Reset.</summary>
        public static int shownCount;

        // Kept across EngineHost.Reset, like the game's own statics that decide whether to set it again.
        private static AdDisplayListener displayListener;

        static HZIncentivizedAd()
        {
            EngineHost.Resetting += () =>
            {
                standInReady = false;
                shownCount = 0;
            };
        }

        public static void Fetch()
        {
            // No ad network here: readiness only changes through standInReady.
        }

        public static bool IsAvailable()
        {
            return standInReady;
        }

        public static void ShowWithOptions(HZIncentivizedShowOptions showOptions)
        {
            string tag = showOptions != null ? showOptions.Tag : "default";

            if (!standInReady)
            {
                Tell("failed", tag);
                return;
            }

            standInReady = false;
            shownCount++;
            Debug.Log("Heyzap: showing a rewarded ad, tag " + tag);
            Tell("show", tag);
            Tell("incentivized_result_complete", tag);
            Tell("hide", tag);
        }

        public static void SetDisplayListener(AdDisplayListener listener)
        {
            displayListener = listener;
        }

        private static void Tell(string state, string tag)
        {
            if (displayListener != null)
            {
                displayListener(state, tag);
            }
        }
    }

    public static class HZInterstitialAd
    {
        /// <summary>Stand-in only: whether an interstitial is ready. Only a test sets it; false again after EngineHost.Reset.</summary>
        public static bool standInReady;

        /// <summary>Stand-in only: interstitials shown since the last EngineHost.Reset.</summary>
        public static int shownCount;

        static HZInterstitialAd()
        {
            EngineHost.Resetting += () =>
            {
                standInReady = false;
                shownCount = 0;
            };
        }

        public static void Fetch()
        {
            // No ad network here: readiness only changes through standInReady.
        }

        public static bool IsAvailable()
        {
            return standInReady;
        }

        public static void Show()
        {
            if (!standInReady)
            {
                Debug.Log("Heyzap: no interstitial ready to show");
                return;
            }

            standInReady = false;
            shownCount++;
            Debug.Log("Heyzap: showing an interstitial, tag default");
        }
    }
}
