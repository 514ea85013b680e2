// The game's shared content for the example scenes, made as Unity would load it from the project's
// assets: characters (CharacterInfo), the GameLoopContainer with its worlds and levels, the pooled
// prefabs (obstacle, coin, trampoline, star, shelves), product meshes, quests and tutorial steps.
//
// Assets persist across scene loads in Unity, so the content is made once and kept (quest progress
// held in the BasicQuest assets survives a scene reload, as in Unity). It is made anew when it is
// first asked for and after its assets were destroyed (EngineHost.Reset destroys the prefabs).
using System.Collections.Generic;
using Damage;
using ObjectPooling;
using UnityEngine;

/// <summary>
/// Instances come only from Get, because the constructor is private. The constructor's Make steps
/// fill every field, and later steps read fields that earlier ones set (LockedMaterial, CubeMesh,
/// the clips, the prefabs), so those steps must keep their order.
/// </summary>
public class Content
{
    /// <summary>
    /// Starts as null and is replaced whenever Get finds the kept content dead. Anyone still
    /// holding an older instance keeps that instance's fields.
    /// </summary>
    private static Content cached;

    /// <summary>
    /// The kept content (see the file comment for when it is made anew).
    /// </summary>
    public static Content Get()
    {
        // On the first call cached is null, so the content is built. After the prefabs are
        // destroyed, Unity's overloaded == makes a destroyed asset compare equal to null, so
        // IsAlive fails and everything is built again.
        if (cached == null || !cached.IsAlive())
        {
            // This builds every asset anew, including the quest assets, so quest progress held in
            // the old BasicQuest objects is not carried over.
            cached = new Content();
        }
        return cached;
    }

    // ------------------------------------------------------------------------ art

    public Material DefaultMaterial;
    public Material ProductMaterial;
    /// <summary>
    /// The black material for the locked look, on switchers and in each character's
    /// lockedCharacterMaterials. It is made in MakeArt, before MakeCharacters reads it.
    /// </summary>
    public Material LockedMaterial;

    /// <summary>
    /// Shared by the obstacle and trampoline visuals, the shelf bodies and the selection scene's
    /// conveyor.
    /// </summary>
    public Mesh CubeMesh;
    /// <summary>
    /// Used for the coin and star visuals. It is built by the same BoxMesh call as the cube, with
    /// unit size.
    /// </summary>
    public Mesh SphereMesh;

    /// <summary>
    /// The selection scene hands this clip to its BGMController as mainBGM.
    /// </summary>
    public AudioClip MenuMusic;
    public AudioClip LosingMusic;
    public AudioClip WinningMusic;
    public AudioClip ContinueMusic;
    public AudioClip CoinSound;
    public AudioClip BounceSound;
    public AudioClip StarSound;
    public AudioClip DeathHitSound;
    public AudioClip DeathSplatSound;

    // ------------------------------------------------------------------------ characters

    /// <summary>
    /// The characters array of GameControllerSingletone: Sausage (default, owned), Tomato, Watermelon
    /// (extra life), BananaPeel (real money), Pineapple (needs an achievement).
    /// </summary>
    public CharacterInfo[] Characters;
    /// <summary>
    /// Costs 0 in in-game coins. It sits at index 0 of Characters and is the default name the
    /// selection scene sets when no character is saved.
    /// </summary>
    public CharacterInfo Sausage;
    public CharacterInfo Tomato;
    /// <summary>
    /// Carries the extra life: on damage it switches to WatermelonHalf, and it has an info sprite,
    /// so the selection scene's info panel appears while it is in the middle.
    /// </summary>
    public CharacterInfo Watermelon;
    /// <summary>
    /// Watermelon's look after losing its extra life (not in the characters array).
    /// </summary>
    public CharacterInfo WatermelonHalf;
    /// <summary>
    /// The one character priced with Currency.USD: cost 0.99, so the selection scene offers it
    /// through its real-money buy button.
    /// </summary>
    public CharacterInfo BananaPeel;
    /// <summary>
    /// Locked behind the achievement "fruit_stand". That is the reward of the quest "Finish Fruit
    /// Stand", the first level of world 0.
    /// </summary>
    public CharacterInfo Pineapple;

    // ------------------------------------------------------------------------ run prefabs

    public GameObject ObstaclePrefab;
    /// <summary>
    /// A pooled trigger with a Pickup that plays CoinSound. Patterns place it on every spawn line.
    /// </summary>
    public GameObject CoinPrefab;
    public GameObject TrampolinePrefab;
    public GameObject StarPrefab;

    /// <summary>
    /// The pooled prefabs the SpawnPoolsController presets.
    /// </summary>
    public PooledObject[] PooledPrefabs;

    // ------------------------------------------------------------------------ shelves

    public GameObject ShelfStandardPrefab;
    public GameObject ShelfTinEggsPrefab;
    public GameObject FridgeDrinksPrefab;
    public GameObject FridgeMilkPrefab;

    /// <summary>
    /// The ShelfFiller's mesh library: every shelf type has at least one product.
    /// </summary>
    public ShelfFiller.Entry[] Products;

    // ------------------------------------------------------------------------ levels

    public GameLoopContainer GameLoops;

    // ------------------------------------------------------------------------ quests and tutorial

    /// <summary>
    /// The quest board's available quests, in list order.
    /// </summary>
    public BasicQuest[] Quests;

    /// <summary>
    /// How many slots the quest board shows.
    /// </summary>
    public int QuestSlots = 3;

    /// <summary>
    /// Plain data for one main menu tutorial step. requiredReward names a reward that an earlier
    /// step or the quest board grants.
    /// </summary>
    public class TutorialStep
    {
        public string name;
        public string caption;
        public string requiredReward;
        public string reward;
        /// <summary>
        /// The main menu button the step points at: "Play", "LevelSelect" or "Quests".
        /// </summary>
        public string targetButton;
    }

    /// <summary>
    /// Three steps in order; each later step requires a reward that is granted before it.
    /// </summary>
    public TutorialStep[] TutorialSteps;
    /// <summary>
    /// TutorialStageController.disableOn and the two steps it marks done once the second character is
    /// owned.
    /// </summary>
    public string TutorialDisableOn = "second_character_owned";
    public int TutorialStageToDisable1 = 0;
    public int TutorialStageToDisable2 = 1;

    // ------------------------------------------------------------------------ making it

    private Content()
    {
        // Called here as well as by the scene builders, so Content can also be built on its own.
        // The layers exist before the obstacle prefab takes Placeholders.ObstacleLayer.
        Placeholders.DefineLayers();
        // Art comes first: characters need LockedMaterial, the run prefabs need the meshes and
        // sounds, and the shelves need CubeMesh.
        MakeArt();
        MakeCharacters();
        MakeRunPrefabs();
        // Shelves come before the levels, because each world's shelf entries hold these prefabs;
        // the patterns hold the run prefabs in the same way.
        MakeShelves();
        MakeLevels();
        // The quests' achievement names tie into Pineapple's requiredAchievement and the
        // tutorial's third step, so all three spell them the same way.
        MakeQuests();
        MakeTutorial();
    }

    private bool IsAlive()
    {
        // Checks one asset from each build step: levels, run prefabs, shelves, characters, quests.
        // If any of them was destroyed it compares equal to null and Get rebuilds the whole
        // content; Quests is always set by the constructor, so indexing it is fine.
        return GameLoops != null && ObstaclePrefab != null && ShelfStandardPrefab != null
            && Sausage != null && Quests[0] != null;
    }

    private void MakeArt()
    {
        DefaultMaterial = Placeholders.Material("Default");
        ProductMaterial = Placeholders.Material("Products");
        // Black, so a locked character shows as a dark silhouette once its materials are swapped
        // for this one.
        LockedMaterial = Placeholders.Material("Locked", Color.black);

        CubeMesh = Placeholders.BoxMesh("Cube", Vector3.one);
        SphereMesh = Placeholders.BoxMesh("Sphere", Vector3.one);

        MenuMusic = Placeholders.Clip("Music_Menu", 30f);
        LosingMusic = Placeholders.Clip("Music_Losing", 3f);
        WinningMusic = Placeholders.Clip("Music_Winning", 3f);
        ContinueMusic = Placeholders.Clip("Music_Continue", 6f);
        CoinSound = Placeholders.Clip("Sound_Coin", 0.2f);
        BounceSound = Placeholders.Clip("Sound_Bounce", 0.3f);
        StarSound = Placeholders.Clip("Sound_Star", 1f);
        DeathHitSound = Placeholders.Clip("Sound_DeathHit", 0.4f);
        DeathSplatSound = Placeholders.Clip("Sound_DeathSplat", 0.6f);
    }

    // ------------------------------------------------------------------------ characters

    private void MakeCharacters()
    {
        // The arguments are body color, second color, cost and currency; 0 with InGame means
        // Sausage needs no purchase.
        Sausage = MakeCharacter("Sausage", new Color(0.8f, 0.3f, 0.2f), new Color(0.9f, 0.6f, 0.4f), 0f, CharacterInfo.Currency.InGame);
        // Tomato costs 200 coins, which is also what the Facebook button pays out in the selection
        // scene.
        Tomato = MakeCharacter("Tomato", new Color(0.9f, 0.1f, 0.1f), new Color(0.2f, 0.7f, 0.2f), 200f, CharacterInfo.Currency.InGame);

        // Built before Watermelon so that switchToAfterDamage can point at it. It is left out of
        // Characters, so it never shows on the conveyor.
        WatermelonHalf = MakeCharacter("WatermelonHalf", new Color(0.9f, 0.2f, 0.3f), new Color(0.1f, 0.5f, 0.1f), 0f, CharacterInfo.Currency.InGame);
        Watermelon = MakeCharacter("Watermelon", new Color(0.1f, 0.6f, 0.1f), new Color(0.9f, 0.2f, 0.3f), 500f, CharacterInfo.Currency.InGame);
        Watermelon.hasExtraLife = true;
        Watermelon.switchToAfterDamage = WatermelonHalf;
        Watermelon.infoPanel = Placeholders.Sprite("Info_ExtraLife");

        // The price 0.99 goes into the same float cost field as the coin prices; only the currency
        // tells them apart.
        BananaPeel = MakeCharacter("BananaPeel", new Color(1f, 0.9f, 0.2f), new Color(0.6f, 0.5f, 0.1f), 0.99f, CharacterInfo.Currency.USD);

        Pineapple = MakeCharacter("Pineapple", new Color(0.9f, 0.7f, 0.1f), new Color(0.3f, 0.6f, 0.1f), 300f, CharacterInfo.Currency.InGame);
        // Until "fruit_stand" is earned, the selection scene shows the Locked button for Pineapple
        // instead of a buy button.
        Pineapple.requiredAchievement = "fruit_stand";

        // GetCharacterInfo(1) is the tutorial's "second character".
        Characters = new CharacterInfo[] { Sausage, Tomato, Watermelon, BananaPeel, Pineapple };
    }

    private CharacterInfo MakeCharacter(string characterName, Color color0, Color color1, float cost, CharacterInfo.Currency currency)
    {
        CharacterInfo info = ScriptableObject.CreateInstance<CharacterInfo>();
        ((Object)info).name = characterName;
        info.name = characterName;
        // color0 is also the tint of the skin's material in MakeCharacterVisuals.
        info.characterColors = new Color[] { color0, color1 };
        info.visuals = MakeCharacterVisuals(characterName, color0);
        info.lockedCharacterMaterials = new Material[] { LockedMaterial };
        info.cost = cost;
        info.currency = currency;
        info.animSpeedMultiplier_Walk = 1f;
        // An empty array rather than null, so a switch to this character spawns nothing.
        info.spawnOnSwitch = new GameObject[0];
        return info;
    }

    /// <summary>
    /// A skin: an Animator on the root (its parameters are set by Character3DAnimatorController) and a
    /// SkinnedMeshRenderer child (the locked look replaces its materials).
    /// </summary>
    private GameObject MakeCharacterVisuals(string characterName, Color color)
    {
        // The skin is a prefab whose root carries the Animator; the switcher places it under its
        // "Visuals" child.
        GameObject visuals = Placeholders.MakePrefab(characterName + "_Visuals", typeof(Animator));
        // Raised by 1 so the unit body sits on the ground, not halfway through it.
        GameObject body = Placeholders.Make("Body", visuals.transform, new Vector3(0f, 1f, 0f));
        SkinnedMeshRenderer skin = body.AddComponent<SkinnedMeshRenderer>();
        // Each character gets its own material in its body color.
        skin.sharedMaterials = new Material[] { Placeholders.Material(characterName, color) };
        return visuals;
    }

    // ------------------------------------------------------------------------ run prefabs

    private void MakeRunPrefabs()
    {
        // Obstacle: a solid box that damages the player on contact.
        ObstaclePrefab = MakeMovingPrefab("Obstacle", typeof(CollisionDamager), typeof(ObstacleInfo));
        // Set on the root, where its collider also sits.
        ObstaclePrefab.layer = Placeholders.ObstacleLayer;
        // Not a trigger (the last argument is false, while coin, trampoline and star pass true): a
        // solid 2 by 2 by 1 block, lifted by 1 so it rests on the floor.
        Placeholders.AddBox(ObstaclePrefab, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 1f), false);
        // The visual box takes the same offset and size as the collider, so what is seen is what
        // hits.
        AddVisuals(ObstaclePrefab, CubeMesh, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 1f));

        // Coin: a trigger that counts a pickup.
        CoinPrefab = MakeMovingPrefab("Coin");
        Placeholders.AddBox(CoinPrefab, Vector3.zero, new Vector3(1f, 1f, 1f), true);
        // An AudioSource with no clip of its own; the pickup, trampoline and star scripts are each
        // given their own sound.
        Placeholders.AddAudio(CoinPrefab, null);
        Pickup pickup = CoinPrefab.AddComponent<Pickup>();
        pickup.pickupSound = CoinSound;
        AddVisuals(CoinPrefab, SphereMesh, Vector3.zero, new Vector3(0.8f, 0.8f, 0.1f));

        // Trampoline: a trigger that launches the player.
        TrampolinePrefab = MakeMovingPrefab("Trampoline");
        Placeholders.AddBox(TrampolinePrefab, new Vector3(0f, 0.25f, 0f), new Vector3(2f, 0.5f, 2f), true);
        Placeholders.AddAudio(TrampolinePrefab, null);
        Trampoline trampoline = TrampolinePrefab.AddComponent<Trampoline>();
        trampoline.bounceSound = BounceSound;
        AddVisuals(TrampolinePrefab, CubeMesh, new Vector3(0f, 0.25f, 0f), new Vector3(2f, 0.5f, 2f));

        // Star: the level's goal, a trigger across every lane so the player can't miss it.
        StarPrefab = MakeMovingPrefab("Star");
        // 16 units wide, so the star's trigger covers all five spawn lines whichever one the
        // pattern puts it on.
        Placeholders.AddBox(StarPrefab, Vector3.zero, new Vector3(16f, 3f, 1f), true);
        Placeholders.AddAudio(StarPrefab, null);
        Star star = StarPrefab.AddComponent<Star>();
        star.sound = StarSound;
        // An empty array rather than null: picking up the star spawns nothing extra.
        star.spawnOnPickUp = new GameObject[0];
        AddVisuals(StarPrefab, SphereMesh, Vector3.zero, new Vector3(1.5f, 1.5f, 0.3f));

        // Only the four run prefabs are listed. The shelf prefabs also carry PooledObject but are
        // not preset through this array.
        PooledPrefabs = new PooledObject[]
        {
            ObstaclePrefab.GetComponent<PooledObject>(),
            CoinPrefab.GetComponent<PooledObject>(),
            TrampolinePrefab.GetComponent<PooledObject>(),
            StarPrefab.GetComponent<PooledObject>(),
        };
    }

    /// <summary>
    /// A pooled prefab moving toward the player with the obstacles' speed, returned to its pool once
    /// it leaves the play area.
    /// </summary>
    private GameObject MakeMovingPrefab(string prefabName, params System.Type[] extra)
    {
        // Every moving prefab gets PooledObject and WorldZMovement at creation, so the two lines
        // below can wire components that already exist.
        GameObject prefab = Placeholders.MakePrefab(prefabName, typeof(PooledObject), typeof(WorldZMovement));
        ObstacleMovementSpeedController speedController = prefab.AddComponent<ObstacleMovementSpeedController>();
        // The speed controller drives this same prefab's WorldZMovement, so pooled objects keep
        // pace with the obstacles.
        speedController.worldZMovement = prefab.GetComponent<WorldZMovement>();
        OutOfPlayAreaPooledObjectRecycler recycler = prefab.AddComponent<OutOfPlayAreaPooledObjectRecycler>();
        // The recycler hands back this prefab's own PooledObject when it leaves the play area.
        recycler.pooledObject = prefab.GetComponent<PooledObject>();
        foreach (System.Type type in extra)
        {
            // Extra behaviour is added last; for example, the obstacle receives CollisionDamager
            // and ObstacleInfo here.
            prefab.AddComponent(type);
        }
        return prefab;
    }

    private void AddVisuals(GameObject prefab, Mesh mesh, Vector3 localPosition, Vector3 localScale)
    {
        // The visuals go on a child, so scaling them leaves the root and its collider untouched.
        GameObject visuals = Placeholders.Make("Visuals", prefab.transform, localPosition);
        visuals.transform.localScale = localScale;
        Placeholders.AddMesh(visuals, mesh, DefaultMaterial);
    }

    // ------------------------------------------------------------------------ shelves

    private void MakeShelves()
    {
        Mesh can = Placeholders.BoxMesh("Product_Can", new Vector3(0.3f, 0.4f, 0.3f));
        Mesh cereal = Placeholders.BoxMesh("Product_Cereal", new Vector3(0.4f, 0.6f, 0.2f));
        Mesh eggs = Placeholders.BoxMesh("Product_Eggs", new Vector3(0.6f, 0.2f, 0.3f));
        Mesh bottle = Placeholders.BoxMesh("Product_Bottle", new Vector3(0.2f, 0.7f, 0.2f));
        Mesh milk = Placeholders.BoxMesh("Product_Milk", new Vector3(0.3f, 0.5f, 0.3f));

        // shelfType is a set of flags joined with |, so one product can fit several shelves:
        // Standard gets can and cereal, TinEggs gets can and eggs, DrinksFridge gets bottle and
        // milk, and MilkFridge gets milk.
        Products = new ShelfFiller.Entry[]
        {
            Product(can, ShelfFiller.ShelfType.Standard | ShelfFiller.ShelfType.TinEggs),
            Product(cereal, ShelfFiller.ShelfType.Standard),
            Product(eggs, ShelfFiller.ShelfType.TinEggs),
            Product(bottle, ShelfFiller.ShelfType.DrinksFridge),
            Product(milk, ShelfFiller.ShelfType.MilkFridge | ShelfFiller.ShelfType.DrinksFridge),
        };

        // Length along the lane, then the number of product rows. Standard is 4 long with 3 rows.
        ShelfStandardPrefab = MakeShelf("Shelf_Standard", 4f, 3);
        ShelfTinEggsPrefab = MakeShelf("Shelf_TinEggs", 3f, 2);
        FridgeDrinksPrefab = MakeShelf("Fridge_Drinks", 4f, 4);
        FridgeMilkPrefab = MakeShelf("Fridge_Milk", 3f, 3);
    }

    private static ShelfFiller.Entry Product(Mesh mesh, ShelfFiller.ShelfType shelfType)
    {
        ShelfFiller.Entry entry = new ShelfFiller.Entry();
        entry.mesh = mesh;
        entry.shelfType = shelfType;
        return entry;
    }

    /// <summary>
    /// A shelf: Shelf (size.x is its length along the lane), moving with the world, tipping over past
    /// z 90, recycled out of the play area; a "SpawnPoints" child with rows of "FrontPoint" children.
    /// </summary>
    private GameObject MakeShelf(string shelfName, float length, int rows)
    {
        // Unlike MakeMovingPrefab, a shelf gets ShelvesFalling and no
        // ObstacleMovementSpeedController.
        GameObject shelf = Placeholders.MakePrefab(shelfName, typeof(PooledObject), typeof(WorldZMovement), typeof(ShelvesFalling));
        Shelf shelfParams = shelf.AddComponent<Shelf>();
        // Height is 0.5 plus one per row: 3 rows give 3.5, and 4 rows give 4.5.
        shelfParams.size = new Vector3(length, 0.5f + rows, 1f);
        OutOfPlayAreaPooledObjectRecycler recycler = shelf.AddComponent<OutOfPlayAreaPooledObjectRecycler>();
        recycler.pooledObject = shelf.GetComponent<PooledObject>();

        // Centred at half the height, so the body's bottom sits at y 0.
        GameObject body = Placeholders.Make("Body", shelf.transform, new Vector3(0f, shelfParams.size.y * 0.5f, 0f));
        body.transform.localScale = shelfParams.size;
        Placeholders.AddMesh(body, CubeMesh, DefaultMaterial);

        GameObject spawnPoints = Placeholders.Make("SpawnPoints", shelf.transform);
        // Two points per unit of length: 4 gives 8 points per row, and 3 gives 6.
        int pointsPerRow = Mathf.RoundToInt(length * 2f);
        for (int row = 0; row < rows; row++)
        {
            // Rows sit 1 apart starting at 0.5 (0.5, 1.5, 2.5 for three rows) and 0.3 toward the
            // front.
            GameObject rowObject = Placeholders.Make("Row" + row, spawnPoints.transform, new Vector3(0f, 0.5f + row, 0.3f));
            for (int i = 0; i < pointsPerRow; i++)
            {
                // Each point is the centre of an equal cell. For length 4 with 8 points the cells
                // are 0.5 wide, so x runs -1.75, -1.25 and so on up to 1.75.
                float x = -0.5f * length + (i + 0.5f) * length / pointsPerRow;
                Placeholders.Make("FrontPoint" + i, rowObject.transform, new Vector3(x, 0f, 0f));
            }
        }
        return shelf;
    }

    // ------------------------------------------------------------------------ levels

    private void MakeLevels()
    {
        // Patterns: objects on the five spawn lines (0 left .. 4 right), by distance from the
        // pattern's start.
        Pattern coinsMiddle = MakePattern("Coins Middle", Pattern.Difficulty.Easy);
        for (int i = 0; i < 5; i++)
        {
            // Five coins on the middle line, spaced 4 apart: at 0, 4, 8, 12 and 16.
            coinsMiddle.Add(Place(CoinPrefab, 2), 4f * i, 1f, 0f);
        }

        Pattern coinsZigzag = MakePattern("Coins Zigzag", Pattern.Difficulty.Easy);
        // The spawn lines the coins visit in turn, spaced 5 apart, so the player sways left and
        // back across the middle.
        int[] zigzag = { 1, 2, 3, 2, 1 };
        for (int i = 0; i < zigzag.Length; i++)
        {
            coinsZigzag.Add(Place(CoinPrefab, zigzag[i]), 5f * i, 1f, 0f);
        }

        Pattern gapMiddle = MakePattern("Gap Middle", Pattern.Difficulty.Medium);
        gapMiddle.Add(Place(ObstaclePrefab, 0), 0f, 0f, 0f);
        gapMiddle.Add(Place(ObstaclePrefab, 1), 0f, 0f, 0f);
        gapMiddle.Add(Place(CoinPrefab, 2), 0f, 1f, 0f);
        gapMiddle.Add(Place(ObstaclePrefab, 3), 0f, 0f, 0f);
        gapMiddle.Add(Place(ObstaclePrefab, 4), 0f, 0f, 0f);
        gapMiddle.Add(Place(CoinPrefab, 2), 6f, 1f, 0f);

        Pattern slalom = MakePattern("Slalom", Pattern.Difficulty.Medium);
        slalom.Add(Place(ObstaclePrefab, 1), 0f, 0f, 0f);
        slalom.Add(Place(ObstaclePrefab, 2), 0f, 0f, 0f);
        slalom.Add(Place(CoinPrefab, 3), 0f, 1f, 0f);
        slalom.Add(Place(CoinPrefab, 3), 8f, 1f, 0f);
        slalom.Add(Place(ObstaclePrefab, 3), 20f, 0f, 0f);
        slalom.Add(Place(ObstaclePrefab, 4), 20f, 0f, 0f);
        slalom.Add(Place(CoinPrefab, 2), 20f, 1f, 0f);

        Pattern jump = MakePattern("Trampoline Jump", Pattern.Difficulty.Hard);
        jump.Add(Place(TrampolinePrefab, 2), 0f, 0f, 0f);
        jump.Add(Place(CoinPrefab, 2), 6f, 5f, 0f);
        jump.Add(Place(ObstaclePrefab, 1), 8f, 0f, 0f);
        jump.Add(Place(ObstaclePrefab, 3), 8f, 0f, 0f);
        jump.Add(Place(CoinPrefab, 2), 10f, 6f, 0f);
        jump.Add(Place(CoinPrefab, 2), 14f, 5f, 0f);

        Pattern goal = MakePattern("Goal Star", Pattern.Difficulty.Easy);
        goal.Add(Place(CoinPrefab, 2), 0f, 1f, 0f);
        // The star lies 10 past the pattern's start, behind a single lead-in coin.
        goal.Add(Place(StarPrefab, 2), 10f, 1.5f, 0f);

        // Pattern groups and stages.
        PatternGroup coinsGroup = MakeGroup("Coins", false, coinsMiddle, coinsZigzag);
        PatternGroup obstaclesGroup = MakeGroup("Obstacles", false, gapMiddle, slalom);
        PatternGroup jumpGroup = MakeGroup("Jumps", false, jump, coinsZigzag);
        PatternGroup goalGroup = MakeGroup("Goal", true, goal);

        // Each stage takes a pattern count between minLength and maxLength from its groups; Mixed
        // draws from both the obstacle and the jump groups.
        Stage warmup = MakeStage("Warmup", 2, 3, coinsGroup);
        Stage obstacles = MakeStage("Obstacles", 2, 4, obstaclesGroup);
        Stage jumps = MakeStage("Jumps", 1, 2, jumpGroup);
        Stage mixed = MakeStage("Mixed", 2, 4, obstaclesGroup, jumpGroup);
        Stage finish = MakeStage("Finish", 1, 1, goalGroup);

        GameLoopContainer.World supermarket = new GameLoopContainer.World();
        supermarket.name = "Supermarket";
        // The level quests name this world by uniqueId: "Finish Fruit Stand" uses 0.
        supermarket.uniqueId = 0;
        supermarket.floorMaterial = Placeholders.Material("Floor_Tiles", new Color(0.9f, 0.9f, 0.85f));
        // Each entry pairs a shelf prefab with the type that picks its products from Products:
        // here Standard and TinEggs.
        supermarket.shelves = new ShelvesGenerator.Entry[]
        {
            Shelves(ShelfStandardPrefab, ShelfFiller.ShelfType.Standard),
            Shelves(ShelfTinEggsPrefab, ShelfFiller.ShelfType.TinEggs),
        };
        supermarket.tint = new Color(1f, 0.95f, 0.85f);
        supermarket.music = Placeholders.Clip("Music_Supermarket", 60f);
        // Levels in unlock order. Every level ends with the Finish stage, so every run ends at the
        // star.
        supermarket.gameStages = new GameLoopContainer.GameStageEntry[]
        {
            Level("Fruit Stand", MakeLoop("Fruit Stand", 50f, warmup, obstacles, finish)),
            Level("Bakery Run", MakeLoop("Bakery Run", 50f, warmup, jumps, obstacles, finish)),
            Level("Checkout Dash", MakeLoop("Checkout Dash", 55f, obstacles, mixed, jumps, finish)),
        };

        GameLoopContainer.World coldAisle = new GameLoopContainer.World();
        coldAisle.name = "Cold Aisle";
        // The Milk Run quest names this world by the uniqueId 1.
        coldAisle.uniqueId = 1;
        coldAisle.floorMaterial = Placeholders.Material("Floor_Ice", new Color(0.8f, 0.9f, 1f));
        coldAisle.shelves = new ShelvesGenerator.Entry[]
        {
            Shelves(FridgeDrinksPrefab, ShelfFiller.ShelfType.DrinksFridge),
            Shelves(FridgeMilkPrefab, ShelfFiller.ShelfType.MilkFridge),
        };
        coldAisle.tint = new Color(0.75f, 0.85f, 1f);
        coldAisle.music = Placeholders.Clip("Music_ColdAisle", 60f);
        coldAisle.gameStages = new GameLoopContainer.GameStageEntry[]
        {
            Level("Milk Run", MakeLoop("Milk Run", 50f, warmup, jumps, finish)),
            Level("Frozen Peas", MakeLoop("Frozen Peas", 55f, obstacles, mixed, finish)),
            Level("Ice Cream Rush", MakeLoop("Ice Cream Rush", 60f, mixed, mixed, finish)),
            Level("Deep Freeze", MakeLoop("Deep Freeze", 65f, warmup, mixed, jumps, mixed, finish)),
        };

        // The one container that holds both worlds; IsAlive checks it to tell whether the content
        // still exists.
        GameLoops = ScriptableObject.CreateInstance<GameLoopContainer>();
        GameLoops.name = "Worlds";
        GameLoops.worlds = new GameLoopContainer.World[] { supermarket, coldAisle };
    }

    private static Pattern.PatternObject Place(GameObject prefab, int spawnLineId)
    {
        Pattern.PatternObject o = new Pattern.PatternObject();
        o.prefab = prefab;
        o.spawnLineId = spawnLineId;
        return o;
    }

    private static Pattern MakePattern(string patternName, Pattern.Difficulty difficulty)
    {
        Pattern pattern = ScriptableObject.CreateInstance<Pattern>();
        pattern.name = patternName;
        pattern.difficulty = difficulty;
        return pattern;
    }

    private static PatternGroup MakeGroup(string groupName, bool strictOrder, params Pattern[] patterns)
    {
        PatternGroup group = ScriptableObject.CreateInstance<PatternGroup>();
        group.name = groupName;
        group.strictOrder = strictOrder;
        group.patterns = new PatternGroup.PatternInfo[patterns.Length];
        for (int i = 0; i < patterns.Length; i++)
        {
            PatternGroup.PatternInfo info = new PatternGroup.PatternInfo();
            info.pattern = patterns[i];
            info.name = patterns[i].name;
            // With zero variation, patterns keep their spacing along the lane.
            info.zAxisVariation = 0f;
            // The goal pattern is symmetric anyway; the others may be mirrored.
            info.enableMirror = !strictOrder;
            group.patterns[i] = info;
        }
        return group;
    }

    private static Stage MakeStage(string stageName, int minLength, int maxLength, params PatternGroup[] variants)
    {
        Stage stage = ScriptableObject.CreateInstance<Stage>();
        stage.name = stageName;
        stage.variants = variants;
        stage.minLength = minLength;
        stage.maxLength = maxLength;
        return stage;
    }

    /// <summary>
    /// A level's game loop: the stages in order, ending with the star; it does not loop, so the
    /// generator stops after the last stage.
    /// </summary>
    private static GameLoop MakeLoop(string loopName, float startSpeed, params Stage[] stages)
    {
        GameLoop loop = ScriptableObject.CreateInstance<GameLoop>();
        loop.name = loopName;
        loop.speedStages = new GameLoop.SpeedStage[]
        {
            new GameLoop.SpeedStage(startSpeed, 0.8f, 20f),
            new GameLoop.SpeedStage(startSpeed + 30f, 0f, 20f),
        };
        loop.stages = stages;
        // Set to zero, so once the last stage, the star, has played, no stages repeat.
        loop.loopNLastStages = 0;
        return loop;
    }

    private static GameLoopContainer.GameStageEntry Level(string levelName, GameLoop loop)
    {
        GameLoopContainer.GameStageEntry entry = new GameLoopContainer.GameStageEntry();
        entry.name = levelName;
        entry.gameLoop = loop;
        // Finishing a level unlocks exactly one more: the next entry in its world.
        entry.unlocksNNextStages = 1;
        return entry;
    }

    private static ShelvesGenerator.Entry Shelves(GameObject prefab, ShelfFiller.ShelfType shelfType)
    {
        ShelvesGenerator.Entry entry = new ShelvesGenerator.Entry();
        entry.prefab = prefab;
        entry.shelfType = shelfType;
        return entry;
    }

    // ------------------------------------------------------------------------ quests

    private void MakeQuests()
    {
        // Board order. The first two quests take the first slots of the three-slot board.
        Quests = new BasicQuest[]
        {
            MakeQuest("Play a game", BasicQuest.QuestTriggerType.OnPlayTime, BasicQuest.QuestRewardType.RewardWithCoins, 50, "first_game"),
            MakeLevelQuest("Finish Fruit Stand", 0, 0, BasicQuest.QuestRewardType.RewardWithAchievement, 0, "fruit_stand"),
            MakeQuest("Play another game", BasicQuest.QuestTriggerType.OnPlayTime, BasicQuest.QuestRewardType.RewardWithCoins, 100, "second_game"),
            MakeLevelQuest("Finish Milk Run", 1, 0, BasicQuest.QuestRewardType.RewardWithCoins, 200, "milk_run"),
        };
    }

    private static BasicQuest MakeQuest(string caption, BasicQuest.QuestTriggerType trigger, BasicQuest.QuestRewardType rewardType, int coins, string achievement)
    {
        BasicQuest quest = ScriptableObject.CreateInstance<BasicQuest>();
        // The achievement string also names the asset, even for quests that pay coins.
        quest.name = achievement;
        quest.questCaption = caption;
        quest.questDescription = caption + ".";
        quest.questIcon = Placeholders.Sprite("Quest_" + achievement);
        quest.questTriggerType = trigger;
        quest.questRewardType = rewardType;
        // Coin quests pay this amount. For achievement quests it is 0, and rewardAchievement is
        // the reward itself.
        quest.rewardCoins = coins;
        quest.rewardAchievement = achievement;
        return quest;
    }

    /// <summary>
    /// worldUniqueId is the world's uniqueId (the level-completed key is written with it).
    /// </summary>
    private static BasicQuest MakeLevelQuest(string caption, int worldUniqueId, int levelId, BasicQuest.QuestRewardType rewardType, int coins, string achievement)
    {
        BasicQuest quest = MakeQuest(caption, BasicQuest.QuestTriggerType.OnLevelComplete, rewardType, coins, achievement);
        // For example, "Finish Fruit Stand" uses world 0 and level 0, the first Supermarket level;
        // "Finish Milk Run" uses world 1 and level 0.
        quest.worldCompletedId = worldUniqueId;
        quest.levelCompletedId = levelId;
        return quest;
    }

    // ------------------------------------------------------------------------ tutorial

    private void MakeTutorial()
    {
        // The steps chain: Tutorial_Levels requires tutorial_play, which is Tutorial_Play's
        // reward. Tutorial_Quests waits for the "first_game" quest's achievement instead of an
        // earlier step.
        TutorialSteps = new TutorialStep[]
        {
            Step("Tutorial_Play", "Tap PLAY to start running!", "", "tutorial_play", "Play"),
            Step("Tutorial_Levels", "Pick a level here.", "tutorial_play", "tutorial_levels", "LevelSelect"),
            // Gated on a quest: the key is the quest board's full achievement key.
            Step("Tutorial_Quests", "Collect your quest reward!", "first_game_achievement_completed", "tutorial_quests", "Quests"),
        };
    }

    /// <summary>
    /// The last argument must name a main menu button: "Play", "LevelSelect" or "Quests".
    /// </summary>
    private static TutorialStep Step(string stepName, string caption, string requiredReward, string reward, string targetButton)
    {
        TutorialStep step = new TutorialStep();
        step.name = stepName;
        step.caption = caption;
        step.requiredReward = requiredReward;
        step.reward = reward;
        step.targetButton = targetButton;
        return step;
    }
}
