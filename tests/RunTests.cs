/*
 * Drives the game's MainMenu scene frame by frame through EngineHost and checks whole runs:
 * spawning, score and speed, steering, coins, death and restart, the star's win, the world's
 * shelves and look, music, queued sounds and buying characters. Each test begins with Launch,
 * which wipes saved prefs and restarts the app through TestApp, so no test sees another's saves.
 * Reload loads the scene again but keeps what is saved. SpawnAhead places a pooled prefab on the
 * player's lane at a chosen distance and height, and InPlayArea finds objects again inside the
 * play area's box. Game time moves only through Frame, RunFrames, RunSeconds and RunUntil, so the
 * waits in each test set how far the game has gone before each assertion.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Characters.Base;
using Damage;
using ObjectPooling;
using UnityEngine;
using Xunit;

/// <summary>
/// A run in the MainMenu scene as the example host builds it: the level's patterns, the
/// score, steering, coins, death, the star, the world's look, music and sounds.
/// </summary>
public class RunTests
{
    // ------------------------------------------------------------------------ helpers

    /// <summary>
    /// A fresh launch with nothing saved (the first PlayerPrefs use would read the file that
    /// earlier runs saved).
    /// </summary>
    private static void Launch()
    {
        PlayerPrefs.DeleteAll();
        // With its defaults this loads MainMenu with random seed 1 for a new player, then runs
        // half a second so the scene's start-up has happened.
        TestApp.Start();
    }

    /// <summary>
    /// Loads the scene again over what is saved, as a restart does.
    /// </summary>
    private static void Reload()
    {
        // Unlike Launch, the engine, statics and prefs are left alone, so values set just before
        // it (WorldId, character_name, a saved mute) are in place when the scene loads.
        EngineHost.LoadScene(MainMenuScene.SceneName);
        // Half a second gives the scene's start-up time to run before the test acts, the same wait
        // TestApp.Start uses.
        EngineHost.RunSeconds(0.5f);
    }

    /// <summary>
    /// The click handler is invoked directly, and one frame then runs so whatever the click starts
    /// has taken effect before any assertion.
    /// </summary>
    private static void Play()
    {
        MainMenuScene.PlayButton.onClick.Invoke();
        EngineHost.Frame();
    }

    /// <summary>
    /// An unknown button name throws from the dictionary lookup. No frame runs here, so callers
    /// advance time themselves.
    /// </summary>
    private static void Press(string button)
    {
        MainMenuScene.Buttons[button].onClick.Invoke();
    }

    /// <summary>
    /// A menu counts as shown only when it and all its parents are active, not just its own flag.
    /// </summary>
    private static bool Shown(Component menu)
    {
        return menu.gameObject.activeInHierarchy;
    }

    private static Transform Player
    {
        get { return MainMenuScene.Player.transform; }
    }

    /// <summary>
    /// One of the level's pooled objects on the player's lane, ahead of the player, coming at the
    /// run's speed.
    /// </summary>
    private static PooledObject SpawnAhead(GameObject prefab, float distance, float height)
    {
        // Same x and z lane as the player, shifted ahead by distance. For example, distance 1 and
        // height 1 put a coin one unit ahead at y 1. The object is returned so a test can later
        // check that its pool took it back.
        Vector3 position = new Vector3(Player.position.x, height, Player.position.z + distance);
        return SpawnPoolsController.Instance.SpawnPooledObject(prefab, position, Quaternion.identity);
    }

    private static List<T> InPlayArea<T>() where T : Component
    {
        // OverlapBox takes a center and half extents, so both come from the min and max corners.
        // For example, min (-3,0,0) and max (3,4,20) give center (0,2,10) and half (3,2,10).
        Vector3 center = 0.5f * (MainMenuScene.PlayAreaMin + MainMenuScene.PlayAreaMax);
        Vector3 half = 0.5f * (MainMenuScene.PlayAreaMax - MainMenuScene.PlayAreaMin);
        // Only colliders touching the box are found, and any collider whose object lacks T is
        // dropped. An object with several colliders yields its component more than once.
        return Physics.OverlapBox(center, half)
            .Select(collider => collider.GetComponent<T>())
            .Where(component => component != null)
            .ToList();
    }

    private static string StageTitle(int world, int level)
    {
        // Rebuilds the banner text as world name, newline, dash, stage name, dash. For example,
        // world "A" with stage "B" gives "A\n- B -".
        GameLoopContainer.World w = MainMenuScene.Content.GameLoops.worlds[world];
        return w.name + "\n- " + w.gameStages[level].name + " -";
    }

    private static Touch Finger(float x, TouchPhase phase)
    {
        // Only position and phase are set, at a quarter of the screen height. The other touch
        // fields keep their defaults.
        Touch touch = new Touch();
        touch.position = new Vector2(x, Screen.height * 0.25f);
        touch.phase = phase;
        return touch;
    }

    // ------------------------------------------------------------------------ a run

    [Fact]
    public void PlaySpawnsTheLevelOnTheLanesCountsSecondsAndSpeedsUp()
    {
        Launch();
        // The speed is read before Play, to compare with after two patterns have passed.
        float startSpeed = ObstacleMovementSpeedController.Speed;

        Play();
        // One frame after Play, the main menu is hidden and the banner shows world 0, stage 0.
        Assert.False(MainMenuScene.MainMenu.activeInHierarchy);
        Assert.True(Shown(MainMenuScene.StageName));
        Assert.Equal(StageTitle(0, 0), MainMenuScene.StageName.text);

        EngineHost.RunSeconds(1.5f);
        // The first pattern's coins are on the lanes, still in play after their first frame.
        List<Pickup> coins = InPlayArea<Pickup>();
        Assert.NotEmpty(coins);
        // Each coin's x must equal a lane x exactly, so coins are spawned on the lanes with no
        // offset.
        Assert.All(coins, coin => Assert.Contains(coin.transform.position.x, MainMenuScene.LaneX));

        // At 2.7 seconds in total, the banner is gone and the score reads two.
        EngineHost.RunSeconds(1.2f);
        Assert.False(Shown(MainMenuScene.StageName));
        Assert.Equal("2", MainMenuScene.ScoreHud.text_Score.text);
        // Two patterns done: the speed climbs past the first step.
        Assert.True(ObstacleMovementSpeedController.Speed > startSpeed + 1f, "speed " + ObstacleMovementSpeedController.Speed);
        // EngineHost counts exceptions thrown during frames, so zero means the whole run went
        // without one.
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void ASavedWorldPastTheLastStartsTheFirstWorld()
    {
        Launch();
        // World 7 lies past the last world; Reload makes the scene start with it saved.
        PlayerPrefs.SetInt("WorldId", 7);
        Reload();

        Play();

        Assert.Equal(StageTitle(0, 0), MainMenuScene.StageName.text);
        // The fallback to world 0 is saved back as well as used.
        Assert.Equal(0, PlayerPrefs.GetInt("WorldId"));
        Assert.True(MainMenuScene.GameController.IsPlaying());
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void AStrictGroupsEmptyLastSlotEndsItsStageAndTheNextStageFollows()
    {
        Launch();
        // The warmup is the first variant of the first loop stage of world 0's first game stage.
        // It is edited in place before Play, so the run uses the changed group.
        PatternGroup warmup = MainMenuScene.Content.GameLoops.worlds[0].gameStages[0].gameLoop.stages[0].variants[0];
        warmup.strictOrder = true;
        warmup.patterns[1].pattern = null;

        Play();

        // The obstacles stage comes after the warmup's one pattern.
        Assert.True(TestApp.RunUntil(() => InPlayArea<CollisionDamager>().Count > 0, 4f));
        // RunUntil gives the obstacles stage up to four seconds of game time to put a damager in
        // the box.
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    // ------------------------------------------------------------------------ steering

    [Fact]
    public void ADragMovesThePlayerItGlidesToTheNearestLaneAndATrampolineLaunchesIt()
    {
        Launch();
        Play();
        // The drag starts in the middle of the screen.
        float start = Screen.width * 0.5f;
        // 2 * playFieldWidth per screen width: the finger asks for x 4.2, between lanes 3 and 6.
        float end = start + 4.2f / (2f * MainMenuScene.PlayerController.playFieldWidth) * Screen.width;

        // Screen width maps to twice playFieldWidth. With playFieldWidth 6 and a 1200-pixel
        // screen, the end lies 4.2/12*1200 = 420 pixels right of the start. A Began frame comes
        // before the Moved touch, as in a real drag.
        EngineHost.SetTouches(Finger(start, TouchPhase.Began));
        EngineHost.Frame();
        EngineHost.SetTouches(Finger(end, TouchPhase.Moved));
        EngineHost.RunSeconds(0.5f);
        // Precision 1 compares to one decimal place after half a second of holding the drag.
        Assert.Equal(4.2f, Player.position.x, 1);

        // On release, 4.2 is nearer lane 3 than lane 6, so the player settles at x 3 within 0.3
        // seconds.
        EngineHost.SetTouches(Finger(end, TouchPhase.Ended));
        EngineHost.RunSeconds(0.3f);
        Assert.Equal(3f, Player.position.x, 3);

        // The trampoline sits on the ground one unit ahead, in the player's lane.
        SpawnAhead(MainMenuScene.Content.TrampolinePrefab, 1f, 0f);
        float top = 0f;
        // Over 45 frames the highest y is kept. The jump must top 5, and the player must be back
        // on the ground by the last frame.
        for (int i = 0; i < 45; i++)
        {
            EngineHost.Frame();
            top = Mathf.Max(top, Player.position.y);
        }
        Assert.True(top > 5f, "top " + top);
        Assert.Equal(0f, Player.position.y, 2);
        Assert.True(MainMenuScene.Character.OnGround);
    }

    [Fact]
    public void TheCharactersStepGrowsTowardAHeldMoveALetGoJumpIsCutAndMoveToKeepsItsHeight()
    {
        Launch();
        // No Play here: the character is driven straight through its own methods.
        Character3D character = MainMenuScene.Character;

        // A move of 2 held: each physics step goes further than the one before.
        List<float> steps = new List<float>();
        float x = Player.position.x;
        while (steps.Count < 4)
        {
            // Move is called every frame, as a held input would be.
            character.Move(new Vector3(2f, 0f, 0f));
            EngineHost.Frame();
            if (Player.position.x > x)
            {
                steps.Add(Player.position.x - x);
            }
            x = Player.position.x;
        }
        // The fourth step must beat the first by 0.1, which shows acceleration rather than a fixed
        // step.
        Assert.True(steps[3] > steps[0] + 0.1f, string.Join(", ", steps));

        // Letting go of a jump on its way up takes 40 percent of its upward speed at once.
        character.Jump();
        // Waits up to 0.2 seconds for an upward speed above 1, so the cut is measured on the way
        // up.
        Assert.True(TestApp.RunUntil(() => character.Velocity.y > 1f, 0.2f));
        float speed = character.Velocity.y;
        character.StopJump();
        EngineHost.RunFrames(2);
        // A 40 percent cut of 10 leaves 6, and two frames of gravity take a little more, so the
        // result must be under 7.
        Assert.True(character.Velocity.y < 0.7f * speed, character.Velocity.y + " after " + speed);

        // MoveTo in the air goes sideways only: the character keeps rising.
        float height = Player.position.y;
        // The target lies 5 below, yet the character must still be higher two frames later, so the
        // target's height is ignored in the air.
        character.MoveTo(Player.position + new Vector3(1f, -5f, 0f));
        EngineHost.RunFrames(2);
        Assert.True(Player.position.y > height, Player.position.y + " below " + height);
    }

    // ------------------------------------------------------------------------ coins

    [Fact]
    public void TouchingACoinAddsOneToTheRunAndTheTotalAndReturnsItToItsPool()
    {
        Launch();
        Play();
        // The total is read after Play, so only this coin's gain is compared.
        int total = MainMenuScene.GameController.TotalCoins;
        PooledObject coin = SpawnAhead(MainMenuScene.Content.CoinPrefab, 1f, 1f);

        EngineHost.RunSeconds(0.1f);
        // The HUD shows the run's coins, separately from the saved total checked next.
        Assert.Equal("1", MainMenuScene.CoinsHud.text_Coins.text);
        Assert.Equal(total + 1, MainMenuScene.GameController.TotalCoins);

        // By 0.9 seconds the coin's object is inactive, back in its pool, and the count has not
        // risen twice.
        EngineHost.RunSeconds(0.8f);
        Assert.False(coin.gameObject.activeSelf);
        Assert.Equal("1", MainMenuScene.CoinsHud.text_Coins.text);
    }

    // ------------------------------------------------------------------------ death

    private static void HitAnObstacle()
    {
        // An obstacle one unit ahead on the ground, followed by a tenth of a second for the
        // collision.
        SpawnAhead(MainMenuScene.Content.ObstaclePrefab, 1f, 0f);
        EngineHost.RunSeconds(0.1f);
    }

    [Fact]
    public void AnObstacleHitEndsTheRunAndTheRestartMenuShowsTheCoinsAndANewBest()
    {
        Launch();
        Play();
        // At 1.6 seconds one pattern is done, so the final score should read 1.
        EngineHost.RunSeconds(1.6f);

        HitAnObstacle();
        Assert.False(MainMenuScene.GameController.IsPlaying());
        Assert.False(MainMenuScene.Player.gameObject.activeSelf);
        // The damage handlers see what hit the player.
        FieldInfo source = typeof(BasicDamageable).GetField("lastDamageSource", BindingFlags.NonPublic | BindingFlags.Instance);
        // lastDamageSource is private on BasicDamageable, so it is read by reflection. It is cast
        // to GameObject and must carry a CollisionDamager.
        Assert.NotNull(((GameObject)source.GetValue(MainMenuScene.PlayerController)).GetComponent<CollisionDamager>());
        // Another 0.6 seconds gives the game-over menu time to appear.
        EngineHost.RunSeconds(0.6f);

        int coins = MainMenuScene.GameController.CoinsGained;
        Assert.True(coins > 0);
        Assert.True(Shown(MainMenuScene.GameOver));
        Assert.Equal("COINS: " + coins, MainMenuScene.GameOver.text_GainedCoins.text);
        Assert.Equal("1", MainMenuScene.GameOver.text_FinalScore.text);

        // After Restart, the BestScore text must be the only one with that name, and the total
        // equals the run's coins because Launch started it at zero.
        Press("Restart");
        EngineHost.RunSeconds(0.2f);
        Assert.Equal("BEST: 1", MainMenuScene.Texts.Single(text => text != null && text.name == "BestScore").text);
        Assert.Equal(coins, MainMenuScene.GameController.TotalCoins);
    }

    [Fact]
    public void QuittingKeepsALostRunsBestScoreCoinsAndPlayTimeForTheNextStart()
    {
        Launch();
        Play();
        EngineHost.RunSeconds(1.6f);
        HitAnObstacle();
        EngineHost.RunSeconds(0.6f);
        int coins = MainMenuScene.GameController.CoinsGained;

        // Quit, then Start with newPlayer false: the engine and statics reset, but
        // PlayerPrefs.Load reads back what the lost run saved.
        EngineHost.Quit();
        TestApp.Start(newPlayer: false);

        Assert.Equal(1, MainMenuScene.GameController.BestScore);
        Assert.Equal(coins, MainMenuScene.GameController.TotalCoins);
        // Play time above zero shows the run's time was kept across the restart.
        Assert.True(PlayerProgressController.Instance.playerProgress.totalPlayTime > 0);
    }

    [Fact]
    public void AnExtraLifeCharacterSurvivesTheFirstHitAndTakesItsDamagedLook()
    {
        Launch();
        // Watermelon is saved as the chosen character before Reload, so the scene starts with it.
        PlayerPrefs.SetString("character_name", "Watermelon");
        Reload();
        Play();

        HitAnObstacle();
        EngineHost.RunSeconds(0.7f);

        Assert.True(MainMenuScene.GameController.IsPlaying());
        Assert.False(Shown(MainMenuScene.GameOver));
        Transform visuals = MainMenuScene.Player.visualsContainer;
        // Exactly one child means the damaged look replaced the old visuals rather than being
        // added beside them.
        Assert.Equal(1, visuals.childCount);
        // StartsWith allows for the suffix an instantiated copy gets on its name.
        Assert.StartsWith(MainMenuScene.Content.Watermelon.switchToAfterDamage.visuals.name, visuals.GetChild(0).name);
    }

    [Fact]
    public void ASkinWithoutAnExtraLifeTakesBackThePreviousSkinsExtraLife()
    {
        Launch();
        PlayerPrefs.SetString("character_name", "Watermelon");
        Reload();
        // Sausage visuals are put on after loading as Watermelon, so one hit must now end the run.
        MainMenuScene.Player.SetCharacterVisuals(MainMenuScene.Content.Sausage);
        Play();

        HitAnObstacle();

        Assert.False(MainMenuScene.GameController.IsPlaying());
        Transform visuals = MainMenuScene.Player.visualsContainer;
        Assert.Equal(1, visuals.childCount);
        Assert.StartsWith(MainMenuScene.Content.Sausage.visuals.name, visuals.GetChild(0).name);
    }

    // ------------------------------------------------------------------------ win

    private static void TouchTheStar()
    {
        // The star floats 1.5 up, one unit ahead; 0.8 seconds covers the touch and the win menu.
        SpawnAhead(MainMenuScene.Content.StarPrefab, 1f, 1.5f);
        EngineHost.RunSeconds(0.8f);
    }

    [Fact]
    public void TheStarWinsTheLevelUnlocksTheNextAndSwitchesToIt()
    {
        Launch();
        Play();

        TouchTheStar();

        Assert.True(Shown(MainMenuScene.Win));
        Assert.False(Shown(MainMenuScene.GameOver));
        // The star is gone, and its sound plays on.
        Assert.Contains(EngineHost.Live<AudioSource>(), source => source.clip == MainMenuScene.Content.StarSound && source.isPlaying);
        // LevelCompleted_0_0 is saved as 1, and the last opened stage of world 0 is read fresh
        // from disk, not from memory.
        Assert.Equal(1, PlayerPrefs.GetInt("LevelCompleted_0_0"));
        Assert.Equal(1, PlayerProgress.LoadFromDisk().GetLastOpenedStage(0));

        // Next, then two frames for the switch, then Play must start on stage 1's title.
        Press("Next");
        EngineHost.RunFrames(2);
        Play();
        Assert.Equal(StageTitle(0, 1), MainMenuScene.StageName.text);
    }

    [Fact]
    public void WinningTheLastLevelUnlocksNothingPastItAndStaysOnIt()
    {
        Launch();
        // Stage index 2 is opened in memory, so the Level3 button can pick it.
        MainMenuScene.Progress.playerProgress.SetLastOpenedStage(0, 2);
        Press("Level3");
        Play();

        TouchTheStar();

        Assert.True(Shown(MainMenuScene.Win));
        Assert.Equal(1, PlayerPrefs.GetInt("LevelCompleted_0_2"));
        // Both stay at 2: winning the last stage neither opens a further one nor moves on.
        Assert.Equal(2, PlayerProgress.LoadFromDisk().GetLastOpenedStage(0));
        Assert.Equal(2, PlayerPrefs.GetInt("GameLoopId"));
    }

    // ------------------------------------------------------------------------ world look

    /// <summary>
    /// Both rows of shelves stand edge to edge (with two frames' scroll of slack), each shelf of the
    /// world's kinds, each row of products of one mesh meant for that kind of shelf.
    /// </summary>
    private static void AssertShelvesOf(GameLoopContainer.World world)
    {
        GameObject[] shelves = GameObject.FindGameObjectsWithTag("FilledShelf");
        // Two frames of world scroll at 60 frames a second, plus 0.01. For example, speed 6 gives
        // 2*6/60+0.01 = 0.21.
        float slack = 2f * Mathf.Abs(WorldZMovement.WorldSpeed) / 60f + 0.01f;
        foreach (float side in new float[] { -1f, 1f })
        {
            // Shelves are split into left and right rows by the sign of x, then ordered front to
            // back by z.
            GameObject[] row = shelves.Where(s => Mathf.Sign(s.transform.position.x) == side).OrderBy(s => s.transform.position.z).ToArray();
            Assert.True(row.Length > 20, "shelves on side " + side + ": " + row.Length);
            for (int i = 1; i < row.Length; i++)
            {
                // The gap is the z distance minus the two half widths. For example, sizes 2 and 4
                // spaced 3.05 apart leave 0.05, inside -0.01 to slack.
                float halfWidths = 0.5f * (row[i - 1].GetComponent<Shelf>().size.x + row[i].GetComponent<Shelf>().size.x);
                Assert.InRange(row[i].transform.position.z - row[i - 1].transform.position.z - halfWidths, -0.01f, slack);
            }
        }
        foreach (GameObject shelf in shelves)
        {
            // Single requires exactly one of the world's kinds whose prefab name plus "(Clone)" is
            // the shelf's name.
            ShelvesGenerator.Entry kind = world.shelves.Single(entry => shelf.name == entry.prefab.name + "(Clone)");
            // A product fits a kind when their shelfType flags share at least one bit.
            float[] heights = MainMenuScene.Content.Products.Where(p => (p.shelfType & kind.shelfType) != 0).Select(p => p.mesh.bounds.size.y).ToArray();
            Vector3[] products = shelf.transform.Find("Visuals").GetComponent<MeshFilter>().sharedMesh.vertices;
            Assert.NotEmpty(products);
            // Vertices are grouped by the floor of y, one group per product row. A row from y 1.2
            // to 1.9 lands in group 1 with height 0.7, which must match an allowed height within
            // 0.001.
            foreach (IGrouping<int, Vector3> rowOfProducts in products.GroupBy(v => Mathf.FloorToInt(v.y)))
            {
                float height = rowOfProducts.Max(v => v.y) - rowOfProducts.Min(v => v.y);
                Assert.Contains(heights, h => Mathf.Abs(h - height) < 0.001f);
            }
        }
    }

    [Fact]
    public void ShelvesStandEdgeToEdgeFilledForTheWorldTipPastZ90AndWorldsChangeTheLook()
    {
        Launch();
        GameLoopContainer.World[] worlds = MainMenuScene.Content.GameLoops.worlds;
        AudioSource music = MainMenuScene.Music.GetComponent<AudioSource>();

        AssertShelvesOf(worlds[0]);
        GameObject[] shelves = GameObject.FindGameObjectsWithTag("FilledShelf");
        // Shelves before z 85 stand upright; those past 125 lie almost flat, with up.y within 0.2.
        Assert.All(shelves.Where(s => s.transform.position.z < 85f), s => Assert.Equal(1f, s.transform.up.y, 3));
        GameObject[] far = shelves.Where(s => s.transform.position.z > 125f).ToArray();
        Assert.NotEmpty(far);
        Assert.All(far, s => Assert.InRange(s.transform.up.y, -0.2f, 0.2f));
        Assert.Equal(worlds[0].tint, Shader.GetGlobalColor("_Tint"));
        Assert.Same(worlds[0].music, music.clip);

        // LevelSelect, one frame for the menu, then NextWorld and 0.6 seconds for the switch to
        // world 1.
        Press("LevelSelect");
        EngineHost.Frame();
        Press("NextWorld");
        EngineHost.RunSeconds(0.6f);

        AssertShelvesOf(worlds[1]);
        Assert.Equal(worlds[1].tint, Shader.GetGlobalColor("_Tint"));
        Assert.Equal(worlds[1].floorMaterial.color, MainMenuScene.Floor.meshRenderer.sharedMaterial.color);
        // The two floor colors differ, so the check above proves the floor really changed.
        Assert.NotEqual(worlds[0].floorMaterial.color, worlds[1].floorMaterial.color);
        Assert.Same(worlds[1].music, music.clip);
        Assert.True(music.isPlaying);

        // With no product for its kind, a shelf is left bare but counts as filled.
        MainMenuScene.ShelfFiller.library = new ShelfFiller.Entry[0];
        // A fresh copy of world 1's first shelf kind is filled from the emptied library.
        GameObject bare = Object.Instantiate(worlds[1].shelves[0].prefab);
        MainMenuScene.ShelfFiller.FillShelf(bare, worlds[1].shelves[0].shelfType);
        Assert.True(bare.CompareTag("FilledShelf"));
    }

    // ------------------------------------------------------------------------ music and sounds

    [Fact]
    public void MusicPlaysTheContinueClipThenTheMainAgainAndAMuteIsSaved()
    {
        Launch();
        BGMController bgm = MainMenuScene.Music;
        AudioSource music = bgm.GetComponent<AudioSource>();
        // The clip loaded at start is kept, to check that it comes back.
        AudioClip main = music.clip;
        // A short continue clip keeps the test short.
        bgm.continueBGM = AudioClip.Create("Continue", 44100, 1, 44100, false);

        // The continue clip is 44100 samples at 44100 Hz, one second long. It is still playing at
        // 0.5 seconds and has given way to the main clip by 1.1.
        bgm.PlayContinueBGM(true);
        EngineHost.RunSeconds(0.5f);
        Assert.Same(bgm.continueBGM, music.clip);
        EngineHost.RunSeconds(0.6f);
        Assert.Same(main, music.clip);
        Assert.True(music.isPlaying);

        Press("Settings");
        Press("Music");
        Assert.True(music.mute);
        // Reload keeps prefs, so the new scene's source starting muted shows the mute was saved.
        Reload();
        Assert.True(MainMenuScene.Music.GetComponent<AudioSource>().mute);
    }

    /// <summary>
    /// The clips the source starts over a second, each as "name@pitch".
    /// </summary>
    private static List<string> Listen(AudioSource source)
    {
        var heard = new List<string>();
        for (int i = 0; i < 60; i++)
        {
            // A clip is noted only while the source plays and the last note is for a different
            // clip. A clip lasting several frames gives one entry, and the same clip twice in a
            // row would also give one.
            if (source.isPlaying && (heard.Count == 0 || !heard[heard.Count - 1].StartsWith(source.clip.name + "@")))
            {
                // The pitch is written to one decimal, for example 1.1.
                heard.Add(source.clip.name + "@" + source.pitch.ToString("0.0"));
            }
            EngineHost.Frame();
        }
        return heard;
    }

    [Fact]
    public void SoundsPlayNowOrQueueUpInOrderEachAPitchStepHigher()
    {
        Launch();
        SoundsQueue sounds = MainMenuScene.Sounds;
        AudioSource source = sounds.GetComponent<AudioSource>();
        // Each clip is 4410 samples at 44100 Hz, a tenth of a second, so several finish within
        // Listen's second.
        AudioClip[] clips = Enumerable.Range(0, 6).Select(i => AudioClip.Create("Sound" + i, 4410, 1, 44100, false)).ToArray();

        // Play now, queue three, a fourth replaces the newest waiting one.
        sounds.Play(clips[0]);
        // Sound3 never plays, because Sound4 takes its waiting place and gets the fourth pitch
        // step, 1.3.
        sounds.Play(clips[1]);
        sounds.Play(clips[2]);
        sounds.Play(clips[3]);
        sounds.Play(clips[4]);
        Assert.Equal(new[] { "Sound0@1.0", "Sound1@1.1", "Sound2@1.2", "Sound4@1.3" }, Listen(source));

        // A prioritized sound drops the waiting ones and plays next.
        sounds.Play(clips[0]);
        // The expected 1.0 for Sound0 shows the pitch steps start over for this new batch.
        sounds.Play(clips[1]);
        sounds.Play(clips[2]);
        // With priority, the waiting Sound1 and Sound2 are dropped and Sound5 takes the next step,
        // 1.1.
        sounds.Play(clips[5], true);
        Assert.Equal(new[] { "Sound0@1.0", "Sound5@1.1" }, Listen(source));
    }

    // ------------------------------------------------------------------------ characters for sale

    [Fact]
    public void ACharacterPutOnSaleCanBeBoughtAtRandom()
    {
        Launch();
        // Every character is marked owned, so a random buy has nothing to choose and returns null.
        MainMenuScene.Progress.playerProgress.characters = MainMenuScene.Content.Characters.Select(c => c.name).ToArray();
        Reload();
        GameControllerSingletone game = MainMenuScene.GameController;
        // Exactly the cost is given, so a successful buy leaves the total at zero.
        game.GiveCoins(GameControllerSingletone.RandomCharacterCost);
        Assert.Null(game.BuyRandomCharacter());

        // Tomato put on sale is then the only choice, so the buy returns it, spends the coins and
        // selects it.
        game.AddCharacterToList(MainMenuScene.Content.Tomato);

        Assert.Same(MainMenuScene.Content.Tomato, game.BuyRandomCharacter());
        Assert.Equal(0, game.TotalCoins);
        Assert.Equal("Tomato", game.GetSelectedCharacterName());
    }
}
