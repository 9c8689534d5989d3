/*
 * Options screen that toggles sound and vibration, starts the privacy, restore-purchases and
 * remove-ads flows, and mirrors the current settings in its checkmarks. Opening the screen and
 * every toggle call Refresh, and each toggle saves settings right after the change.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MenuScreen
{
    [Header("Options menu")]
    public Button soundButton;
    public Button vibrationButton;
    public GameObject soundCheckmark;
    public GameObject vibrationCheckmark;
    public GameButton removeAdsButton;

	/// <summary>
	/// Registers itself as The.optionsMenu after the base setup.
	/// </summary>
	public override void Awake()
	{
        base.Awake();
        The.optionsMenu = this;
	}

    public override void Open(bool useAnimation = true, bool setPreviousMenu = true)
    {
        base.Open(useAnimation, setPreviousMenu);
        Refresh();
    }

    /// <summary>
    /// Flips the flag, redraws the checkmark, then saves so the choice persists.
    /// </summary>
    public void ToggleSound()
    {
        Audio.enabled = !Audio.enabled;
        Refresh();
        Rennotra.Prefs.SaveGameSettings();
        The.gameUI.ClickFeedback();
    }

    public void ToggleVibration()
    {
        Vibration.isEnabled = !Vibration.isEnabled;
        Refresh();
        Rennotra.Prefs.SaveGameSettings();
        The.gameUI.ClickFeedback();

        Vibration.Vibrate();
    }
    public void RestorePurchasesButton()
    {
        The.gameUI.ClickFeedback();
        The.purchaser.RestorePurchases();
    }

    public void PrivacyButton()
    {
        The.gameUI.ClickFeedback();

        // Players in GDPR countries get the Telbetor consent window instead of the policy page.
        if (TelbetorPromo.IsTelbetorCountryGdpr())
        {
            TelbetorPromo.OpenTelbetorGdprWindow();
        }
        else
        {
            Application.OpenURL(Var.privacyPolicyLink);
        }
    }

    public void NoAdsButton()
    {
        The.gameUI.ClickFeedback();
        The.purchaser.BuyRemoveAds();
    }

    public void Refresh()
    {
        soundCheckmark.SetActive(Audio.enabled);
        vibrationCheckmark.SetActive(Vibration.isEnabled);

        // The remove-ads button is enabled only while ads are still on.
        if(Var.adsEnabled)
        {
            removeAdsButton.Enable();
        }
        else
        {
            removeAdsButton.Disable();
        }
    }
}
