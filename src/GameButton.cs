/*
 * Styles a UI Button from its active flag and chosen colour, taking sprites from the shared
 * ResourceManager reached through The.resources. Refresh first looks up the Button, its Image
 * target graphic and an optional Animator. It then either applies the disabled sprite and makes
 * the button non-interactive, or applies the normal and pressed sprites of the selected colour. An
 * optional currency icon and a pair of graphics variations follow the same state. Enable and
 * Disable call Refresh only when the flag actually changes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[ExecuteInEditMode]
public class GameButton : MonoBehaviour
{
    public bool active = true;
    public enum ColorType
    {
        Blue, Green, Purple, Yellow, Red
    }
    public ColorType color;
    [HideInInspector]
	public ColorType oldColor;
    public Image currencyImage;

	[Header("Graphics Variations")]
	public RectTransform enabledGraphics;
	public RectTransform disabledGraphics;

	Button button;
	Image buttonImage;
    Animator animator;

    public void Update()
    {
    }

    public void Refresh()
    {
        FindComponents();

        // Returns unchanged when the ResourceManager has not registered itself yet or the target
        // graphic is not an Image.
        if (!button || !buttonImage || !The.resources)
            return;
        

        if (!active)
        {
            if (animator)
            {
                animator.enabled = false;
            }

            buttonImage.sprite = The.resources.ui.disabledButton;
            button.interactable = false;
            if (currencyImage)
            {
                currencyImage.sprite = The.resources.ui.currencyDisabled;
            }

			SetGraphicsActive (false);
		}
        else
        {
            button.interactable = true;
            ResourceManager.UIAssets.Button uiButton = null;

            switch (color)
            {
                case ColorType.Blue:
                    uiButton = The.resources.ui.blueButton;
                    break;
                case ColorType.Green:
                    uiButton = The.resources.ui.greenButton;
                    break;
                case ColorType.Purple:
                    uiButton = The.resources.ui.purpleButton;
                    break;
                case ColorType.Yellow:
                    uiButton = The.resources.ui.yellowButton;
                    break;
                case ColorType.Red:
                    uiButton = The.resources.ui.redButton;
                    break;
            }

            if (uiButton != null)
            {
				buttonImage.sprite = uiButton.normalSprite;

                SpriteState spriteState = new SpriteState();
                // Starts from the button's current sprite state so its other sprites are kept,
                // then replaces the pressed sprite and clears the disabled one.
                spriteState = button.spriteState;
				spriteState.pressedSprite = uiButton.pressedSprite;
				spriteState.disabledSprite = null;
				button.spriteState = spriteState;
            }
            if (currencyImage)
            {
                currencyImage.sprite = The.resources.ui.currency;
            }

			SetGraphicsActive (true);
        }
    }

	void SetGraphicsActive (bool act)
	{
		if (!enabledGraphics || !disabledGraphics)
			return;

		// Both are hidden first so exactly one variation is visible afterwards.
		enabledGraphics.gameObject.SetActive (false);
		disabledGraphics.gameObject.SetActive (false);

		if (act)
		{
			enabledGraphics.gameObject.SetActive (true);
		}
		else {
			disabledGraphics.gameObject.SetActive (true);
		}
	}

	void FindComponents()
    {
        if (!button)
        {
            button = GetComponent<Button>();
        }
        // buttonImage stays unset when the target graphic is missing or is not an Image, which
        // makes Refresh return early.
        if (button && button.targetGraphic is Image)
        {
            buttonImage = (Image)button.targetGraphic;
        }
        if (!animator)
        {
            animator = GetComponent<Animator>();
        }
    }
    
    /// <summary>
    /// Runs when the component is added or reset in the editor, so the default styling shows up
    /// immediately.
    /// </summary>
    void Reset()
    {
        Refresh();
    }

    public void Enable()
    {
        if (active)
            return;

        active = true;

        Refresh();
    }

    public void Disable()
    {
        if (!active)
            return;

        active = false;

        Refresh();
    }
}
