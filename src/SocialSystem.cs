/*
 * Connects the game to Google Play Games for sign-in, leaderboard display and score reporting, and
 * keeps the signed-in state in Var.loggedIn. Showing the leaderboard signs in first when needed,
 * and a successful sign-in started that way opens the leaderboard itself.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using GooglePlayGames;

public class SocialSystem : MonoBehaviour
{

    public static void ShowLeaderboard()
    {
        if (!Var.loggedIn)
        {
            SocialLogIn(true);
        }
        else
        {
            // Any open loading overlay is closed before the platform leaderboard opens over the
            // game.
            if (MenuScreen.GetByName("IntegrationLoading").open)
            {
                MenuScreen.GetByName("IntegrationLoading").Close(true);
            }
            ((PlayGamesPlatform)Social.Active).ShowLeaderboardUI(Var.leaderboardAndroid);
        }
    }

    public static void OnAddScoreToLeaderborad(long score)
    {
        if (Var.loggedIn)
        {
            // Reports only when both the saved flag and the live authentication say the player is
            // signed in.
            if (Social.localUser.authenticated)
            {
                string leaderboardID = Var.leaderboardIOS;
                leaderboardID = Var.leaderboardAndroid;

                Social.ReportScore(score, leaderboardID, (success) =>
                {
                    if (success)
                        Debug.Log("LEADERBOARD: successfully added score");
                    else
                        Debug.Log("LEADERBOARD: coouldnt add score");
                });
            }
        }
        else
        {
        }
    }

    public static bool SocialLogIn(bool openLeaderBoard = false)
    {
        Debug.Log("LEADERBOARD: starting to log in");
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
        Social.localUser.Authenticate((success) => {
            if (success)
            {
                // loggedIn is set before the call because ShowLeaderboard would otherwise start
                // another sign-in.
                if (openLeaderBoard && !Var.loggedIn)
                {
                    Var.loggedIn = true;
                    ShowLeaderboard();
                }

                Var.loggedIn = true;
                Var.hadSuccessfulLogin = true;
                Var.Save();
                Debug.Log("LEADERBOARD: user logged in");
            }
            else
            {
                Var.loggedIn = false;
                Debug.Log("LEADERBOARD: login failed");
            }
        });
        // Authentication reports back through the callback, so the value returned is whatever
        // Var.loggedIn holds when this line runs.
        return Var.loggedIn;
    }

    public void OnLogOut()
    {
        ((PlayGamesPlatform)Social.Active).SignOut();
    }
}
