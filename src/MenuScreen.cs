using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A screen under GameUI. An open screen is shown and interactable, a closed one hidden and not
/// interactable. Screens open and close independently, so a popup goes over whatever is open and
/// leaves it there.
/// </summary>
public class MenuScreen : MonoBehaviour
{
    /// <summary>
    /// How long the "Open"/"Close" animation takes, in unscaled time.
    /// </summary>
    const float transitionTime = 0.25f;

    static List<MenuScreen> screens = new List<MenuScreen>();

    public static MenuScreen activeScreen;

    public CanvasGroup canvasGroup;
    public Animator anim;
    public Text title;
    internal bool open;

    Coroutine transition;

    /// <summary>
    /// Finds every screen under root, inactive ones too, activates it and closes it at once.
    /// </summary>
    public static void SetupMenuScreens(Transform root)
    {
        screens = new List<MenuScreen>(root.GetComponentsInChildren<MenuScreen>(true));
        foreach (MenuScreen screen in screens)
        {
            screen.gameObject.SetActive(true);
            screen.Close(false);
        }
    }

    /// <summary>
    /// The screen whose object has that name, or null.
    /// </summary>
    public static MenuScreen GetByName(string name)
    {
        foreach (MenuScreen screen in screens)
        {
            if (screen != null && screen.name == name)
            {
                return screen;
            }
        }
        return null;
    }

    public static MenuScreen Open(string name, bool useAnimation = true, bool setPreviousMenu = true)
    {
        return Open(GetByName(name), useAnimation, setPreviousMenu);
    }

    /// <summary>
    /// The loading screen gives way to the first screen opened after it.
    /// </summary>
    public static MenuScreen Open(MenuScreen screen, bool useAnimation = true, bool setPreviousMenu = true)
    {
        MenuScreen loading = GetByName("Loading");
        if (loading && loading != screen && loading.open)
        {
            loading.Close(useAnimation);
        }
        screen.Open(useAnimation, setPreviousMenu);
        return screen;
    }

    /// <summary>
    /// With onlyIfOpen, a screen that is already closed is left alone.
    /// </summary>
    public static void Close(string name, bool useAnimation = true, bool onlyIfOpen = false)
    {
        Close(GetByName(name), useAnimation, onlyIfOpen);
    }

    public static void Close(MenuScreen screen, bool useAnimation = true, bool onlyIfOpen = false)
    {
        if (onlyIfOpen && !screen.open)
        {
            return;
        }

        screen.Close(useAnimation);
    }

    public virtual void Awake()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }
    }

    /// <summary>
    /// Shown at once; with animation it plays "Open" and takes input once the transition is over.
    /// Nothing keeps a previous menu, so setPreviousMenu changes nothing.
    /// </summary>
    public virtual void Open(bool useAnimation = true, bool setPreviousMenu = true)
    {
        open = true;
        StopTransition();

        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;

        if (useAnimation)
        {
            anim.SetTrigger("Open");
            transition = StartCoroutine(EndTransition(true));
        }
        else
        {
            canvasGroup.interactable = true;
        }
    }

    /// <summary>
    /// Takes no input from now on; with animation it plays "Close" and is hidden once the
    /// transition is over.
    /// </summary>
    public virtual void Close(bool useAnimation = true)
    {
        open = false;
        StopTransition();

        canvasGroup.interactable = false;

        if (useAnimation)
        {
            anim.SetTrigger("Close");
            transition = StartCoroutine(EndTransition(false));
        }
        else
        {
            Hide();
        }
    }

    public virtual void Cancel()
    {
        Close();
    }

    void StopTransition()
    {
        if (transition != null)
        {
            StopCoroutine(transition);
            transition = null;
        }
    }

    void Hide()
    {
        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Unscaled time, as screens also open while the game's time is frozen.
    /// </summary>
    IEnumerator EndTransition(bool opening)
    {
        yield return new WaitForSecondsRealtime(transitionTime);

        if (opening)
        {
            canvasGroup.interactable = true;
        }
        else
        {
            Hide();
        }
        transition = null;
    }
}
