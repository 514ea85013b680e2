// Builds the CharacterSelection scene as Unity would load it: the services (only the ones not kept
// from MainMenu), the music, a game controller in selection mode with the shared characters, the
// CharacterSelectionController with its three CharacterSwitchers on a conveyor, the camera, and the
// UI it reads (select screen with the middle buttons, total coins, coins for Facebook or a video,
// buy-random-character dialog, coin shop with its Animator and IAPStoreControllers, info panel, black
// fade), wired as the scripts' fields say, with blank art.
// Objects are created in the order their Start methods need (Start runs in creation order):
// PlayServices, PlayerProgressController, PurchaseHandler, AppsFlyer, then GameControllerSingletone,
// then the CharacterSelectionController (its Start reads the game controller and PlayServices) and
// the coin display (its Start reads the game controller).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class CharacterSelectionScene
{
    public const string SceneName = "CharacterSelection";

    // ------------------------------------------------------------------------ the built scene
    // Set by Build; tests reach the scene's key objects through these.

    public static Content Content { get; private set; }

    public static BGMController Music { get; private set; }
    public static CharacterSelectionController Controller { get; private set; }
    public static AudioSource ConveyorSource { get; private set; }
    public static AudioClip[] ConveyorSounds { get; private set; }

    /// <summary>
    /// The three placeholders as built: left, middle, right. The controller swaps its own
    /// prev/current/next fields as the conveyor slides; these stay as built.
    /// </summary>
    public static CharacterSwitcher[] Switchers { get; private set; }
    public static Transform Convey { get; private set; }

    /// <summary>
    /// Instantiated over the middle character when one is bought (OneTimeEffect: gone after 1 s).
    /// </summary>
    public static GameObject BuyEffectPrefab { get; private set; }

    public static GameObject CharacterSelectScreen { get; private set; }
    public static GameObject MiddleButtonHolder { get; private set; }
    public static GameObject InfoPanel { get; private set; }
    public static Coins TotalCoins { get; private set; }

    public static GameObject BuyCharacterDialog { get; private set; }
    public static BuyRandomCharacterDialog RandomCharacterDialog { get; private set; }

    public static GameObject BuyCoinsScreen { get; private set; }
    /// <summary>
    /// The coin shop's Animator: the bool "Opened" tells whether the shop is shown.
    /// </summary>
    public static Animator BuyCoinsAnimator { get; private set; }

    public static BlackFadeTransition BlackFade { get; private set; }

    /// <summary>
    /// Every button by its object name: "Select", "BuyCharacter", "Locked", "BuyCharacterRealMoney",
    /// "PrevCharacter", "NextCharacter", "Back", "CoinsAmount", "RandomCharacter", "CoinsForFacebook",
    /// "CoinsForAd", "RestorePurchases", "RandomYes", "RandomNo", "Coins2000", "Coins5000",
    /// "Coins8000", "Coins12000", "NoAds", "CloseShop". The coin packs and "NoAds" carry an
    /// IAPStoreController.
    /// </summary>
    public static Dictionary<string, Button> Buttons { get; private set; }

    /// <summary>
    /// The coin packs the shop offers (PurchaseHandler's coins_purchase amounts).
    /// </summary>
    public static readonly int[] CoinPacks = { 2000, 5000, 8000, 12000 };

    // Layout.
    public const float DistanceBetweenCharacters = 10f;

    /// <summary>
    /// GameControllerSingletone's PlayerPrefs key for the selected character.
    /// </summary>
    const string CharacterNameTag = "character_name";
    const string DefaultCharacterName = "Sausage";

    // ------------------------------------------------------------------------ build

    public static void Build()
    {
        Placeholders.BeginScene();
        Placeholders.DefineLayers();

        Content = Content.Get();
        Buttons = new Dictionary<string, Button>();

        // Persistent services first (made only when not kept from MainMenu): PlayServices, then
        // PlayerProgressController (its Start reads PlayServices), PurchaseHandler, AppsFlyer.
        MainMenuScene.BuildServices();

        Music = BuildMusic();
        BuildGameController();

        BuildCamera();
        BuildBuyEffect();
        BuildController();

        // Everything on screen hangs under one UI root.
        Transform ui = Placeholders.Make("UI", null).transform;
        BuildSelectScreen(ui);
        BuildBuyCharacterDialog(ui);
        BuildBuyCoinsScreen(ui);
        BlackFade = BuildBlackFade(ui);
        Controller.blackFadeTransition = BlackFade;
    }

    /// <summary>
    /// The game controller in selection mode: the same characters as MainMenu, the music; it shows no
    /// player and no banner. Reached first (no character saved yet, as on a first launch straight into
    /// this scene), it selects the default character as MainMenu's controller would, through its
    /// selectedCharacterNameOverride.
    /// </summary>
    private static GameControllerSingletone BuildGameController()
    {
        GameControllerSingletone gc = Placeholders.Make("GameController", null, typeof(GameControllerSingletone)).GetComponent<GameControllerSingletone>();
        gc.characterSelectionScene = true;
        gc.showBanner = false;
        gc.bgmController = Music;
        Placeholders.SetField(gc, "characters", Content.Characters);
        if (!PlayerPrefs.HasKey(CharacterNameTag))
        {
            gc.selectedCharacterNameOverride = DefaultCharacterName;
        }
        return gc;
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

    private static void BuildCamera()
    {
        GameObject go = Placeholders.Make("Main Camera", null, new Vector3(0f, 3f, -12f), typeof(Camera));
        go.tag = "MainCamera";
    }

    /// <summary>
    /// The effect spawned over a bought character: a one-second particle burst that removes itself.
    /// </summary>
    private static void BuildBuyEffect()
    {
        BuyEffectPrefab = Placeholders.MakePrefab("BuyEffect", typeof(ParticleSystem), typeof(OneTimeEffect));
        ParticleSystem particles = BuyEffectPrefab.GetComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particles.main;
        main.duration = 1f;
        BuyEffectPrefab.GetComponent<OneTimeEffect>().particleSystemComponent = particles;
    }

    /// <summary>
    /// The controller (with the AudioSource it plays the conveyor clips on), the conveyor under the
    /// characters and the three CharacterSwitchers, one spacing apart along the controller's right.
    /// Each switcher's character is its own object (no Character3D: the skins' animator controllers
    /// treat it as standing on the ground), its skin goes under a "Visuals" child.
    /// </summary>
    private static void BuildController()
    {
        GameObject go = Placeholders.Make("CharacterSelection", null, typeof(AudioSource));
        ConveyorSource = go.GetComponent<AudioSource>();
        ConveyorSource.playOnAwake = false;
        Controller = go.AddComponent<CharacterSelectionController>();
        Controller.bgmController = Music;
        Controller.distanceBetweenCharacters = DistanceBetweenCharacters;
        Controller.duration = 0.5f;
        // Eases in, overshoots a little past the next place, settles on it.
        Controller.curve = new AnimationCurve(
            new Keyframe(0f, 0f, 0f, 0f),
            new Keyframe(0.7f, 1.08f, 0f, 0f),
            new Keyframe(1f, 1f, 0f, 0f));
        ConveyorSounds = new AudioClip[]
        {
            Placeholders.Clip("Sound_Conveyor1", 0.5f),
            Placeholders.Clip("Sound_Conveyor2", 0.5f),
        };
        Controller.conveyorSounds = ConveyorSounds;
        Controller.spawnOnCharacterBuy = new GameObject[] { BuyEffectPrefab };
        Controller.mainMenuSceneName = MainMenuScene.SceneName;
        Controller.coinsForFacebookAmount = 200;
        Controller.coinsForAdAmount = 50;
        Controller.delayBetweenCoinsForAd = 300;

        GameObject convey = Placeholders.Make("Conveyor", null, new Vector3(0f, -0.25f, 0f));
        convey.transform.localScale = new Vector3(6f * DistanceBetweenCharacters, 0.5f, 3f);
        Placeholders.AddMesh(convey, Content.CubeMesh, Content.DefaultMaterial);
        Convey = convey.transform;
        Controller.convey = Convey;

        Switchers = new CharacterSwitcher[]
        {
            BuildSwitcher("PrevCharacter", go.transform, -DistanceBetweenCharacters),
            BuildSwitcher("CurrentCharacter", go.transform, 0f),
            BuildSwitcher("NextCharacter", go.transform, DistanceBetweenCharacters),
        };
        Controller.prevCharacter = Switchers[0];
        Controller.currentCharacter = Switchers[1];
        Controller.nextCharacter = Switchers[2];
    }

    private static CharacterSwitcher BuildSwitcher(string name, Transform parent, float x)
    {
        GameObject go = Placeholders.Make(name, parent, new Vector3(x, 0f, 0f));
        CharacterSwitcher switcher = go.AddComponent<CharacterSwitcher>();
        switcher.character = go;
        switcher.visualsContainer = Placeholders.Make("Visuals", go.transform).transform;
        switcher.lockedMaterial = Content.LockedMaterial;
        return switcher;
    }

    // ------------------------------------------------------------------------ UI

    private static Button AddButton(string name, Transform parent, string caption, UnityEngine.Events.UnityAction onClick)
    {
        Button button = Placeholders.MakeButton(name, parent, caption, onClick);
        Buttons[name] = button;
        return button;
    }

    private static Text Caption(Button button)
    {
        return button.transform.Find("Caption").GetComponent<Text>();
    }

    /// <summary>
    /// The select screen: the middle buttons (select, buy with coins, locked, buy with real money; the
    /// controller shows the ones that fit the middle character; select and both buy buttons call
    /// OnSelectButtonPressed, which picks the action from the character's ownership and currency),
    /// arrows that slide the conveyor, back to the main menu, the random-character offer, coins for
    /// Facebook or a video, restore purchases and the info panel. The total coins sit outside it (also
    /// shown in the coin shop); pressing them opens or closes the shop.
    /// </summary>
    private static void BuildSelectScreen(Transform ui)
    {
        CharacterSelectScreen = Placeholders.Make("CharacterSelectScreen", ui);
        Transform screen = CharacterSelectScreen.transform;
        Controller.characterSelectScreen = CharacterSelectScreen;

        Placeholders.MakeText("Title", screen, "CHOOSE YOUR CHARACTER");

        MiddleButtonHolder = Placeholders.Make("MiddleButtons", screen);
        Transform middle = MiddleButtonHolder.transform;
        Controller.middleButtonHolder = MiddleButtonHolder;

        Button select = AddButton("Select", middle, "SELECT", Controller.OnSelectButtonPressed);
        Controller.selectCharacterButton = select.gameObject;

        // The controller shows the buy buttons that fit the middle character (none if the saved
        // character is unknown).
        Button buy = AddButton("BuyCharacter", middle, "", Controller.OnSelectButtonPressed);
        buy.gameObject.SetActive(false);
        Controller.buyCharacterButton = buy.gameObject;
        Controller.buyCharacterButtonText = Caption(buy);

        // Only a slide shows it (while the middle character's achievement isn't completed).
        Button locked = AddButton("Locked", middle, "LOCKED", null);
        locked.gameObject.SetActive(false);
        Controller.lockCharacterButton = locked.gameObject;

        Button buyRealMoney = AddButton("BuyCharacterRealMoney", middle, "", Controller.OnSelectButtonPressed);
        buyRealMoney.gameObject.SetActive(false);
        Controller.buyCharacterRealMoneyButton = buyRealMoney.gameObject;
        Controller.buyCharacterRealMoneyButtonText = Caption(buyRealMoney);

        AddButton("PrevCharacter", screen, "<", () => Controller.forceSwitchCharacter(-1));
        AddButton("NextCharacter", screen, ">", () => Controller.forceSwitchCharacter(1));
        AddButton("Back", screen, "BACK", Controller.OnMainMenuButtonPressed);

        AddButton("RandomCharacter", screen, "RANDOM " + GameControllerSingletone.RandomCharacterCost, Controller.OnRandomCharacterButtonPressed);

        Button facebook = AddButton("CoinsForFacebook", screen, "", Controller.OnCoinsForFacebookClicked);
        Controller.coinsForFacebookButton = facebook.gameObject;
        Controller.coinsForFacebookButtonText = Caption(facebook);

        // Shown by the controller once a rewarded video is ready and the delay has passed.
        Button ad = AddButton("CoinsForAd", screen, "", Controller.OnCoinsForAdClicked);
        ad.gameObject.SetActive(false);
        Controller.coinsForAdButton = ad.gameObject;
        Controller.coinsForAdButtonText = Caption(ad);

        AddButton("RestorePurchases", screen, "RESTORE PURCHASES", Controller.RestorePurchases);

        // Shown by the controller while the middle character has an info sprite.
        InfoPanel = Placeholders.Make("InfoPanel", screen);
        InfoPanel.AddComponent<Image>();
        InfoPanel.SetActive(false);
        Controller.infoPanel = InfoPanel;

        Button coinsAmount = AddButton("CoinsAmount", ui, null, Controller.OnCoinsAmountButtonPressed);
        Text total = Placeholders.MakeText("TotalCoins", coinsAmount.transform, "0");
        TotalCoins = total.gameObject.AddComponent<Coins>();
        TotalCoins.text_Coins = total;
        TotalCoins.displayType = Coins.DisplayType.TotalCoins;
    }

    /// <summary>
    /// The buy-random-character dialog: its question (set by BuyRandomCharacterDialog), yes and no.
    /// Built active; the controller's Start hides it.
    /// </summary>
    private static void BuildBuyCharacterDialog(Transform ui)
    {
        BuyCharacterDialog = Placeholders.Make("BuyCharacterDialog", ui);
        Transform dialog = BuyCharacterDialog.transform;
        Controller.buyCharacterDialog = BuyCharacterDialog;

        RandomCharacterDialog = BuyCharacterDialog.AddComponent<BuyRandomCharacterDialog>();
        RandomCharacterDialog.questionText = Placeholders.MakeText("Question", dialog, "");

        AddButton("RandomYes", dialog, "YES", Controller.OnBuyCharacterDialogAccepted);
        AddButton("RandomNo", dialog, "NO", Controller.OnBuyCharacterDialogCanceled);
    }

    /// <summary>
    /// The coin shop: an Animator (bool "Opened"), one button per coin pack and a no-ads button, each
    /// with an IAPStoreController its onClick calls, and a close button. Built inactive (closed); the
    /// controller activates it when it opens the shop.
    /// </summary>
    private static void BuildBuyCoinsScreen(Transform ui)
    {
        BuyCoinsScreen = Placeholders.Make("BuyCoinsScreen", ui, typeof(Animator));
        Transform shop = BuyCoinsScreen.transform;
        BuyCoinsAnimator = BuyCoinsScreen.GetComponent<Animator>();
        Controller.buyCoinsScreen = BuyCoinsScreen;

        Placeholders.MakeText("ShopTitle", shop, "GET COINS");

        foreach (int amount in CoinPacks)
        {
            int coins = amount;
            Button pack = AddButton("Coins" + coins, shop, coins + " COINS", null);
            IAPStoreController store = pack.gameObject.AddComponent<IAPStoreController>();
            pack.onClick.AddListener(() => store.OnBuyCoins(coins));
        }

        Button noAds = AddButton("NoAds", shop, "NO ADS", null);
        IAPStoreController noAdsStore = noAds.gameObject.AddComponent<IAPStoreController>();
        noAds.onClick.AddListener(noAdsStore.OnDisableAds);
        Controller.disableAdsButton = noAds.gameObject;

        AddButton("CloseShop", shop, "BACK", Controller.OnGoToSelectScreenButtonPressed);

        BuyCoinsScreen.SetActive(false);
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
}
