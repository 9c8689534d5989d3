/*
 * Static front for the native promotion and consent calls, plus message handlers that pause the
 * game while an interstitial is up. The promotion is requested at most once, because the static
 * count is never reset here.
 */
using UnityEngine;

public class TelbetorPromo : MonoBehaviour
{
    public static int popupCount;
    public static bool squareReady;

    private static int showCount = 0;

    public static void RequestTelbetorPromo()
    {
        if (TelbetorPromo.showCount != 0)
        {
            return;
        }
        TelbetorPromo.showCount++;
        TelbetorPromotionAndroid.Show();
    }

    public static void InitTelbetor()
    {
    }

    public static void FetchTelbetorSquare()
    {
    }

    public static void ShowTelbetorSquare(float positionX, float positionY)
    {
    }

    public static void RemoveTelbetorSquare()
    {
    }

    public static void OpenTelbetorGdprWindow()
    {
        TelbetorGDPRAndroid.Show();
    }

    public static bool IsTelbetorCountryGdpr()
    {
        return TelbetorGDPRAndroid.IsTelbetorCountryGdpr();
    }

    /// <summary>
    /// Outside a GDPR country opt-in counts as given; inside one the native flag decides, and a
    /// failed native call there reads as not opted in.
    /// </summary>
    public static bool IsTelbetorGdprOptin()
    {
        if (TelbetorPromo.IsTelbetorCountryGdpr())
        {
            return TelbetorGDPRAndroid.IsTelbetorGdprOptin();
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Freezes game time and shows the fade overlay; the close handler below restores time scale 1
    /// and hides it.
    /// </summary>
    public void interstitielDidLoad(string parameter)
    {
        Time.timeScale = 0f;
        The.gameUI.telbetorFade.SetActive(true);
    }

    public void interstitielDidFailToLoad(string parameter)
    {
    }

    public void interstitielDidClose(string parameter)
    {
        Time.timeScale = 1f;
        The.gameUI.telbetorFade.SetActive(false);
    }

    public void squareIsReady(string parameter)
    {
    }

    public void isGdpr(bool optin)
    {
    }
}
