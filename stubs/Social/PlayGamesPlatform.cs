// Stand-in for Google Play Games' platform (GooglePlayGames.PlayGamesPlatform): no Google service is reached.
// Activate makes it Social.Active; Authenticate signs in a local player and answers true; ReportScore keeps the best
// score of each leaderboard and answers true while signed in, false otherwise; ShowLeaderboardUI logs the leaderboard
// and its best score; SignOut signs out. Everything goes back to nobody signed in, no scores, on EngineHost.Reset.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        public static bool DebugLogEnabled { get; set; }

        /// <summary>Stand-in only: the best score reported to each leaderboard, by leaderboard id.</summary>
        public static readonly Dictionary<string, long> bestScores = new Dictionary<string, long>();

        private static PlayGamesPlatform instance;

        private bool signedIn;

        static PlayGamesPlatform()
        {
            EngineHost.Resetting += () =>
            {
                instance = null;
                bestScores.Clear();
                DebugLogEnabled = false;
            };
        }

        private PlayGamesPlatform()
        {
        }

        /// <summary>Makes the platform Social.Active (the same one each time) and returns it.</summary>
        public static PlayGamesPlatform Activate()
        {
            if (instance == null)
            {
                instance = new PlayGamesPlatform();
            }
            Social.Active = instance;
            return instance;
        }

        public ILocalUser localUser
        {
            get { return this; }
        }

        public bool authenticated
        {
            get { return signedIn; }
        }

        public void Authenticate(Action<bool> callback)
        {
            signedIn = true;
            Debug.Log("PlayGames: local player signed in");
            if (callback != null)
            {
                callback(true);
            }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (signedIn)
            {
                long best;
                if (!bestScores.TryGetValue(board, out best) || score > best)
                {
                    bestScores[board] = score;
                }
                Debug.Log("PlayGames: score " + score + " reported to " + board);
            }
            else
            {
                Debug.Log("PlayGames: can't report score " + score + " to " + board + ", not signed in");
            }

            if (callback != null)
            {
                callback(signedIn);
            }
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            long best;
            string bestText = bestScores.TryGetValue(leaderboardId, out best) ? best.ToString() : "none";
            Debug.Log("PlayGames: would show leaderboard " + leaderboardId + ", best score " + bestText);
        }

        public void SignOut()
        {
            signedIn = false;
            Debug.Log("PlayGames: signed out");
        }
    }
}
