/*
 * Debug panel whose buttons pause the game while it is open, toggle a pattern-name label and the
 * ads flag, nudge the camera offset, and run test actions such as skipping a level, adding score
 * or clearing the save. Enable freezes time and loads Var, and Disable restores time and saves
 * Var. Refresh recolours the indicator images green or red from the current flags and prints the
 * camera offset. Update keeps the label in step with the current pattern of The.gameLogic.
 */
using UnityEngine;
using UnityEngine.UI;
using Heyzap;

public class DebugMenu : MonoBehaviour
{
    public Image tileNameObj;
    public Text tileNameText, cameraYPos;
	public Image removeAdsObj;
    public GameObject debugMenu;

	internal bool debugEnabled = false;
    /// <summary>
    /// Static, so the label choice outlives this component and is shared by every instance of the
    /// menu.
    /// </summary>
    private static bool showTileName = true;

    /// <summary>
    /// Last pattern name written to the label, so Update rewrites the text only when the pattern
    /// changes.
    /// </summary>
    private string currentPatternName = string.Empty;

    private void Start()
    {
        tileNameText.gameObject.SetActive(showTileName);
        // Forced, because debugEnabled starts false and the guarded path would return without
        // hiding the panel.
        Disable(true);
    }

    private void Update()
    {
        if (showTileName && The.gameLogic.currentPattern != null && currentPatternName != The.gameLogic.currentPattern.name)
        {
            currentPatternName = The.gameLogic.currentPattern.name;
            tileNameText.text = "Pattern: " + currentPatternName;
        }
    }

    public void Enable()
    {
        if (!debugMenu || debugEnabled)
            return;

		// A time scale of 0 pauses time-scaled gameplay while the menu is open; Disable sets it
		// back to 1.
		Time.timeScale = 0;
		Var.Load ();
		debugEnabled = true;

        debugMenu.gameObject.SetActive(true);

		Refresh ();
    }

    public void Disable(bool forceDisable)
    {
        // With forceDisable the guard is skipped, so the panel is hidden, time resumed and Var
        // saved even when the menu was never enabled.
        if (!forceDisable)
        {
            if (!debugMenu || !debugEnabled)
                return;
        }

		Time.timeScale = 1;
		debugEnabled = false;

        debugMenu.gameObject.SetActive(false);

        Var.Save();
    }

    public void Refresh()
    {
        if (showTileName)
        {
            tileNameObj.color = Color.green;
        }
        else
        {
            tileNameObj.color = Color.red;
        }

        if (Var.adsEnabled)
        {
            removeAdsObj.color = Color.green;
        }
        else
        {
            removeAdsObj.color = Color.red;
        }

        cameraYPos.text = "Camera y: " + The.gameCamera.normalOffset.y;
    }

    public void ToggleShowTileNames()
    {
        showTileName = !showTileName;
        tileNameText.gameObject.SetActive(showTileName);

        Refresh();
    }

    public void ResetSave()
    {
        // Closing first resumes time and saves before the save is cleared and the game restarted.
        Disable(true);

        Var.ClearSave();

        The.gameLogic.RestartGame();
	}

    public void RegisterNotificationsBtn()
    {
    }

    public void ScheduleNotification()
    {
        AndroidNotifications.CancelAll();
        AndroidNotifications.SendWithAppIcon(System.TimeSpan.FromSeconds (30), "PoP test", "This is a test notification", Color.blue, NotificationIcon.Star);
    }

	public void SkipLevel ()
	{
		Disable (true);

		The.gameLogic.GotoNextLevel (0.5f);
	}

	public void ShowAds()
	{
        HeyzapAds.ShowMediationTestSuite ();
	}

	public void ShowSquare ()
	{
		TelbetorPromo.FetchTelbetorSquare ();
		TelbetorPromo.ShowTelbetorSquare (200, 200);
	}

    public void HideSquare ()
	{
		TelbetorPromo.RemoveTelbetorSquare ();
	}

	public void GiveScore ()
	{
        The.gameLogic.AddScore(Random.Range(1000, 2000));
    }

	public void ToggleRemoveAds ()
	{
		Var.adsEnabled = !Var.adsEnabled;
		Var.Save ();

		Refresh ();
	}

    public void MoveCameraUp()
    {
        Vector3 newCameraOffset = The.gameCamera.normalOffset;
        // Each press shifts y by 0.5, e.g. 2.0 becomes 2.5; Refresh then shows the new value.
        newCameraOffset.y += 0.5f;
        The.gameCamera.normalOffset = newCameraOffset;

        Refresh();
    }

    public void MoveCameraDown()
    {
        Vector3 newCameraOffset = The.gameCamera.normalOffset;
        newCameraOffset.y -= 0.5f;
        The.gameCamera.normalOffset = newCameraOffset;

        Refresh();
    }
}
