/*
 * Second-chance screen shown after a death, offering either a revive or a level skip, paid with
 * score or a Heyzap rewarded video. Open reads the cost, starts a countdown and fills in the view.
 * Both the countdown and the Cancel button end in gameLogic.CancelRevive, while BuyButton deducts
 * the cost and runs Use. Close stops the countdown, so once a choice closes the screen the timer
 * can no longer cancel the revive.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Heyzap;

public class ReviveScreen : MenuScreen
{
    [Header("Second Chance Screen")]
    public Type type = Type.Revive;
    public Text reviveCostText;
    public GameButton buyReviveButton;
    public GameButton adReviveButton;

    [Header("Models")]
    public GameObject reviveGraphics;
    public GameObject skipLevelGraphics;
    public Transform princeHolder;
    public Animator princeAnimator;

    [Header("Revive counter")]
    public Image progressFill;

    double reviveCost;
    Coroutine reviveCoroutine;

    public override void Open(bool useAnimation = true, bool setPreviousMenu = true)
	{
		base.Open(useAnimation, setPreviousMenu);

        // The cost is read before Refresh, which displays it and compares it with the score.
        reviveCost = Var.GetReviveCost();
        
        reviveCoroutine = StartCoroutine(ReviveSequence());
        Refresh();
	}

	public void BuyButton()
    {
        // Interaction is switched off at once, so a second tap cannot spend the score twice.
        canvasGroup.interactable = false;

        The.gameUI.ClickFeedback();

        The.gameLogic.TakeScore(reviveCost);
        Use();
    }

    /// <summary>
    /// Closes the screen before showing the video, which also stops the countdown.
    /// </summary>
    public void AdButton()
    {
        canvasGroup.interactable = false;
        
        The.gameUI.ClickFeedback();

        if(HZIncentivizedAd.IsAvailable())
        {
            Close();
            HZIncentivizedAd.ShowWithOptions(new HZIncentivizedShowOptions{Tag = "revive"});
            // Resets the interstitial counter after a rewarded video is shown.
            Var.interstitialCount = 0;
        }
    }

    /// <summary>
    /// Close runs before CancelRevive, so the countdown is already stopped and cannot cancel a
    /// second time.
    /// </summary>
    public override void Cancel()
    {
        canvasGroup.interactable = false;
        The.gameUI.ClickFeedback();
        Close();
        The.gameLogic.CancelRevive();
    }

    public override void Close(bool useAnimation = true)
    {
        base.Close(useAnimation);

        if(reviveCoroutine != null)
        {
            StopCoroutine(reviveCoroutine);
        }
    }

    /// <summary>
    /// Closes first, which stops the countdown, then applies the chosen outcome. SkipLevel logs a
    /// completed progression event with the level and death count before advancing.
    /// </summary>
    public void Use()
    {
	    Close();

	    switch(type)
	    {
		    case Type.Revive:
		    	The.gameLogic.Revive();
		    break;

		    case Type.SkipLevel:
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Skip level", "Level " + Var.currentLevel,
                "Deaths " + Var.deathsInLevel);

            The.gameLogic.GotoNextLevel(0.5f);
		    break;
	    }
    }

    public void Refresh()
    {
        reviveGraphics.SetActive(false);
        skipLevelGraphics.SetActive(false);

        switch(type)
	    {
		    case Type.Revive:
                reviveGraphics.SetActive(true);
                princeAnimator.SetBool("Grounded", true);
                princeAnimator.SetBool("Running", false);
                title.text = "REVIVE?";
		    break;

		    case Type.SkipLevel:
                skipLevelGraphics.SetActive(true);
                title.text = "SKIP LEVEL?";
		    break;
	    }

        reviveCostText.text = "    " + reviveCost;

        bool videoAvailable = HZIncentivizedAd.IsAvailable();

        // Requests a video when none is loaded, so one may be ready the next time the screen
        // opens.
        if(!videoAvailable)
        {
            HZIncentivizedAd.Fetch();
        }

        // With the fixed cost of 100, a score of 80 hides the buy button and a score of 150 shows
        // it; the ad button shows only if a video is ready now.
        buyReviveButton.gameObject.SetActive(Var.score >= reviveCost);
        adReviveButton.gameObject.SetActive(videoAvailable);
    }

    /// <summary>
    /// Fills the ring, waits 0.4 s, then drains it to empty over 6 s of scaled time, so it stalls
    /// while the time scale is 0. If nothing stops it, the revive is cancelled and the screen
    /// closes.
    /// </summary>
    IEnumerator ReviveSequence()
    {
        progressFill.fillAmount = 1.0f;
        yield return new WaitForSeconds(0.4f);

        float t = 0;

        while(t < 1.0f)
        {
            t += Time.deltaTime / 6.0f;
            progressFill.fillAmount = Mathf.Lerp(1, 0, t);
            yield return null;
        }

        The.gameLogic.CancelRevive();
        Close();
    }

    public enum Type { Revive, SkipLevel }
}
