/*
 * Drives the game's HUD and menus from one scene object. Awake registers it as The.gameUI, builds
 * the MenuScreen registry and caches the named screens. It then snaps the score counter on and the
 * progress bar off without animation. Each frame, LateUpdate pushes level progress into the bar
 * and routes Escape through a fixed priority of popups. Buttons call into game logic, social
 * links, the store and options, and each ends with ClickFeedback. Fades, the loading bar and timed
 * blockers run as coroutines or LeanTween calls kept in fields, so a new request stops the
 * previous one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameUI : MonoBehaviour
{
    [Header("Debug")]
    public GameObject debugContent;
    public GameObject debugMenu;
    public Text fpsCounter;

    [Header("Main Menu")]
    public Image[] mainMenuArcImages;
    public Image mainMenuArcHighlight;

    [Header("In Game")]
    public Image fadeLayer;
    public Text levelNumber;
    public Text progressLevelNumber;
    public Text nextLevelNumber;
    public Text scoreText;
    public FillBar progressBar;
    public GameObject top;
    public Animator progressAnimator;
    public Animator scoreAnimator;
    public FillBar jumpBar;
    /// <summary>
    /// These flags track what is showing, so Enable/Disable calls skip re-triggering an animator
    /// that is already in that state; force bypasses the check.
    /// </summary>
    internal bool progressBarEnabled;
    internal bool scoreCounterEnabled;

    [Header("Misc")]
    public Button[] socialButtons;
    public Text integrationBlockerText;
    public Text errorText;

    [Header("Loading screen")]
    public FillBar loadingBar;
    public GameObject telbetorFade;

    internal MenuScreen mainMenuScreen;
    internal GameOverScreen gameOverScreen;
    internal ReviveScreen secondChanceScreen;
    internal OptionsMenu optionsMenu;
    internal MenuScreen integrationLoadingScreen;
    internal QuitGameScreen quitGameScreen;
    internal MenuScreen errorPopup;
    internal MenuScreen ingameScreen;

    /// <summary>
    /// Highest level progress shown so far; the bar only moves forward unless a refresh is forced.
    /// </summary>
    float levelProgress;
    /// <summary>
    /// Only raised by UpdateLoadingProgress, so code that must lower the bar, such as
    /// RestartSequence, writes this field directly first.
    /// </summary>
    internal float loadingProgress;

    /// <summary>
    /// Handles to running coroutines, kept so a new request can stop the old one before starting
    /// its own.
    /// </summary>
    Coroutine integrationLoadingCoroutine;
    Coroutine loadingBarCoroutine;
    Coroutine fadeCoroutine;

    bool launchedApp;
    bool clikedSocialButton;
    Coroutine socialCoroutine;

    /// <summary>
    /// LeanTween id of the pending blocker auto-close; it is -1 until ShowBlocker first sets it.
    /// </summary>
    internal int popupID = -1;

    void Awake()
	{
        The.gameUI = this;
        // The registry is built before the GetByName lookups below rely on it.
        MenuScreen.SetupMenuScreens(transform);
        MenuScreen.Open("Loading", false);

        mainMenuScreen = MenuScreen.GetByName("MainMenu");
        ingameScreen = MenuScreen.GetByName("InGame");
        // These casts throw InvalidCastException if the named screen does not carry the matching
        // MenuScreen subclass.
        gameOverScreen = (GameOverScreen)MenuScreen.GetByName("GameOver");
        secondChanceScreen = (ReviveScreen)MenuScreen.GetByName("SecondChanceScreen");
        optionsMenu = (OptionsMenu)MenuScreen.GetByName("Options");
        integrationLoadingScreen = MenuScreen.GetByName("IntegrationLoading");
        quitGameScreen = (QuitGameScreen)MenuScreen.GetByName("ExitPopup");
        errorPopup = MenuScreen.GetByName("ErrorPopup");

        loadingBar.SetValue(0.0f);

        // Debug widgets are kept only in development builds.
        if(!Debug.isDebugBuild)
        {
            debugContent.gameObject.SetActive(false);
        }

        // force is needed because both flags start false: without it, DisableProgressBar would
        // return early and leave the animator in its starting state. useAnimation false snaps
        // straight to the end state.
        EnableScoreCounter(true, false);
        DisableProgressBar(true, false);

        RandomiseSocialButtons();
	}

    void Start()
    {
        jumpBar.gameObject.SetActive(false);

        // RefreshProgressBar(true) seeds levelProgress from game logic even if that value is lower
        // than the field; RefreshScore(false) sets the text without firing the GetScore animation.
        RefreshLevel();
        RefreshProgressBar(true);
        RefreshScore(false);
    }

    void LateUpdate()
	{
        // LateUpdate runs after every Update, so the bar reflects progress set during this same
        // frame.
        RefreshProgressBar(false);

        // On Android the back button arrives as Escape, so it follows the same path.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Escape();
        }

        if(Debug.isDebugBuild)
        {
            fpsCounter.text = "FPS: " + Rennotra.Console.instance.fps.ToString("F0");
        }
    }

    /// <summary>
    /// Handles back/Escape in priority order: an interactable options menu closes first, then an
    /// interactable error popup, then an open quit popup is cancelled. Only when none of these
    /// apply and no loading screen is up does it open the quit popup. Each branch returns, so one
    /// press closes one layer.
    /// </summary>
    public void Escape()
    {
        if(optionsMenu.open && optionsMenu.canvasGroup.interactable)
        {
            CloseOptions();
            return;
        }

        if(errorPopup.open && errorPopup.canvasGroup.interactable)
        {
            The.purchaser.CloseErrorPopup();
            return;
        }

        if(quitGameScreen.open)
        {
            quitGameScreen.Cancel();
            return;
        }

        if(!The.gameLogic.loadingScreen)
        {
            MenuScreen.activeScreen = MenuScreen.Open(quitGameScreen);
        }
    }

    /// <summary>
    /// Swaps the main menu for the in-game screen and animates the progress bar and score counter
    /// in; the enable calls do nothing if those are already shown.
    /// </summary>
    public void StartGame()
	{
        MenuScreen.Close(mainMenuScreen);
        MenuScreen.Open(ingameScreen);

        EnableProgressBar();
        EnableScoreCounter();
	}

    /// <summary>
    /// The game-over type is stored in both branches, before choosing between the second-chance
    /// screen and the game-over screen.
    /// </summary>
    public void GameOver(GameOverType type, bool secondChance = false, ReviveScreen.Type secondChanceType = ReviveScreen.Type.Revive)
    {
        gameOverScreen.type = type;

        if(secondChance)
        {
            secondChanceScreen.type = secondChanceType;
            // The in-game screen stays open behind the second-chance screen.
            MenuScreen.Open(secondChanceScreen);
        }
        else
        {
            Ads.CheckTelbetorSquare();

            MenuScreen.Open(gameOverScreen);
            MenuScreen.Close(ingameScreen);

            GameSound gameSound = Audio.PlayClip(The.sounds.deathJingle, 1.0f);

            if(gameSound != null && gameSound.source != null)
            {
                // Marking the jingle's object DontDestroyOnLoad keeps the sound from being cut off
                // when a scene loads, as RestartSequence does.
                DontDestroyOnLoad(gameSound.gameObject);
            }
        }
    }

    public void EnableProgressBar(bool force = false, bool useAnimation = true)
    {
        if(progressBarEnabled && !force)
        {
            return;
        }

        progressBarEnabled = true;
        ToggleAnimatedElement(progressAnimator, progressBarEnabled, useAnimation);
    }

    public void DisableProgressBar(bool force = false, bool useAnimation = true)
    {
        if(!progressBarEnabled && !force)
        {
            return;
        }

        progressBarEnabled = false;
        ToggleAnimatedElement(progressAnimator, progressBarEnabled, useAnimation);
    }

    public void EnableScoreCounter(bool force = false, bool useAnimation = true)
    {
        if(scoreCounterEnabled && !force)
        {
            return;
        }

        scoreCounterEnabled = true;
        ToggleAnimatedElement(scoreAnimator, scoreCounterEnabled, useAnimation);
    }

    public void DisableScoreCounter(bool force = false, bool useAnimation = true)
    {
        if(!scoreCounterEnabled && !force)
        {
            return;
        }

        scoreCounterEnabled = false;
        ToggleAnimatedElement(scoreAnimator, scoreCounterEnabled, useAnimation);
    }

    /// <summary>
    /// With animation, fires the Enable or Disable trigger so the animator transitions. Without
    /// animation, plays the Enabled or Disabled state on layer 0, which skips the transition. The
    /// animator must define both the trigger names and the state names.
    /// </summary>
    void ToggleAnimatedElement(Animator anim, bool toggle, bool useAnimation)
    {
        string trigger = string.Empty;
        string state = string.Empty;

        if(toggle)
        {
            trigger = "Enable";
            state = "Enabled";
        }
        else
        {
            trigger = "Disable";
            state = "Disabled";
        }

        if(useAnimation)
        {
            anim.SetTrigger(trigger);
        }
        else
        {
            anim.Play(state, 0);
        }
    }

    /// <summary>
    /// Tints the main menu arcs from the current world palette; the arc images are tinted only when
    /// a world and its environment exist.
    /// </summary>
    public void RefreshArcGraphics()
    {
        if(The.world != null && The.world.environment != null)
        {
            foreach(Image image in mainMenuArcImages)
            {
                image.color = The.world.palette.arcColor;
            }
        }
        
        mainMenuArcHighlight.color = The.world.palette.arcHighlightColor;
    }

    /// <summary>
    /// Does nothing while the error popup is open, so the loading screen never covers it. Calling
    /// again restarts the two-second timer, so an older call cannot close the screen early.
    /// </summary>
    public void ShowIntegrationLoading(string text = "Contacting Store...")
    {
        if(MenuScreen.GetByName("ErrorPopup").open)
        {
            return;
        }

        MenuScreen.Open(integrationLoadingScreen);
        integrationLoadingScreen.title.text = text;

        if(integrationLoadingCoroutine != null)
        {
            StopCoroutine(integrationLoadingCoroutine);
        }

        integrationLoadingCoroutine = StartCoroutine(IntegrationLoading());
    }

    IEnumerator IntegrationLoading()
    {
        // A realtime wait, so the screen still closes when the time scale is 0.
        yield return new WaitForSecondsRealtime(2.0f);

        MenuScreen.Close(integrationLoadingScreen);
    }

    /// <summary>
    /// hasApp selects the app deep link over the web page; callers decide it with MobileUtility
    /// checks.
    /// </summary>
    public void UseSocial(string webLink, string appLink, bool hasApp)
    {
        if(hasApp)
        {
            Application.OpenURL(appLink);
        }
        else
        {
            Application.OpenURL(webLink);
        }
    }

    public IEnumerator UseSocialDelay()
    {
        yield return new WaitForSecondsRealtime(1.0f);
        launchedApp = false;
    }

    public IEnumerator CheckApp(string webLink)
    {
        yield return new WaitForSeconds(0.50f);

        if(!launchedApp)
        {
            Application.OpenURL(webLink);
        }

        launchedApp = false;
    }

    /// <summary>
    /// Any integration-loading screen is closed when the application pauses, so it is not still up
    /// when the player returns.
    /// </summary>
    void OnApplicationPause() 
    {
        if(clikedSocialButton)
        {
            clikedSocialButton = false;
            launchedApp = true;
        }

        if (MenuScreen.GetByName("IntegrationLoading").open)
        {
            MenuScreen.GetByName("IntegrationLoading").Close();
        }
    }

    /// <summary>
    /// Animates the loading bar from its current value to target along a smooth curve, after a 0.15
    /// s realtime delay. The duration in seconds equals the distance covered: going from 0.2 to 0.7
    /// takes 0.5 s of unscaled time. Each step goes through UpdateLoadingProgress, so the bar never
    /// moves backwards.
    /// </summary>
    public IEnumerator MoveLoadingBarTo(float target)
    {
        yield return new WaitForSecondsRealtime(0.15f);

        float origProgress = loadingProgress;
        float t = 0;
        float duration = (target - origProgress);

        AnimationCurve curve = Rennotra.Math.Curves.CreateSmoothCurve();

        while(t < 1)
        {
            t += Time.unscaledDeltaTime / duration;
            loadingProgress = Mathf.Lerp(origProgress, target, curve.Evaluate(t));

            UpdateLoadingProgress(loadingProgress);

            yield return null;
        }
    }

    /// <summary>
    /// Stopping the running fade first lets the new one start from whatever alpha the layer has
    /// reached.
    /// </summary>
    public void FadeToBlack()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(Fade(true));
    }

    public void FadeToGame()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(Fade(false));
    }

    /// <summary>
    /// Lerps the black layer's alpha from its current value to 1 or 0 in about a third of a second
    /// of unscaled time, because t grows by 3 per second. The layer is switched on first so a
    /// fade-in is visible, and it is switched off only after fading back to the game.
    /// </summary>
    IEnumerator Fade(bool fadeToBlack)
    {
        fadeLayer.gameObject.SetActive(true);

        float t = 0.0f;
        float oldAlpha = fadeLayer.color.a;
        float alpha = oldAlpha;
        float targetAlpha = 0.0f;

        if(fadeToBlack)
        {
            targetAlpha = 1.0f;
        }

        while(t < 1.0f)
        {
            t += Time.unscaledDeltaTime * 3.0f;
            alpha = Mathf.Lerp(oldAlpha, targetAlpha, t);
            fadeLayer.color = new Color(0.0f, 0.0f, 0.0f, alpha);
            yield return null;
        }

        if(!fadeToBlack)
        {
            fadeLayer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the loading screen from its first frame, holds the bar at 0 while fading the world's
    /// ambient volume from 1 to 0 over 0.2 s of scaled time, then reloads the active scene.
    /// </summary>
    public IEnumerator RestartSequence()
    {
        MenuScreen loadScreen = MenuScreen.Open("Loading");
        loadScreen.anim.Play("Open", 0, 0.0f);

        float t = 0;
        float duration = 0.2f;

        while(t < 1.0f)
        {
            // loadingProgress is zeroed directly because UpdateLoadingProgress alone never lowers
            // the bar.
            loadingProgress = 0;
            UpdateLoadingProgress(0);

            t += Time.deltaTime / duration;
            The.world.ambientSource.volume = Mathf.Lerp(1, 0, t);
            yield return null;
        }

        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Keeps the bar from going backwards: with the bar at 0.5, a call with 0.3 leaves it at 0.5,
    /// while a call with 0.8 raises it.
    /// </summary>
    public void UpdateLoadingProgress(float progress)
    {
        if(progress > loadingProgress)
        {
            loadingProgress = progress;
        }

        loadingBar.SetValue(loadingProgress);
    }

    public void OpenOptions()
    {
        optionsMenu.Open();
        ClickFeedback();
    }

    public void CloseOptions()
    {
        optionsMenu.Close();
        ClickFeedback();
    }

    /// <summary>
    /// After opening the store link, covers the UI with the integration-loading screen for up to
    /// two seconds.
    /// </summary>
    public void RateButton()
    {
        Application.OpenURL(Var.playStoreLink);
        ShowBlocker("Opening the store...");
        ClickFeedback();
    }

    public void TwitterButton()
    {
        UseSocial(Var.twitterWebLink, Var.twitterAppLink, MobileUtility.CheckTwitter());
        ClickFeedback();
    }

    public void FacebookButton()
    {
        // Forces the Android page form of the link before opening it.
        Var.facebookAppLink = Var.facebookAppLinkAndroid;
        UseSocial(Var.facebookWebLink, Var.facebookAppLink, MobileUtility.CheckFacebook());
        ClickFeedback();
    }

    public void OpenShop()
    {
        MenuScreen.GetByName("Shop").Open();
        ClickFeedback();
    }

    public void CloseShop()
    {
        MenuScreen.GetByName("Shop").Close();
        ClickFeedback();
    }

    public void FacebookButtonRennotra()
    {
        Var.facebookRennotraAppLink = Var.facebookRennotraAppLinkAndroid;
        UseSocial(Var.facebookRennotraWebLink, Var.facebookRennotraAppLink, MobileUtility.CheckFacebook());
        ClickFeedback();
    }

    public void InstagramButtonRennotra()
    {
        UseSocial(Var.instagramRennotraWebLink, Var.instagramRennotraAppLink, MobileUtility.CheckInstagram());
        ClickFeedback();
    }

    public void LeaderboardsButton()
    {
        SocialSystem.ShowLeaderboard();
        ShowBlocker("Opening leaderboard...");
        ClickFeedback();
    }

    public void InstagramButton()
    {
        UseSocial(Var.instagramWebLink, Var.instagramAppLink, MobileUtility.CheckInstagram());
        ClickFeedback();
    }

    public void PlayButton()
    {
        The.gameLogic.StartGame();
        ClickFeedback();
    }

    /// <summary>
    /// Gives each social button an independent coin flip: a value below 0.5 makes it an Instagram
    /// button, otherwise it becomes Twitter, and the icon and handler are replaced together.
    /// RemoveAllListeners clears only listeners added from code, so listeners set in the Inspector
    /// still fire alongside.
    /// </summary>
    void RandomiseSocialButtons()
    {
        foreach(Button button in socialButtons)
        {
            Button.ButtonClickedEvent onClick = button.onClick;
            // targetGraphic must be an Image, or this cast throws.
            Image image =  (Image)button.targetGraphic;

            onClick.RemoveAllListeners ();

            float v = UnityEngine.Random.value;

            if(v < 0.5f)
            {
                image.sprite = The.resources.ui.instagramIcon;
                onClick.AddListener(() => { InstagramButton(); } );
            }
            else
            {
                image.sprite = The.resources.ui.twitterIcon;
                onClick.AddListener(() => { TwitterButton(); } );
            }
        }

        Var.wonLastRun = false;
    }

    /// <summary>
    /// Cancelling the previous delayed call before scheduling a new one gives the latest blocker
    /// its full two seconds. The open check inside the callback covers a screen that was already
    /// closed, for example by OnApplicationPause.
    /// </summary>
    public void ShowBlocker(string text = "Contacting App Store...")
    {
        MenuScreen.Open("IntegrationLoading");
        integrationBlockerText.text = text;

        LeanTween.cancel(popupID);
        popupID = LeanTween.delayedCall(2.0f, () => 
        { 
            if(MenuScreen.GetByName("IntegrationLoading").open)
            {
                MenuScreen.GetByName("IntegrationLoading").Close();
            }
        }).id;
    }

    /// <summary>
    /// Shared tap response: a click sound plus a haptic impact.
    /// </summary>
    public void ClickFeedback()
    {
        Audio.PlayClip(The.sounds.click);
        Vibration.Impact();
    }

    /// <summary>
    /// Passing false updates the text without the GetScore animation, as Start does.
    /// </summary>
    internal void RefreshScore(bool useAnimation = true)
    {
        scoreText.text = Rennotra.Math.Math.GetNumberWithSuffix(Var.score);

        if(useAnimation)
        {
            scoreAnimator.SetTrigger("GetScore");
        }
    }

    /// <summary>
    /// At level 3, the header reads LEVEL followed by the formatted 3, and the bar's two ends show
    /// the formatted 3 and 4.
    /// </summary>
    internal void RefreshLevel()
    {
        levelNumber.text = "LEVEL " + Rennotra.Math.Math.GetNumberWithSuffix(Var.currentLevel);
        progressLevelNumber.text = Rennotra.Math.Math.GetNumberWithSuffix(Var.currentLevel);
        nextLevelNumber.text = Rennotra.Math.Math.GetNumberWithSuffix(Var.currentLevel + 1);
    }

    /// <summary>
    /// Holds the highest value seen: if game logic reports 0.4 after 0.6 was shown, the bar stays
    /// at 0.6 until a forced refresh accepts 0.4.
    /// </summary>
    internal void RefreshProgressBar(bool force)
    {
        if(The.gameLogic.levelProgress > levelProgress || force)
        {
            levelProgress = The.gameLogic.levelProgress;
        }

        progressBar.SetValue(levelProgress);
    }
}
