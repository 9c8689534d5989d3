using Heyzap;

/// <summary>
/// The ad side of the game: starts the ad SDK, paces interstitials and the promotion square, and
/// hands the rewarded ad's result on.
/// </summary>
public static class Ads
{
    const string publisherId = "PUBLISHER_ID";

    /// <summary>
    /// The consent is passed to the SDK before this is called.
    /// </summary>
    public static void StartAds()
    {
        HeyzapAds.Start(publisherId, HeyzapAds.FLAG_NO_OPTIONS);
        HZIncentivizedAd.SetDisplayListener(OnIncentivizedDisplay);
        HZIncentivizedAd.Fetch();
        HZInterstitialAd.Fetch();
        HZBannerAd.ShowWithOptions(new HZBannerShowOptions { Position = HZBannerShowOptions.POSITION_BOTTOM });
    }

    /// <summary>
    /// A completed "revive" ad takes the second-chance offer; one that isn't completed cancels it, as
    /// the offer closed when the ad was asked for.
    /// </summary>
    static void OnIncentivizedDisplay(string state, string tag)
    {
        if (tag != "revive")
        {
            return;
        }

        if (state == "incentivized_result_complete")
        {
            The.gameUI.secondChanceScreen.Use();
        }
        else if (state == "incentivized_result_incomplete")
        {
            The.gameLogic.CancelRevive();
        }
    }

    /// <summary>
    /// Every interstitialFrequency-th try shows an interstitial, if one is ready; the count starts
    /// again after it is shown.
    /// </summary>
    public static void TryInterstitial()
    {
        Var.interstitialTried = true;

        if (!Var.adsEnabled)
        {
            return;
        }

        Var.interstitialCount++;
        if (Var.interstitialCount >= Var.interstitialFrequency && HZInterstitialAd.IsAvailable())
        {
            HZInterstitialAd.Show();
            Var.interstitialCount = 0;
        }
    }

    /// <summary>
    /// The promotion square comes up once every telbetorSquareWaitTime calls.
    /// </summary>
    public static void CheckTelbetorSquare()
    {
        if (!Var.adsEnabled)
        {
            return;
        }

        Var.telbetorSquareWaits++;
        if (Var.telbetorSquareWaits >= Var.telbetorSquareWaitTime)
        {
            TelbetorPromo.FetchTelbetorSquare();
            TelbetorPromo.ShowTelbetorSquare(0.5f, 0.5f);
            Var.telbetorSquareWaits = 0;
        }
    }
}
