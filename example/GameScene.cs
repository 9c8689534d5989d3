/*
 * Assembles the playable scene from code alone: a ResourceManager of blank prefabs, sounds and
 * sprites, a GameLogic with its levels and difficulty tables, and the World with its environments.
 * It also builds the background and main cameras, the player rig and the full UI canvas, with
 * every button wired to its handler. Build runs these steps in a fixed order because some
 * components look others up when they wake. Prefabs are made under one shared inactive holder,
 * which ResourcePrefab creates on first use and BuildResources clears for each build. The player
 * and the ragdoll share one bone layout, built by Bones.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Builds the "Game" scene in code: the objects, their fields and the wired buttons that the saved
/// scene would hold. All art and sound are blank placeholders.
/// </summary>
public static class GameScene
{
    public static void Build()
    {
        // Resources come first: GameUI.Awake reads The.resources for the social buttons.
        BuildResources();

        GameLogic logic = Add<GameLogic>(Obj("GameLogic"));
        // Level 2 is the only manual level: its length is 0 and its start patterns are listed in
        // order. The two random levels get no start patterns and differ in length (60 and 150) and
        // in top difficulty.
        logic.levels = new[]
        {
            MakeLevel("Level 1", Level.ProgressionType.Random, 60, 1, 1),
            MakeLevel("Level 2", Level.ProgressionType.Manual, 0, 1, 2, "Run", "Crumble", "Ledges", "Mechanism"),
            MakeLevel("Level 3", Level.ProgressionType.Random, 150, 1, 2),
        };
        UnlockedPatterns late = ScriptableObject.CreateInstance<UnlockedPatterns>();
        late.name = "Late patterns";
        late.PatternsToUnlock = new[] { "Wall" };
        late.UnlockPatternsAtLevel = 20;
        logic.LateLevelPatterns = new[] { late };
        logic.tutorialPatterns = new[] { "Tutorial" };
        // The First20 tables have twenty entries and the Next10 tables have ten. At every index
        // the minimum never exceeds the maximum (index 6, for example, is 2 to 3), and any edit
        // should keep that.
        logic.First20LvlMinDiff = new[] { 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3, 3 };
        logic.First20LvlMaxDiff = new[] { 1, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3 };
        logic.Next10LvlMinDiff = new[] { 2, 2, 2, 2, 2, 3, 3, 3, 3, 3 };
        logic.Next10LvlMaxDiff = new[] { 3, 3, 3, 3, 3, 3, 3, 3, 3, 3 };
        logic.startingLevelLenght = 60;
        logic.levelLengthStep = 20;
        // The mask has only bit 8 set (256), the layer Pieces.Solid gives every block, platform
        // and ledge.
        logic.solidLayers = 1 << SolidLayer;
        // An empty array, not null: the scene has no skins.
        logic.skins = new Skin[0];

        BuildWorld();

        Background background = Add<Background>(Obj("Background"));
        background.cam = Add<Camera>(background.gameObject);
        // The gradient image sits under its own UI object inside Background, apart from the GameUI
        // canvas.
        background.gradient = Image("Gradient", UI("BackgroundCanvas", background.transform).transform);

        GameObject cameraObject = Obj("Main Camera");
        Add<Camera>(cameraObject).fieldOfView = 40;
        Add<GameCamera>(cameraObject);

        BuildPlayer();
        BuildUI();

        // Purchaser is added only after BuildUI; the shop and error-popup buttons allow for that
        // order.
        Add<Purchaser>(Obj("Purchaser"));
        Add<Rennotra.Console>(Obj("Console"));
        // Host.Click invokes onClick directly, so scripted clicks skip this EventSystem; it serves
        // pointer input.
        Add<EventSystem>(Obj("EventSystem"));
    }

    static Level MakeLevel(string name, Level.ProgressionType type, float length, int min, int max, params string[] startPatterns)
    {
        // Every level ends in the "End" pattern; when no start patterns are passed, params yields
        // an empty array, not null.
        Level level = ScriptableObject.CreateInstance<Level>();
        level.name = name;
        level.progressionType = type;
        level.length = length;
        level.minDifficulty = min;
        level.maxDifficulty = max;
        level.startPatterns = startPatterns;
        level.endPattern = "End";
        return level;
    }

    static void BuildWorld()
    {
        World world = Add<World>(Obj("World"));
        string[] names = { "Dungeon", "Palace", "Ruins", "Temple" };
        // Four environments, in the order listed, each a full set of blank meshes from
        // MakeEnvironment.
        world.environments = new Environment[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            world.environments[i] = MakeEnvironment(names[i]);
        }
        world.environmentSwitchFrequency = 2;

        world.sunLight = Add<Light>(Obj("Sun", world.transform, 0, 20, -10));
        world.sunLight.intensity = 1;

        GameObject ambient = Obj("Ambient", world.transform);
        GameSound ambientSound = Add<GameSound>(ambient);
        ambientSound.source = Add<AudioSource>(ambient);
        // The ambient source loops; world.ambientSource holds the GameSound wrapper, not the
        // AudioSource itself.
        ambientSound.source.loop = true;
        world.ambientSource = ambientSound;
    }

    static Environment MakeEnvironment(string name)
    {
        Environment env = ScriptableObject.CreateInstance<Environment>();
        env.name = name;
        // Each environment gets a day and a night palette; see Palette for how the shade picks the
        // colours. The ambiance clip is ten seconds, 10000 samples.
        env.palettes = new[] { Palette(name + " day", 0.3f), Palette(name + " night", 0.1f) };
        env.ambiance = Clip(name + " ambiance", 10);
        // Mesh names repeat across environments; only the debris prefab carries the environment's
        // name.
        env.blockBackground = Mesh("Block background");
        env.wholeBrick = Mesh("Brick");
        env.smallCornerBrick = Mesh("Small corner brick");
        env.bigCornerBrick = Mesh("Big corner brick");
        env.basicPlatform = Mesh("Platform");
        env.pressurePlatePlatform = Mesh("Pressure plate");
        env.crumblingPlatform = Mesh("Crumbling platform");
        env.spikesPlatform = Mesh("Spikes platform");
        // Each decoration list holds one blank mesh, so none of these arrays is empty.
        env.underPlatformDecorations = new[] { Mesh("Under platform") };
        env.torches = new[] { Mesh("Torch") };
        env.windows = new[] { Mesh("Window") };
        env.debris = new[] { Mesh("Debris") };
        env.pillars = new[] { Mesh("Pillar") };
        env.backgroundBricks = new[] { Mesh("Background bricks") };
        env.ledges = new[] { Mesh("Ledge") };
        env.LargeColumnsBottom = Mesh("Column bottom");
        env.LargeColumnsMiddle = Mesh("Column middle");
        env.LargeColumnsTop = Mesh("Column top");
        env.gateBarsMesh = Mesh("Gate bars");
        env.endDoorBase = Mesh("Door base");
        env.endDoors = Mesh("Doors");
        env.trampolineBase = Mesh("Trampoline base");
        // The debris effect is built under the shared prefab holder, so it stays inactive like the
        // resource prefabs.
        env.platformDebris = ResourcePrefab<GameEffect>(name + " debris", holder => Effect(name + " debris", holder));
        return env;
    }

    static EnvPalette Palette(string name, float shade)
    {
        // Colours derive from shade. At 0.3 (day) the background is (0.3, 0.3, 0.4), the gradient
        // is on with colour (0.5, 0.3, 0.3) and the sun intensity is 1.3. At 0.1 (night) the
        // background is (0.1, 0.1, 0.2), there is no gradient since 0.1 is not above 0.2, and the
        // sun intensity is 1.1.
        return new EnvPalette
        {
            material = Material(name),
            backgroundColor = new Color(shade, shade, shade + 0.1f, 1),
            useGradient = shade > 0.2f,
            gradientColor = new Color(shade + 0.2f, shade, shade, 1),
            sunColor = Color.white,
            sunIntensity = 1 + shade,
            ambientColor = new Color(0.5f, 0.5f, 0.5f, 1),
            ambientIntensity = 1,
            arcColor = new Color(1, 0.8f, 0.2f, 1),
            arcHighlightColor = Color.white,
        };
    }

    /// <summary>
    /// Prefab assets live under one inactive holder, so that, like assets, they get no callbacks.
    /// </summary>
    static Transform prefabHolder;

    static T ResourcePrefab<T>(string name, System.Func<Transform, T> make) where T : Component
    {
        // Unity's bool test is false both for a holder never set and for a destroyed one; either
        // case makes a new inactive holder named Prefabs at the scene root.
        if (!prefabHolder)
        {
            prefabHolder = Obj("Prefabs").transform;
            prefabHolder.gameObject.SetActive(false);
        }
        // The callback builds its prefab as a child of the holder and returns the component to
        // store.
        return make(prefabHolder);
    }

    static void BuildResources()
    {
        // Clearing the field makes each build start its own holder instead of parenting into one
        // from an earlier build.
        prefabHolder = null;
        ResourceManager resources = Add<ResourceManager>(Obj("ResourceManager"));

        ResourceManager.Prefabs prefabs = resources.prefabs;
        // These platform prefabs span x -1 to 1 at top 0 under the holder. Spikes takes a centre x
        // and is two units wide by its own rule.
        prefabs.basicPlatform = ResourcePrefab("Platform", h => Pieces.Platform(h, -1, 1, 0));
        prefabs.crumblingPlatform = ResourcePrefab("Crumbling", h => Pieces.Crumbling(h, -1, 1, 0));
        prefabs.spikePlatform = ResourcePrefab("Spikes", h => Pieces.Spikes(h, 0, 0));
        prefabs.pressurePlate = ResourcePrefab("Plate", h => Pieces.Plate(h, -1, 1, 0));
        prefabs.wallHitParticles = ResourcePrefab("Wall hit", h => Effect("Wall hit", h));
        prefabs.landSoftParticles = ResourcePrefab("Land soft", h => Effect("Land soft", h));
        prefabs.landHardParticles = ResourcePrefab("Land hard", h => Effect("Land hard", h));
        prefabs.footstepParticles = ResourcePrefab("Footstep", h => Effect("Footstep", h));
        prefabs.jumpParticles = ResourcePrefab("Jump", h => Effect("Jump", h));
        prefabs.jumpTrail = ResourcePrefab("Jump trail", h => Effect("Jump trail", h));
        prefabs.ledgeGrabParticles = ResourcePrefab("Ledge grab", h => Effect("Ledge grab", h));

        ResourceManager.Sounds sounds = resources.sounds;
        // errorSound takes a bare clip, while every other sound is a one-clip AudioGroup. Lengths
        // default to half a second unless given, such as 0.2 s for footsteps or 2 s for the win
        // jingle.
        sounds.errorSound = Clip("Error");
        sounds.jump = Sound("Jump");
        sounds.ledgeGrab = Sound("Ledge grab");
        sounds.footsteps = Sound("Footstep", 0.2f);
        sounds.landSoft = Sound("Land soft");
        sounds.landHard = Sound("Land hard");
        sounds.landDeath = Sound("Land death");
        sounds.bump = Sound("Bump");
        sounds.falling = Sound("Falling", 1);
        sounds.pawnSpiked = Sound("Spiked");
        sounds.pawnSliced = Sound("Sliced");
        sounds.roll = Sound("Roll");
        sounds.sliding = Sound("Sliding");
        sounds.collectGem = Sound("Gem");
        sounds.collectPotion = Sound("Potion");
        sounds.collectKey = Sound("Key");
        sounds.movingObject = Sound("Moving", 0.75f);
        sounds.movingObjectStop = Sound("Moving stop");
        sounds.buttonPress = Sound("Button press");
        sounds.gateOpenClick = Sound("Gate open");
        sounds.gateCloseFast = Sound("Gate close");
        sounds.trampoline = Sound("Trampoline");
        sounds.finishDoorsOpening = Sound("Door opening", 1);
        sounds.platformCrumble = Sound("Crumble");
        sounds.platformCrash = Sound("Crash");
        sounds.spikes = Sound("Spikes");
        sounds.slicer = Sound("Slicer");
        sounds.winJingle = Sound("Win jingle", 2);
        sounds.deathJingle = Sound("Death jingle", 1.5f);
        sounds.click = Sound("Click", 0.1f);

        ResourceManager.UIAssets ui = resources.ui;
        ui.disabledButton = Sprite("Disabled button");
        // Each coloured button pairs a normal sprite with a pressed one named after it, such as
        // "Blue pressed".
        ui.blueButton = UIButton("Blue");
        ui.greenButton = UIButton("Green");
        ui.purpleButton = UIButton("Purple");
        ui.yellowButton = UIButton("Yellow");
        ui.redButton = UIButton("Red");
        ui.currency = Sprite("Currency");
        ui.currencyDisabled = Sprite("Currency disabled");
        ui.facebookIcon = Sprite("Facebook");
        ui.instagramIcon = Sprite("Instagram");
        ui.twitterIcon = Sprite("Twitter");
    }

    static ResourceManager.UIAssets.Button UIButton(string name)
    {
        return new ResourceManager.UIAssets.Button { normalSprite = Sprite(name), pressedSprite = Sprite(name + " pressed") };
    }

    static void BuildPlayer()
    {
        GameObject go = Obj("Player");
        // The 1 by 3 by 1 box is centred 1.5 up, so it spans from the feet at y 0 to y 3; Center
        // sits at 1.5, the middle of the box.
        Box(go, new Vector3(1, 3, 1), new Vector3(0, 1.5f, 0));
        go.layer = 9;

        Transform centerHolder = Obj("CenterHolder", go.transform).transform;
        Transform center = Obj("Center", centerHolder, 0, 1.5f).transform;
        Transform graphics = Obj("Graphics", go.transform).transform;
        GameObject model = Obj("Model", graphics);
        Animator animator = Add<Animator>(model);
        // The run clip's footstep events, about three steps a second while running.
        animator.AddEvent("Running", "Footstep", 0.3f, true);

        // The bones are built under Model, the object with the Animator, so they are inside the
        // animator's hierarchy.
        Pawn.Bones bones = Bones(model.transform);
        Player player = Add<Player>(go);
        player.animator = animator;
        player.graphics = graphics;
        player.center = center;
        player.centerHolder = centerHolder;
        player.bones = bones;
        player.shadow = Model(go.transform, "Shadow");
        player.voiceSource = Add<AudioSource>(go);
        // The three skinned renderers go on the head, chest and pelvis bones, not on Model.
        player.headRenderer = Add<SkinnedMeshRenderer>(bones.head.gameObject);
        player.torsoRenderer = Add<SkinnedMeshRenderer>(bones.chest.gameObject);
        player.legsRenderer = Add<SkinnedMeshRenderer>(bones.pelvis.gameObject);
        // PawnAnimator shares the Model object with the Animator and points back at the player
        // through owner.
        Add<PawnAnimator>(model).owner = player;

        // The ragdoll gets its own copy of the bone layout, with rigidbodies on only the pelvis
        // and chest, and is kept as an inactive prefab under the holder.
        player.ragdollPrefab = ResourcePrefab("Ragdoll", h =>
        {
            Ragdoll ragdoll = Add<Ragdoll>(Obj("Ragdoll", h));
            ragdoll.bones = Bones(ragdoll.transform);
            ragdoll.rigidBodies = new[] { Add<Rigidbody>(ragdoll.bones.pelvis.gameObject), Add<Rigidbody>(ragdoll.bones.chest.gameObject) };
            return ragdoll;
        });
    }

    static Pawn.Bones Bones(Transform root)
    {
        // Positions are local, so offsets add up along each chain. The pelvis is at 1.2, the belly
        // at 1.5, the chest at 1.9 and the head at 2.5. Arms start at 2.2 and the hands end at
        // 1.4. Thighs at 1.2 drop 0.6 twice, so the feet land at 0, the root's height.
        Transform Bone(string name, Transform parent, float x, float y) => Obj(name, parent, x, y).transform;
        Pawn.Bones b = new Pawn.Bones();
        b.pelvis = Bone("Base", root, 0, 1.2f);
        b.belly = Bone("Belly", b.pelvis, 0, 0.3f);
        b.chest = Bone("Chest", b.belly, 0, 0.4f);
        b.head = Bone("Head", b.chest, 0, 0.6f);
        b.armR = Bone("Arm.R", b.chest, 0.3f, 0.3f);
        b.foreArmR = Bone("Forearm.R", b.armR, 0, -0.4f);
        b.handR = Bone("Hand.R", b.foreArmR, 0, -0.4f);
        b.armL = Bone("Arm.L", b.chest, -0.3f, 0.3f);
        b.foreArmL = Bone("Forearm.L", b.armL, 0, -0.4f);
        b.handL = Bone("Hand.L", b.foreArmL, 0, -0.4f);
        b.thighL = Bone("Thigh.L", b.pelvis, -0.15f, 0);
        b.legL = Bone("Leg.L", b.thighL, 0, -0.6f);
        b.footL = Bone("Foot.L", b.legL, 0, -0.6f);
        b.thighR = Bone("Thigh.R", b.pelvis, 0.15f, 0);
        b.legR = Bone("Leg.R", b.thighR, 0, -0.6f);
        b.footR = Bone("Foot.R", b.legR, 0, -0.6f);
        return b;
    }

    static void BuildUI()
    {
        // A null parent puts the GameUI canvas at the scene root; every screen and layer below
        // hangs from it.
        GameObject canvas = UI("GameUI", null);
        Transform root = canvas.transform;
        GameUI ui = Add<GameUI>(canvas);

        // Debug menu
        ui.debugContent = UI("Debug", root);
        DebugMenu debug = Add<DebugMenu>(ui.debugContent);
        // Enable is a direct child of Debug, while the other debug buttons live under DebugMenu.
        Button("Enable", ui.debugContent.transform, () => debug.Enable());
        debug.tileNameText = Text("TileName", ui.debugContent.transform);
        ui.fpsCounter = Text("Fps", ui.debugContent.transform);
        debug.debugMenu = UI("DebugMenu", ui.debugContent.transform);
        ui.debugMenu = debug.debugMenu;
        Transform dm = debug.debugMenu.transform;
        // Build.Button adds an Image as the button's target graphic, so GetComponent<Image>
        // returns that same image for DebugMenu to hold.
        debug.tileNameObj = Button("ToggleShowTileNames", dm, () => debug.ToggleShowTileNames()).GetComponent<Image>();
        debug.removeAdsObj = Button("ToggleRemoveAds", dm, () => debug.ToggleRemoveAds()).GetComponent<Image>();
        debug.cameraYPos = Text("CameraY", dm);
        Button("Disable", dm, () => debug.Disable(false));
        Button("SkipLevel", dm, () => debug.SkipLevel());
        Button("GiveScore", dm, () => debug.GiveScore());
        Button("ResetSave", dm, () => debug.ResetSave());
        Button("MoveCameraUp", dm, () => debug.MoveCameraUp());
        Button("MoveCameraDown", dm, () => debug.MoveCameraDown());
        Button("ShowAds", dm, () => debug.ShowAds());
        Button("ShowSquare", dm, () => debug.ShowSquare());
        Button("HideSquare", dm, () => debug.HideSquare());
        Button("ScheduleNotification", dm, () => debug.ScheduleNotification());
        Button("RegisterNotificationsBtn", dm, () => debug.RegisterNotificationsBtn());

        // Always-on layers
        ui.top = UI("Top", root);
        // The top bar and the promo fade start inactive; the fade layer below starts opaque black.
        ui.top.SetActive(false);
        ui.levelNumber = Text("LevelNumber", ui.top.transform);
        ui.scoreText = Text("Score", ui.top.transform);
        ui.scoreAnimator = Add<Animator>(ui.scoreText.gameObject);
        ui.progressBar = FillBar("Progress", ui.top.transform);
        ui.progressAnimator = Add<Animator>(ui.progressBar.gameObject);
        ui.progressLevelNumber = Text("ProgressLevel", ui.progressBar.transform);
        ui.nextLevelNumber = Text("NextLevel", ui.progressBar.transform);
        ui.jumpBar = FillBar("JumpBar", root);
        Add<CanvasGroup>(ui.jumpBar.gameObject);
        ui.fadeLayer = Image("Fade", root);
        ui.fadeLayer.color = new Color(0, 0, 0, 1);
        ui.telbetorFade = UI("PromoFade", root);
        ui.telbetorFade.SetActive(false);

        // Screens
        MenuScreen loading = Screen<MenuScreen>("Loading", root);
        ui.loadingBar = FillBar("LoadingBar", loading.transform);

        MenuScreen mainMenu = Screen<MenuScreen>("MainMenu", root);
        Transform mm = mainMenu.transform;
        ui.mainMenuArcImages = new[] { Image("Arc1", mm), Image("Arc2", mm) };
        ui.mainMenuArcHighlight = Image("ArcHighlight", mm);
        // Method groups convert to the Action parameter, each bound to this GameUI instance at
        // build time.
        Button("PlayButton", mm, ui.PlayButton);
        Button("OpenOptions", mm, ui.OpenOptions);
        Button("OpenShop", mm, ui.OpenShop);
        Button("RateButton", mm, ui.RateButton);
        Button("LeaderboardsButton", mm, ui.LeaderboardsButton);
        Button("FacebookButton", mm, ui.FacebookButton);
        Button("FacebookButtonRennotra", mm, ui.FacebookButtonRennotra);
        Button("InstagramButtonRennotra", mm, ui.InstagramButtonRennotra);
        // GameUI wires these itself, to Instagram or Twitter at random.
        ui.socialButtons = new[] { Button("SocialButton", mm, null) };

        // InGame keeps no reference; nothing here hands this screen to GameUI.
        Screen<MenuScreen>("InGame", root);

        GameOverScreen gameOver = Screen<GameOverScreen>("GameOver", root, "GAME OVER");
        Transform go = gameOver.transform;
        gameOver.winHeader = UI("WinHeader", go).GetComponent<RectTransform>();
        gameOver.loseHeader = UI("LoseHeader", go).GetComponent<RectTransform>();
        gameOver.levelTexts = new[] { Text("LevelText", go) };
        gameOver.levelPercText = Text("LevelPercent", go);
        // Replay and continue are both named MainButton and call the same handler, so
        // Host.Click("MainButton") taps whichever one is found first and can be tapped.
        gameOver.replayButton = Button("MainButton", go, gameOver.MainButton);
        gameOver.continueButton = Button("MainButton", go, gameOver.MainButton);
        Button("HomeButton", go, gameOver.HomeButton);

        ReviveScreen revive = Screen<ReviveScreen>("SecondChanceScreen", root, "REVIVE?");
        Transform rv = revive.transform;
        revive.reviveCostText = Text("ReviveCost", rv);
        // GameButton adds the currency image and the enabled and disabled holders to each revive
        // button.
        revive.buyReviveButton = GameButton("BuyButton", rv, revive.BuyButton);
        revive.adReviveButton = GameButton("AdButton", rv, revive.AdButton);
        Button("Cancel", rv, revive.Cancel);
        revive.reviveGraphics = UI("ReviveGraphics", rv);
        revive.skipLevelGraphics = UI("SkipLevelGraphics", rv);
        revive.princeHolder = Obj("Prince", rv).transform;
        revive.princeAnimator = Add<Animator>(revive.princeHolder.gameObject);
        revive.progressFill = Image("Countdown", rv);

        OptionsMenu options = Screen<OptionsMenu>("Options", root, "OPTIONS");
        Transform op = options.transform;
        options.soundButton = Button("ToggleSound", op, options.ToggleSound);
        // Each checkmark is a child of its toggle button.
        options.soundCheckmark = UI("SoundCheckmark", options.soundButton.transform);
        options.vibrationButton = Button("ToggleVibration", op, options.ToggleVibration);
        options.vibrationCheckmark = UI("VibrationCheckmark", options.vibrationButton.transform);
        options.removeAdsButton = GameButton("NoAdsButton", op, options.NoAdsButton);
        Button("RestorePurchasesButton", op, options.RestorePurchasesButton);
        Button("PrivacyButton", op, options.PrivacyButton);
        // Closing options goes through GameUI, not OptionsMenu.
        Button("CloseOptions", op, ui.CloseOptions);

        MenuScreen shop = Screen<MenuScreen>("Shop", root, "SHOP");
        // The lambda reads The.purchaser when clicked, not now, since the Purchaser object is
        // added only after the UI is built.
        Button("BuyRemoveAds", shop.transform, () => The.purchaser.BuyRemoveAds());
        Button("CloseShop", shop.transform, ui.CloseShop);

        MenuScreen integration = Screen<MenuScreen>("IntegrationLoading", root, "");
        // The empty title still yields a Text, and that Text becomes GameUI's integration blocker
        // text.
        ui.integrationBlockerText = integration.title;

        QuitGameScreen exit = Screen<QuitGameScreen>("ExitPopup", root, "QUIT?");
        Button("QuitGame", exit.transform, exit.QuitGame);
        Button("Cancel", exit.transform, exit.Cancel);

        MenuScreen error = Screen<MenuScreen>("ErrorPopup", root, "ERROR");
        ui.errorText = Text("ErrorText", error.transform);
        Button("CloseErrorPopup", error.transform, () => The.purchaser.CloseErrorPopup());
    }
}
