/*
 * Holds the inspector-assigned sprites, prefabs and sounds of the game and publishes them through
 * the static The class. Refresh writes this instance and its Sounds and Prefabs groups into
 * The.resources, The.sounds and The.prefabs. It runs on Awake, on every inspector change and every
 * frame, and the component runs in edit mode, so edit-mode scripts such as GameButton find the
 * assets without entering play mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ResourceManager : MonoBehaviour
{
    [System.Serializable]
    public class UIAssets
    {
        [System.Serializable]
        public class Button
        {
            public Sprite normalSprite;
            public Sprite pressedSprite;
        }

        [Header("Buttons")]
        public Sprite disabledButton;
        public Button blueButton;
        public Button greenButton;
        public Button purpleButton;
        public Button yellowButton;
        public Button redButton;

        [Header("Icons")]
        public Sprite currency;
        public Sprite currencyDisabled;
        public Sprite facebookIcon;
        public Sprite instagramIcon;
        public Sprite twitterIcon;
    }


    [System.Serializable]
    public class Prefabs
    {
        [Header("Platforms")]
        public Platform basicPlatform;
        public CrumblingPlatform crumblingPlatform;
        public SpikePlatform spikePlatform;
        public PressurePlate pressurePlate;

        [Header("Effects")]
        public GameEffect wallHitParticles;
        public GameEffect landSoftParticles, landHardParticles;
        public GameEffect footstepParticles;
        public GameEffect jumpParticles;
        public GameEffect jumpTrail;
        public GameEffect ledgeGrabParticles;
    }

    [System.Serializable]
    public class Sounds
    {
        public AudioClip errorSound;

        [Header("Player")]
        public AudioGroup jump;
        public AudioGroup ledgeGrab;
        public AudioGroup footsteps;
        public AudioGroup landSoft, landHard;
        public AudioGroup landDeath, bump, falling, pawnSpiked, pawnSliced, roll, sliding;

        [Header("Items")]
        public AudioGroup collectGem;
        public AudioGroup collectPotion;
        public AudioGroup collectKey;

        [Header("Mechanisms")]
        public AudioGroup movingObject;
        public AudioGroup movingObjectStop;
        public AudioGroup buttonPress;
        public AudioGroup gateOpenClick, gateCloseFast;
        public AudioGroup trampoline;
        public AudioGroup finishDoorsOpening;

        [Header("Traps")]
        public AudioGroup platformCrumble;
        public AudioGroup platformCrash;
        public AudioGroup spikes, slicer;

        [Header("Jingles")]
        public AudioGroup winJingle;
        public AudioGroup deathJingle;

        [Header("UI")]
        public AudioGroup click;
    }

    public Environment debugEnvironment;

    public UIAssets ui = new UIAssets();
    public Prefabs prefabs = new Prefabs();
    public Sounds sounds = new Sounds();

    public void Awake()
    {
        Refresh();
    }

    public void OnValidate()
    {
        Refresh();
    }

    /// <summary>
    /// Registering again every frame restores the static references if anything clears them,
    /// including while editing.
    /// </summary>
    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        // If several instances exist, the last one to refresh is the one other code sees.
        The.resources = this;
        The.sounds = sounds;
        The.prefabs = prefabs;
    }
}
