// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GameAnalytics, GAProgressionStatus): nothing is sent
// anywhere; a progression event is logged.
using UnityEngine;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// Unlike the SDK's enum, this one has no Start member.
    /// </summary>
    public enum GAProgressionStatus
    {
        Undefined,
        Complete,
        Fail,
    }

    public static class GameAnalytics
    {
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Log(progressionStatus, progression01 + ":" + progression02);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03)
        {
            Log(progressionStatus, progression01 + ":" + progression02 + ":" + progression03);
        }

        private static void Log(GAProgressionStatus progressionStatus, string progression)
        {
            Debug.Log("GameAnalytics: progression event " + progressionStatus + " " + progression);
        }
    }
}
