// Builds the MainMenu scene as Unity would load it: the services, the game controller, the level
// generator, shelves, floor, camera, player, HUD and every menu (main, level select, settings,
// quests, credits, restart, win, tutorial), wired as the scripts' fields say, with blank art.
// Objects are created in the order their Start methods need (Start runs in creation order):
// PlayServices, PlayerProgressController, GameControllerSingletone, GameLoopGenerator,
// ShelvesGenerator, the level select menu, then the rest, and the UIController last (its Start
// hides the menus, after they have started).
using System.Collections.Generic;
using Characters.Base;
using Characters.Controllers;
using ObjectPooling;
using UnityEngine;
using UnityEngine.UI;

public static class MainMenuScene
{
    public const string SceneName = "MainMenu";

    // ------------------------------------------------------------------------ settings
    // Web addresses the scene gives its scripts, kept on 127.0.0.1 so no run reaches the internet
    // (tests point them at their own server before the scene loads).

    /// <summary>
    /// RESTRequestController.restServerURL of the main menu's last-record text (ends with a slash).
    /// </summary>
    public static string RestServerURL = "http://127.0.0.1:8080/";

    /// <summary>
    /// PlayServices.imageUploadURL: where a shared score's screenshot is uploaded.
    /// </summary>
    public static string ImageUploadURL = "http://127.0.0.1:8080/3/image.xml";

    // ------------------------------------------------------------------------ the built scene
    // Set by Build; tests reach the scene's key objects through these.

    public static Content Content { get; private set; }

    public static PlayServices PlayServices { get; private set; }
    public static PlayerProgressController Progress { get; private set; }
    public static PurchaseHandler PurchaseHandler { get; private set; }
    public static AppsFlyerUtils AppsFlyerUtils { get; private set; }

    public static SoundsQueue Sounds { get; private set; }
    public static BGMController Music { get; private set; }
    public static GameControllerSingletone GameController { get; private set; }
    public static GameLoopGenerator Generator { get; private set; }
    public static Transform SpawnLinesHolder { get; private set; }
    public static Transform[] SpawnLines { get; private set; }
    public static ShelvesGenerator ShelvesGenerator { get; private set; }
    public static ShelfFiller ShelfFiller { get; private set; }
    public static Floor Floor { get; private set; }

    public static CameraController CameraController { get; private set; }

    public static CharacterSwitcher Player { get; private set; }
    public static PlayerController PlayerController { get; private set; }
    public static Character3D Character { get; private set; }

    public static UIController UI { get; private set; }
    public static GameObject MainMenu { get; private set; }
    public static Button PlayButton { get; private set; }
    public static Text LastRecord { get; private set; }
    /// <summary>
    /// Every button by its object name (e.g. "Play", "Settings", "Sound", "ExtraLife", "Level2").
    /// </summary>
    public static Dictionary<string, Button> Buttons { get; private set; }

    public static Score ScoreHud { get; private set; }
    public static Coins CoinsHud { get; private set; }
    public static Text StageName { get; private set; }
    public static Countdown Countdown { get; private set; }

    public static GameObject CreditsMenu { get; private set; }
    public static GameObject PauseMenu { get; private set; }
    public static GameOverScreen GameOver { get; private set; }
    public static WinScreen Win { get; private set; }

    public static LevelSelectMenuController LevelSelect { get; private set; }
    public static LevelSelectButtonController[] LevelButtons { get; private set; }
    public static BlackFadeTransition BlackFade { get; private set; }

    public static SettingsMenuController Settings { get; private set; }
    public static SwitchingVisualsButton SoundButton { get; private set; }
    public static SwitchingVisualsButton MusicButton { get; private set; }
    public static SwitchingVisualsButton AdsButton { get; private set; }
    public static SwitchingVisualsButton FacebookButton { get; private set; }

    public static QuestBoard QuestBoard { get; private set; }
    public static QuestProgressController[] QuestBars { get; private set; }
    public static PopupMessage RewardPopup { get; private set; }

    public static TutorialStageController Tutorial { get; private set; }
    public static TutorialStage[] TutorialSteps { get; private set; }

    /// <summary>
    /// The scene's texts, in creation order (the program prints the active ones).
    /// </summary>
    public static List<Text> Texts
    {
        get { return Placeholders.Texts; }
    }

    // Layout.
    public static readonly float[] LaneX = { -6f, -3f, 0f, 3f, 6f };
    public static readonly Vector3 PlayAreaMin = new Vector3(-30f, -5f, -30f);
    public static readonly Vector3 PlayAreaMax = new Vector3(30f, 40f, 230f);

    // ------------------------------------------------------------------------ build

    public static void Build()
    {
        Placeholders.BeginScene();
        Placeholders.DefineLayers();
        // The floor holds the player up (the stand-in has no collision response otherwise).
        EngineHost.SolidColliders = true;

        Content = Content.Get();
        Buttons = new Dictionary<string, Button>();

        // Persistent services first: PlayServices, then PlayerProgressController (its Start reads
        // PlayServices), PurchaseHandler, AppsFlyer.
        BuildServices();

        // The game controller's Start reads PlayerProgressController; it is created next, its
        // references are filled in below as the objects they point at are made.
        Sounds = BuildSoundsQueue();
        Music = BuildMusic();
        BuildSpawnPools();
        GameController = Placeholders.Make("GameController", null, typeof(GameControllerSingletone)).GetComponent<GameControllerSingletone>();

        // The generator's Start switches to the saved world (shelves, floor, tint, music, level).
        Generator = BuildGenerator();
        BuildShelves();
        Generator.shelvesGenerator = ShelvesGenerator;

        // Everything on screen hangs under one UI root.
        Transform ui = Placeholders.Make("UI", null).transform;

        // Level select reads the generator (set in its Start) and the player's progress.
        BuildLevelSelectMenu(ui);

        // The rest.
        Floor = BuildFloor();
        Generator.floor = Floor.meshRenderer;
        BuildCamera();
        BuildPlayer();
        BuildHud(ui);
        BuildMainMenu(ui);
        BuildSettingsMenu(ui);
        BuildQuestsMenu(ui);
        BuildCreditsMenu(ui);
        BuildRestartMenu(ui);
        BuildWinMenu(ui);
        BuildTutorial(ui);
        BlackFade = BuildBlackFade(ui);
        LevelSelect.blackFadeTransition = BlackFade;

        GameControllerSingletone gc = GameController;
        gc.unpauseDuration = 5f;
        gc.characterSelectionScene = false;
        gc.showBanner = true;
        gc.sceneCharacter = Player;
        gc.mainCameraController = CameraController;
        gc.generator = Generator.gameObject;
        gc.bgmController = Music;
        gc.score = ScoreHud.gameObject;
        gc.coins = CoinsHud.gameObject;
        gc.unpauseCountdown = Countdown;
        gc.stageNameMessage = StageName;
        Placeholders.SetField(gc, "characters", Content.Characters);

        // Last: its Start hides every menu but the main menu.
        UI = BuildUIController(ui);
        gc.uiController = UI;
    }

    /// <summary>
    /// The DontDestroyOnLoad services: PlayServices, PlayerProgressController and PurchaseHandler
    /// (tag "PurchaseHandler") each on an object with DoNotDestroyOnLoad, and AppsFlyerUtils (it keeps
    /// itself). A reload finds the ones kept from before and makes only the missing ones, so a
    /// singleton is never duplicated (PurchaseHandler and AppsFlyerUtils have no duplicate guard).
    /// </summary>
    public static void BuildServices()
    {
        PlayServices = Object.FindObjectOfType<PlayServices>();
        if (PlayServices == null)
        {
            PlayServices = Placeholders.Make("PlayServices", null, typeof(PlayServices), typeof(DoNotDestroyOnLoad)).GetComponent<PlayServices>();
            PlayServices.achievementsData = new PlayServices.AchievementData[] { new PlayServices.AchievementData("ACHIEVEMENT_RUNNER", 10) };
            PlayServices.imageUploadURL = ImageUploadURL;
        }

        Progress = Object.FindObjectOfType<PlayerProgressController>();
        if (Progress == null)
        {
            Progress = Placeholders.Make("PlayerProgressController", null, typeof(PlayerProgressController), typeof(DoNotDestroyOnLoad)).GetComponent<PlayerProgressController>();
            // The sign-in message (main look: signed in, alternate: failed) is kept with it.
            Image auth = Placeholders.MakeImage("PlayServicesAuthMessage", Progress.transform, null);
            SwitchingVisualsButton message = auth.gameObject.AddComponent<SwitchingVisualsButton>();
            message.visuals = auth;
            message.mainLook = Placeholders.Sprite("PlayGames_SignedIn");
            message.alterLook = Placeholders.Sprite("PlayGames_SignInFailed");
            Progress.playServicesAuthMessage = message;
        }

        PurchaseHandler = Object.FindObjectOfType<PurchaseHandler>();
        if (PurchaseHandler == null)
        {
            GameObject purchases = Placeholders.Make("PurchaseHandler", null, typeof(PurchaseHandler), typeof(DoNotDestroyOnLoad));
            purchases.tag = "PurchaseHandler";
            PurchaseHandler = purchases.GetComponent<PurchaseHandler>();
        }

        AppsFlyerUtils = Object.FindObjectOfType<AppsFlyerUtils>();
        if (AppsFlyerUtils == null)
        {
            AppsFlyerUtils = Placeholders.Make("AppsFlyer", null, typeof(AppsFlyerUtils)).GetComponent<AppsFlyerUtils>();
        }
    }

    private static SoundsQueue BuildSoundsQueue()
    {
        GameObject go = Placeholders.Make("SoundsQueue", null, typeof(AudioSource));
        AudioSource source = go.GetComponent<AudioSource>();
        source.playOnAwake = false;
        SoundsQueue queue = go.AddComponent<SoundsQueue>();
        Placeholders.SetField(queue, "source", source);
        Placeholders.SetField(queue, "queueMaxLength", 3);
        Placeholders.SetField(queue, "pitchShift", 0.1f);
        return queue;
    }

    private static BGMController BuildMusic()
    {
        GameObject go = Placeholders.Make("BGM", null, typeof(AudioSource));
        AudioSource source = go.GetComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = true;
        BGMController bgm = go.AddComponent<BGMController>();
        Placeholders.SetField(bgm, "source", source);
        bgm.mainBGM = Content.MenuMusic;
        bgm.losingBGM = Content.LosingMusic;
        bgm.winningBGM = Content.WinningMusic;
        bgm.continueBGM = Content.ContinueMusic;
        return bgm;
    }

    private static SpawnPoolsController BuildSpawnPools()
    {
        SpawnPoolsController pools = Placeholders.Make("SpawnPools", null, typeof(SpawnPoolsController)).GetComponent<SpawnPoolsController>();
        pools.presetPooledObjects = Content.PooledPrefabs;
        pools.lazySpawnPoolCreation = true;
        return pools;
    }

    /// <summary>
    /// The generator, its five spawn lines (tagged "SpawnLine") under the spawn-lines holder, and the
    /// play-area anchors.
    /// </summary>
    private static GameLoopGenerator BuildGenerator()
    {
        GameObject go = Placeholders.Make("Generator", null);
        GameLoopGenerator generator = go.AddComponent<GameLoopGenerator>();
        generator.gameLoopContainer = Content.GameLoops;
        generator.bgmController = Music;
        generator.spawnCollisionCheckMask = 1 << Placeholders.ObstacleLayer;

        SpawnLinesHolder = Placeholders.Make("SpawnLines", go.transform, new Vector3(0f, 0f, generator.spawnLinesHolderStartDistance)).transform;
        generator.spawnLinesHolder = SpawnLinesHolder;
        SpawnLines = new Transform[LaneX.Length];
        for (int i = 0; i < LaneX.Length; i++)
        {
            GameObject line = Placeholders.Make("SpawnLine" + i, SpawnLinesHolder, new Vector3(LaneX[i], 0f, 0f), typeof(SpawnLine));
            line.tag = generator.tag_SpawnLine;
            SpawnLines[i] = line.transform;
        }

        generator.playAreaAnchor1 = Placeholders.Make("PlayAreaAnchor1", go.transform, PlayAreaMin).transform;
        generator.playAreaAnchor2 = Placeholders.Make("PlayAreaAnchor2", go.transform, PlayAreaMax).transform;
        return generator;
    }

    /// <summary>
    /// Shelves on both sides of the lanes: spawn points facing the lanes, the filler with the product
    /// meshes. The library comes from the world (the generator's Start switches it).
    /// </summary>
    private static void BuildShelves()
    {
        GameObject go = Placeholders.Make("Shelves", null);
        ShelfFiller = go.AddComponent<ShelfFiller>();
        ShelfFiller.material = Content.ProductMaterial;
        ShelfFiller.library = Content.Products;
        ShelfFiller.fillRate = 0.9f;
        ShelfFiller.batchMode = ShelfFiller.BatchMode.PerShelf;

        ShelvesGenerator = go.AddComponent<ShelvesGenerator>();
        ShelvesGenerator.shelfFiller = ShelfFiller;
        ShelvesGenerator.shelvesCollierAdditionalWidth = 0f;
        ShelvesGenerator.spawnPoint_Left = Placeholders.Make("SpawnPoint_Left", go.transform, new Vector3(-12f, 0f, -20f)).transform;
        ShelvesGenerator.spawnPoint_Left.rotation = Quaternion.Euler(0f, 90f, 0f);
        ShelvesGenerator.spawnPoint_Right = Placeholders.Make("SpawnPoint_Right", go.transform, new Vector3(12f, 0f, -20f)).transform;
        ShelvesGenerator.spawnPoint_Right.rotation = Quaternion.Euler(0f, -90f, 0f);
    }

    private static Floor BuildFloor()
    {
        GameObject go = Placeholders.Make("Floor", null, new Vector3(0f, 0f, 60f));
        go.layer = Placeholders.GroundLayer;
        // A solid block whose top face is at y 0, deep enough that a fast fall (a trampoline jump's
        // gravity stays on) can't pass through it in one physics step.
        Placeholders.AddBox(go, new Vector3(0f, -50f, 0f), new Vector3(40f, 100f, 400f), false);
        MeshRenderer renderer = Placeholders.AddMesh(go, Content.CubeMesh, Content.GameLoops.worlds[0].floorMaterial);
        Floor floor = go.AddComponent<Floor>();
        floor.meshRenderer = renderer;
        return floor;
    }

    /// <summary>
    /// The main camera (tag "MainCamera") with its controller's anchors: 0 menu, 1 play, 2 game over.
    /// </summary>
    private static void BuildCamera()
    {
        GameObject cams = Placeholders.Make("CameraAnchors", null);
        Transform menu = Placeholders.Make("Cam_Menu", cams.transform, new Vector3(0f, 3f, -7f)).transform;
        menu.rotation = Quaternion.Euler(10f, 0f, 0f);
        Transform play = Placeholders.Make("Cam_Play", cams.transform, new Vector3(0f, 7f, -10f)).transform;
        play.rotation = Quaternion.Euler(25f, 0f, 0f);
        Transform gameOver = Placeholders.Make("Cam_GameOver", cams.transform, new Vector3(0f, 4f, -5f)).transform;
        gameOver.rotation = Quaternion.Euler(30f, 0f, 0f);

        GameObject go = Placeholders.Make("Main Camera", null, typeof(Camera), typeof(AudioListener));
        go.tag = "MainCamera";
        go.transform.position = menu.position;
        go.transform.rotation = menu.rotation;
        CameraController = go.AddComponent<CameraController>();
        CameraController.cams = new Transform[] { menu, play, gameOver };
        CameraController.camSwitchDuration = 0.5f;
        Placeholders.SetField(Sounds, "listener", go.GetComponent<AudioListener>());
    }

    /// <summary>
    /// The player: CharacterSwitcher on the same object as PlayerController, Character3D, the
    /// Rigidbody and the standing and crouching hitboxes; the skin goes under "Visuals".
    /// </summary>
    private static void BuildPlayer()
    {
        GameObject go = Placeholders.Make("Player", null, new Vector3(0f, 0f, 0f));
        Rigidbody body = go.AddComponent<Rigidbody>();
        // Character3D applies its own gravity.
        body.useGravity = false;
        body.mass = 1f;

        CapsuleCollider standing = go.AddComponent<CapsuleCollider>();
        standing.center = new Vector3(0f, 1f, 0f);
        standing.radius = 0.5f;
        standing.height = 2f;
        CapsuleCollider crouching = go.AddComponent<CapsuleCollider>();
        crouching.center = new Vector3(0f, 0.5f, 0f);
        crouching.radius = 0.5f;
        crouching.height = 1f;
        crouching.enabled = false;

        Character = go.AddComponent<Character3D>();
        Character.groundMask = 1 << Placeholders.GroundLayer;
        Character.standingHitbox = standing;
        Character.crouchingHitbox = crouching;
        Character.noCollideLayerName = "NoCollide";
        // A step moves by the requested amount: with the default 2 the glide to a lane
        // (PlayerController asks for the whole gap, up to 0.5) overshoots it and swings about it.
        Character.moveMultiplierWalk = 1f;

        PlayerController = go.AddComponent<PlayerController>();
        PlayerController.characterName = "Player";
        PlayerController.maxHealth = 1;
        PlayerController.disableOnDeath = true;
        PlayerController.lines = SpawnLines;
        PlayerController.playFieldWidth = 30f;
        PlayerController.moveLagAmount = 0.75f;
        PlayerController.deathSoundHit = Content.DeathHitSound;
        PlayerController.deathSoundSplat = Content.DeathSplatSound;

        Player = go.AddComponent<CharacterSwitcher>();
        Player.character = go;
        Player.visualsContainer = Placeholders.Make("Visuals", go.transform).transform;
        Player.lockedMaterial = Content.LockedMaterial;
    }

    // ------------------------------------------------------------------------ UI

    private static Button AddButton(string name, Transform parent, string caption, UnityEngine.Events.UnityAction onClick)
    {
        Button button = Placeholders.MakeButton(name, parent, caption, onClick);
        Buttons[name] = button;
        return button;
    }

    /// <summary>
    /// The in-game HUD: score and run coins (hidden outside a run by the game controller), the stage
    /// name and the unpause countdown (active at load: its Start hides it).
    /// </summary>
    private static void BuildHud(Transform ui)
    {
        Transform hud = Placeholders.Make("HUD", ui).transform;

        Text scoreText = Placeholders.MakeText("Score", hud, "0");
        ScoreHud = scoreText.gameObject.AddComponent<Score>();
        ScoreHud.text_Score = scoreText;

        Text coinsText = Placeholders.MakeText("Coins", hud, "0");
        CoinsHud = coinsText.gameObject.AddComponent<Coins>();
        CoinsHud.text_Coins = coinsText;
        CoinsHud.displayType = Coins.DisplayType.CoinsGained;

        StageName = Placeholders.MakeText("StageName", hud, "");

        Text countdownText = Placeholders.MakeText("Countdown", hud, "");
        Countdown = countdownText.gameObject.AddComponent<Countdown>();
        Countdown.countdownText = countdownText;
    }

    private static void BuildMainMenu(Transform ui)
    {
        MainMenu = Placeholders.Make("MainMenu", ui);
        Transform menu = MainMenu.transform;

        Placeholders.MakeText("Title", menu, "MAIN MENU");

        Text best = Placeholders.MakeText("BestScore", menu, "");
        Score bestScore = best.gameObject.AddComponent<Score>();
        bestScore.bestScore = true;
        bestScore.text_Score = best;

        Text total = Placeholders.MakeText("TotalCoins", menu, "0");
        Coins totalCoins = total.gameObject.AddComponent<Coins>();
        totalCoins.text_Coins = total;
        totalCoins.displayType = Coins.DisplayType.TotalCoins;

        // The main menu's Play button starts the run.
        PlayButton = AddButton("Play", menu, "PLAY", () => GameController.StartGame());
        AddButton("Characters", menu, "CHARACTERS", () => UI.GoToCharacterSelection());
        AddButton("LevelSelect", menu, "LEVELS", () => UI.GoToLevelSelectMenu());
        AddButton("Settings", menu, "SETTINGS", () => UI.GoToSettingsMenu());
        AddButton("Quests", menu, "QUESTS", () => UI.GoToQuestsMenu());
        AddButton("Credits", menu, "CREDITS", () => UI.GoToCreditsMenu());
        AddButton("Leaderboard", menu, "LEADERBOARD", () => PlayServices.ShowLeaderboard());
        AddButton("Achievements", menu, "ACHIEVEMENTS", () => PlayServices.ShowAchievements());
        AddButton("Share", menu, "SHARE", () => PlayServices.ShareWithFriends());

        // The last record, fetched from the REST server at start; under the UI root, outside the menus
        // UIController switches, so hiding them doesn't stop its request.
        LastRecord = Placeholders.MakeText("LastRecord", ui, "");
        LastRecord.gameObject.AddComponent<RESTRequestController>().restServerURL = RestServerURL;
        LastRecord.gameObject.AddComponent<RESTGetLastRecord>();
    }

    /// <summary>
    /// Level select: the world name, previous/next world, one button per level slot (child 0 is the
    /// completed marker) for the largest world, and the controller with a Button on its object
    /// (pressed after a level is picked: back to the main menu).
    /// </summary>
    private static void BuildLevelSelectMenu(Transform ui)
    {
        GameObject menu = Placeholders.Make("LevelSelectMenu", ui);
        Text worldName = Placeholders.MakeText("WorldName", menu.transform, "");
        AddButton("PrevWorld", menu.transform, "<", () => LevelSelect.PrevWorld());
        AddButton("NextWorld", menu.transform, ">", () => LevelSelect.NextWorld());
        GameObject holder = Placeholders.Make("Levels", menu.transform);

        int slots = 0;
        foreach (GameLoopContainer.World world in Content.GameLoops.worlds)
        {
            slots = System.Math.Max(slots, world.gameStages.Length);
        }

        LevelButtons = new LevelSelectButtonController[slots];
        for (int i = 0; i < slots; i++)
        {
            int levelId = i;
            GameObject go = Placeholders.Make("Level" + (i + 1), holder.transform);
            // Child 0: the completed marker.
            Placeholders.MakeImage("Completed", go.transform, Placeholders.Sprite("LevelCompleted"));
            Placeholders.MakeText("Number", go.transform, "" + (i + 1));
            go.AddComponent<Image>();
            LevelSelectButtonController level = go.AddComponent<LevelSelectButtonController>();
            level.levelId = levelId;
            level.gameLoopGenerator = Generator;
            level.unavailable = LevelState("Level_Unavailable", new Color(0.3f, 0.3f, 0.3f, 0.5f));
            level.locked = LevelState("Level_Locked", new Color(0.5f, 0.5f, 0.5f));
            level.unlocked = LevelState("Level_Unlocked", Color.white);
            level.selected = LevelState("Level_Selected", new Color(1f, 0.85f, 0.2f));
            Button button = go.AddComponent<Button>();
            button.onClick.AddListener(() => LevelSelect.SwitchToGameLoop(levelId));
            Buttons[go.name] = button;
            LevelButtons[i] = level;
        }

        AddButton("LevelSelectBack", menu.transform, "BACK", () => UI.GoToMainMenu());

        // The controller comes after its buttons: its Start refreshes them, which needs their own
        // Start (Image and completed marker) to have run.
        LevelSelect = menu.AddComponent<LevelSelectMenuController>();
        LevelSelect.generator = Generator;
        LevelSelect.textWorldName = worldName;
        LevelSelect.levelSelectButtonsHolder = holder;
        Button done = menu.AddComponent<Button>();
        done.onClick.AddListener(() => UI.GoToMainMenu());
    }

    private static LevelSelectButtonController.State LevelState(string spriteName, Color color)
    {
        LevelSelectButtonController.State state = new LevelSelectButtonController.State();
        state.sprite = Placeholders.Sprite(spriteName);
        state.color = color;
        return state;
    }

    private static BlackFadeTransition BuildBlackFade(Transform ui)
    {
        GameObject go = Placeholders.Make("BlackFade", ui);
        Image filler = go.AddComponent<Image>();
        filler.color = Color.black;
        BlackFadeTransition fade = go.AddComponent<BlackFadeTransition>();
        fade.blackFiller = filler;
        fade.fadeTime = 0.5f;
        fade.startFaded = false;
        return fade;
    }

    /// <summary>
    /// Settings: sound, music, disable-ads and Facebook toggles (each a SwitchingVisualsButton), back.
    /// </summary>
    private static void BuildSettingsMenu(Transform ui)
    {
        GameObject menu = Placeholders.Make("SettingsMenu", ui);
        Settings = menu.AddComponent<SettingsMenuController>();
        Settings.soundQueue = Sounds;
        Settings.bgmController = Music;

        Placeholders.MakeText("SettingsTitle", menu.transform, "SETTINGS");
        SoundButton = Toggle("Sound", menu.transform, "SOUND", () => Settings.ToggleSound());
        MusicButton = Toggle("Music", menu.transform, "MUSIC", () => Settings.ToggleMusic());
        AdsButton = Toggle("DisableAds", menu.transform, "NO ADS", () => Settings.DisableAds());
        FacebookButton = Toggle("Facebook", menu.transform, "FACEBOOK", () => Settings.LinkFacebook());
        Settings.buttonSound = SoundButton;
        Settings.buttonMusic = MusicButton;
        Settings.buttonAds = AdsButton;
        Settings.buttonFacebook = FacebookButton;
        AddButton("ResetProgress", menu.transform, "RESET PROGRESS", () => Progress.ResetProgress());

        AddButton("SettingsBack", menu.transform, "BACK", () => UI.GoBack());
    }

    private static SwitchingVisualsButton Toggle(string name, Transform parent, string caption, UnityEngine.Events.UnityAction onClick)
    {
        Button button = AddButton(name, parent, caption, onClick);
        SwitchingVisualsButton toggle = button.gameObject.AddComponent<SwitchingVisualsButton>();
        toggle.visuals = button.GetComponent<Image>();
        toggle.mainLook = Placeholders.Sprite(name + "_On");
        toggle.alterLook = Placeholders.Sprite(name + "_Off");
        toggle.mainColor = Color.white;
        toggle.alterColor = new Color(0.5f, 0.5f, 0.5f);
        return toggle;
    }

    /// <summary>
    /// The quest board: the quests (list order), empty slots with a progress bar each (caption,
    /// slider, icon, reward button), the reward popup.
    /// </summary>
    private static void BuildQuestsMenu(Transform ui)
    {
        GameObject menu = Placeholders.Make("QuestsMenu", ui);
        Placeholders.MakeText("QuestsTitle", menu.transform, "QUESTS");
        QuestBoard = menu.AddComponent<QuestBoard>();
        QuestBoard.playerProgress = Progress;
        QuestBoard.glg = Generator;
        QuestBoard.availableQuestList = new List<BasicQuest>(Content.Quests);
        QuestBoard.displayedQuestList = new List<BasicQuest>();
        QuestBars = new QuestProgressController[Content.QuestSlots];
        for (int i = 0; i < Content.QuestSlots; i++)
        {
            int slot = i;
            QuestBoard.displayedQuestList.Add(null);

            GameObject bar = Placeholders.Make("QuestBar" + (i + 1), menu.transform);
            QuestProgressController progress = bar.AddComponent<QuestProgressController>();
            progress.textUI = Placeholders.MakeText("Caption", bar.transform, "");
            GameObject sliderObject = Placeholders.Make("Progress", bar.transform);
            Slider slider = sliderObject.AddComponent<Slider>();
            slider.minValue = 0f;
            slider.maxValue = 1f;
            slider.value = 0f;
            progress.progressBar = slider;
            progress.questIcon = Placeholders.MakeImage("Icon", bar.transform, null);
            AddButton("QuestReward" + (i + 1), bar.transform, "GET", () => QuestBoard.getReward(slot));
            QuestBars[i] = progress;
        }
        QuestBoard.progressBar = QuestBars;

        GameObject popup = Placeholders.Make("RewardPopup", menu.transform);
        RewardPopup = popup.AddComponent<PopupMessage>();
        Placeholders.MakeText("RewardText", popup.transform, "REWARD!");
        RewardPopup.splashIcon = Placeholders.MakeImage("SplashIcon", popup.transform, null);
        AddButton("RewardOk", popup.transform, "OK", () => RewardPopup.gameObject.SetActive(false));
        QuestBoard.rewardScreen = RewardPopup;

        AddButton("QuestsBack", menu.transform, "BACK", () => UI.GoBack());
    }

    private static void BuildCreditsMenu(Transform ui)
    {
        CreditsMenu = Placeholders.Make("CreditsMenu", ui);
        Placeholders.MakeText("CreditsText", CreditsMenu.transform, "CREDITS");
        AddButton("CreditsBack", CreditsMenu.transform, "BACK", () => UI.GoBack());
    }

    /// <summary>
    /// The restart menu (shown after a loss): GameOverScreen with the final score, the run's coins and
    /// the rewarded-video offers; restart reloads the scene. Built inactive (UIController shows it).
    /// </summary>
    private static void BuildRestartMenu(Transform ui)
    {
        GameObject menu = Placeholders.Make("RestartMenu", ui);
        menu.SetActive(false);
        GameOver = menu.AddComponent<GameOverScreen>();
        Restart restart = menu.AddComponent<Restart>();

        Placeholders.MakeText("GameOverTitle", menu.transform, "GAME OVER");
        GameOver.text_FinalScore = ScoreText("FinalScore", menu.transform, false);
        ScoreText("FinalBestScore", menu.transform, true);
        GameOver.text_GainedCoins = Placeholders.MakeText("GainedCoins", menu.transform, "");

        GameOver.go_ExtraLife = AddButton("ExtraLife", menu.transform, "EXTRA LIFE", () => GameOver.ShowAdExtraLife()).gameObject;
        GameOver.go_DoubleCoinsSmall = AddButton("DoubleCoinsSmall", menu.transform, "x2", () => GameOver.ShowAdDoubleCoins()).gameObject;
        GameOver.go_DoubleCoinsLarge = AddButton("DoubleCoinsLarge", menu.transform, "DOUBLE COINS", () => GameOver.ShowAdDoubleCoins()).gameObject;
        GameOver.go_VideoLogo = Placeholders.MakeImage("VideoLogo", menu.transform, Placeholders.Sprite("VideoLogo")).gameObject;

        AddButton("Restart", menu.transform, "RESTART", () => restart.RestartActiveScene());
    }

    /// <summary>
    /// The win menu (shown after the star): WinScreen with the run's coins and the double-coins offer;
    /// next reloads the scene on the next level. Built inactive (UIController shows it).
    /// </summary>
    private static void BuildWinMenu(Transform ui)
    {
        GameObject menu = Placeholders.Make("WinMenu", ui);
        menu.SetActive(false);
        Win = menu.AddComponent<WinScreen>();
        Restart restart = menu.AddComponent<Restart>();

        Placeholders.MakeText("WinTitle", menu.transform, "LEVEL COMPLETE!");
        Win.text_FinalScore = ScoreText("WinFinalScore", menu.transform, false);
        Win.text_GainedCoins = Placeholders.MakeText("WinGainedCoins", menu.transform, "");
        Win.go_DoubleCoinsLarge = AddButton("WinDoubleCoins", menu.transform, "DOUBLE COINS", () => Win.ShowAdDoubleCoins()).gameObject;

        AddButton("Next", menu.transform, "NEXT", () => restart.RestartActiveScene());
    }

    private static Text ScoreText(string name, Transform parent, bool best)
    {
        Text text = Placeholders.MakeText(name, parent, "");
        Score score = text.gameObject.AddComponent<Score>();
        score.bestScore = best;
        score.text_Score = text;
        return text;
    }

    /// <summary>
    /// Tutorial steps over the main menu: each a TutorialStage pointing at a main menu button, with its
    /// own button that triggers it; the controller shows the ones due.
    /// </summary>
    private static void BuildTutorial(Transform ui)
    {
        GameObject go = Placeholders.Make("Tutorial", ui);
        Tutorial = go.AddComponent<TutorialStageController>();
        Tutorial.disableOn = Content.TutorialDisableOn;
        Tutorial.stageToDisable1 = Content.TutorialStageToDisable1;
        Tutorial.stageToDisable2 = Content.TutorialStageToDisable2;

        TutorialSteps = new TutorialStage[Content.TutorialSteps.Length];
        for (int i = 0; i < TutorialSteps.Length; i++)
        {
            Content.TutorialStep step = Content.TutorialSteps[i];
            Button hint = AddButton(step.name, MainMenu.transform, step.caption, null);
            TutorialStage stage = hint.gameObject.AddComponent<TutorialStage>();
            stage.requiredReward = step.requiredReward;
            stage.reward = step.reward;
            stage.button = Buttons[step.targetButton];
            hint.onClick.AddListener(() => stage.onTrigger());
            TutorialSteps[i] = stage;
        }
        Tutorial.tutorials = TutorialSteps;
    }

    /// <summary>
    /// The UIController with all seven menus; made last so the menus have started before its Start
    /// hides them.
    /// </summary>
    private static UIController BuildUIController(Transform ui)
    {
        UIController controller = Placeholders.Make("UIController", ui).AddComponent<UIController>();
        controller.mainMenu = MainMenu;
        controller.restartMenu = GameOver.gameObject;
        controller.winRestartMenu = Win.gameObject;
        controller.settingsMenu = Settings.gameObject;
        controller.levelSelectMenu = LevelSelect.gameObject;
        // Not one of UIController's switched menus; nothing opens it.
        PauseMenu = Placeholders.Make("PauseMenu", ui);
        PauseMenu.SetActive(false);
        controller.pauseMenu = PauseMenu;
        controller.creditsMenu = CreditsMenu;
        controller.questsMenu = QuestBoard.gameObject;
        return controller;
    }
}
