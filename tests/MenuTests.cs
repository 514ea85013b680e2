/*
 * Drives the main menu scene through its button handlers and the engine host's clock, then checks
 * which menu objects are active, which sprites buttons show, and what PlayerPrefs and the game
 * controller hold. The helpers at the top wrap the common moves: Press clicks a named button and
 * advances a frame, Shown and Look read a button's visibility and sprite, OnlyShown checks the
 * seven menu roots, and Reload rebuilds the scene. Every test starts with TestApp.Start, and
 * values written to PlayerPrefs before a Reload are what the rebuilt scene is expected to read
 * back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The MainMenu scene's menus as the example host builds them: navigation, level select, settings,
/// quests and tutorial steps.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// Runs the click listeners synchronously, then advances EngineHost by one frame, so assertions
    /// after a press see the state after that frame and not just after the listeners returned.
    /// </summary>
    static void Press(string button)
    {
        MainMenuScene.Buttons[button].onClick.Invoke();
        EngineHost.Frame();
    }

    /// <summary>
    /// Uses activeInHierarchy, so a button counts as hidden when it or any parent is inactive, for
    /// example a settings button while the settings menu itself is off.
    /// </summary>
    static bool Shown(string button)
    {
        return MainMenuScene.Buttons[button].gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Returns the sprite's asset name; a component without an Image or sprite throws here, which
    /// fails the test instead of returning a value.
    /// </summary>
    static string Look(Component component)
    {
        Image image = component.GetComponent<Image>();
        return image.sprite.name;
    }

    /// <summary>
    /// OnlyShown checks only these seven roots, so a menu missing from this list is never asserted
    /// on.
    /// </summary>
    static GameObject[] Menus()
    {
        UIController ui = MainMenuScene.UI;
        return new GameObject[] { ui.mainMenu, ui.restartMenu, ui.winRestartMenu, ui.settingsMenu, ui.levelSelectMenu, ui.creditsMenu, ui.questsMenu };
    }

    /// <summary>
    /// Passing null expects all seven inactive, since no menu equals null. It reads activeSelf, so
    /// a menu counts by its own flag even under an inactive parent. The message names the failing
    /// menu: "hidden" when the expected one was off, "shown" when another was on.
    /// </summary>
    static void OnlyShown(GameObject menu)
    {
        foreach (GameObject other in Menus())
        {
            Assert.True(other.activeSelf == (other == menu), other.name + (other == menu ? " hidden" : " shown"));
        }
    }

    /// <summary>
    /// Loading rebuilds the scene's objects, so references kept from before compare equal to null
    /// afterwards; the half second of run time passes before the test continues.
    /// </summary>
    static void Reload()
    {
        EngineHost.LoadScene(MainMenuScene.SceneName);
        EngineHost.RunSeconds(0.5f);
    }

    // ------------------------------------------------------------------------ navigation

    [Fact]
    public void MenusShowOneAtATimeGoBackOneStepAndHideAll()
    {
        TestApp.Start();
        OnlyShown(MainMenuScene.MainMenu);

        Press("Settings");
        OnlyShown(MainMenuScene.Settings.gameObject);
        Press("SettingsBack");
        OnlyShown(MainMenuScene.MainMenu);

        // One step only: going back again returns to the menu just left.
        MainMenuScene.UI.GoBack();
        OnlyShown(MainMenuScene.Settings.gameObject);

        Press("SettingsBack");
        Press("Credits");
        OnlyShown(MainMenuScene.CreditsMenu);
        // DisableMenus leaves no menu active, which OnlyShown(null) checks.
        MainMenuScene.UI.DisableMenus();
        OnlyShown(null);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void DelayedMenuActsAfterItsDelayAndDropsCallsMadeWhileItWaits()
    {
        TestApp.Start();
        UIController ui = MainMenuScene.UI;

        // Settings is scheduled 1 s out; the quests and restart calls arrive while it waits and
        // are dropped, so at 0.5 s the main menu is still up and the controller was not destroyed
        // by a restart.
        ui.GoToSettingsMenu(1f);
        ui.GoToQuestsMenu(0.1f);
        ui.RestartScene(0.1f);
        EngineHost.RunSeconds(0.5f);
        Assert.True(ui != null);
        OnlyShown(MainMenuScene.MainMenu);

        // 0.5 + 0.6 = 1.1 s, past the 1 s delay, so settings has now shown.
        EngineHost.RunSeconds(0.6f);
        OnlyShown(MainMenuScene.Settings.gameObject);

        // Once it has acted, another delayed call is taken.
        ui.GoToMainMenu(0.2f);
        // 0.3 s exceeds the 0.2 s delay.
        EngineHost.RunSeconds(0.3f);
        OnlyShown(MainMenuScene.MainMenu);
    }

    [Fact]
    public void SceneChangesLoadTheirScenes()
    {
        TestApp.Start();
        GameObject oldMenu = MainMenuScene.MainMenu;
        // The restart is due at 0.5 s: at 0.3 s the old menu still exists, and by 0.8 s it has
        // been destroyed and MainMenu is active again.
        MainMenuScene.UI.RestartScene(0.5f);
        EngineHost.RunSeconds(0.3f);
        Assert.True(oldMenu != null);
        EngineHost.RunSeconds(0.5f);
        Assert.True(oldMenu == null);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        // The restart menu's button reloads the active scene.
        oldMenu = MainMenuScene.MainMenu;
        // Play starts a game and EndGame ends it; the restart button must appear within 2 s of run
        // time.
        MainMenuScene.PlayButton.onClick.Invoke();
        MainMenuScene.GameController.EndGame();
        Assert.True(TestApp.RunUntil(() => Shown("Restart"), 2f));
        Press("Restart");
        // Press runs a single frame, so the reload from the restart button has finished within
        // that frame.
        Assert.True(oldMenu == null);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        Press("Characters");
        Assert.Equal("CharacterSelection", SceneManager.GetActiveScene().name);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    // ------------------------------------------------------------------------ level select

    [Fact]
    public void LevelButtonsShowTheirStateAndAnUnlockedPickGoesBackToTheMainMenu()
    {
        TestApp.Start();
        // With this progress and level 0 of world 0 marked complete, the four buttons show four
        // different states, so each sprite is checked once.
        MainMenuScene.Progress.playerProgress.SetLastOpenedStage(0, 1);
        PlayerPrefs.SetInt("LevelCompleted_0_0", 1);

        Press("LevelSelect");
        LevelSelectButtonController[] levels = MainMenuScene.LevelButtons;
        Assert.Equal("Supermarket", MainMenuScene.LevelSelect.textWorldName.text);
        Assert.Equal("Level_Selected", Look(levels[0]));
        Assert.Equal("Level_Unlocked", Look(levels[1]));
        Assert.Equal("Level_Locked", Look(levels[2]));
        Assert.Equal("Level_Unavailable", Look(levels[3]));
        Assert.Equal(levels[2].locked.color, levels[2].GetComponent<Image>().color);
        // Only the selected button has its first child active.
        Assert.True(levels[0].transform.GetChild(0).gameObject.activeSelf);
        Assert.False(levels[1].transform.GetChild(0).gameObject.activeSelf);

        // A locked level is refused: the menu stays and the level doesn't change.
        Press("Level3");
        OnlyShown(MainMenuScene.LevelSelect.gameObject);
        Assert.Equal(0, MainMenuScene.Generator.GetGameLoopId());

        Press("Level2");
        OnlyShown(MainMenuScene.MainMenu);
        Assert.Equal("Bakery Run", MainMenuScene.Generator.GetGameLoopName());
        // The saved id is zero-based: the second button stores 1.
        Assert.Equal(1, PlayerPrefs.GetInt("GameLoopId"));
        Press("LevelSelect");
        Assert.Equal("Level_Unlocked", Look(levels[0]));
        Assert.Equal("Level_Selected", Look(levels[1]));
    }

    [Fact]
    public void WorldSwitchFadesToBlackSwitchesOnceAndFadesBack()
    {
        TestApp.Start();
        MainMenuScene.Progress.playerProgress.SetLastOpenedStage(1, 2);
        Press("LevelSelect");
        Image black = MainMenuScene.BlackFade.blackFiller;

        // Both presses land before the fade finishes and the world name is still the old one; a
        // third press comes mid-fade while black is over half opaque.
        Press("NextWorld");
        Press("NextWorld");
        Assert.True(black.enabled);
        Assert.Equal("Supermarket", MainMenuScene.LevelSelect.textWorldName.text);
        EngineHost.RunSeconds(0.3f);
        Press("PrevWorld");
        Assert.True(black.color.a > 0.5f);

        // Switched once, to the world's last opened level, with the text and buttons refreshed.
        EngineHost.RunSeconds(0.3f);
        Assert.Equal("Cold Aisle", MainMenuScene.LevelSelect.textWorldName.text);
        Assert.Equal("Ice Cream Rush", MainMenuScene.Generator.GetGameLoopName());
        Assert.Equal("Level_Selected", Look(MainMenuScene.LevelButtons[2]));
        Assert.Equal("Level_Locked", Look(MainMenuScene.LevelButtons[3]));
        // By 1.3 s the fade has finished and the black image is disabled.
        EngineHost.RunSeconds(0.7f);
        Assert.False(black.enabled);

        Press("PrevWorld");
        EngineHost.RunSeconds(1.5f);
        Assert.Equal("Supermarket", MainMenuScene.LevelSelect.textWorldName.text);
        Assert.Equal("Level_Unavailable", Look(MainMenuScene.LevelButtons[3]));
        Assert.False(black.enabled);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    // ------------------------------------------------------------------------ settings

    [Fact]
    public void SoundAndMusicTogglesMuteSaveAndShowTheirState()
    {
        TestApp.Start();
        Press("Settings");
        Assert.Equal("Sound_On", Look(MainMenuScene.SoundButton));
        Assert.Equal("Music_On", Look(MainMenuScene.MusicButton));

        // Turning sound off pauses the listener and mutes the music, and saves both flags as 0;
        // reading with default 1 proves the keys were written.
        Press("Sound");
        Assert.True(AudioListener.pause);
        Assert.True(MainMenuScene.Music.IsMuted());
        Assert.Equal(0, PlayerPrefs.GetInt("SoundEnabled", 1));
        Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled", 1));
        Assert.Equal("Sound_Off", Look(MainMenuScene.SoundButton));
        Assert.Equal("Music_Off", Look(MainMenuScene.MusicButton));

        // Music on while sound is off turns sound on too.
        Press("Music");
        Assert.False(AudioListener.pause);
        Assert.False(MainMenuScene.Music.IsMuted());
        Assert.Equal("Sound_On", Look(MainMenuScene.SoundButton));
        Assert.Equal("Music_On", Look(MainMenuScene.MusicButton));

        // Music off on its own leaves sound on; reading SoundEnabled with default 0 proves a 1 was
        // saved.
        Press("Music");
        Assert.False(AudioListener.pause);
        Assert.True(MainMenuScene.Music.IsMuted());
        Assert.Equal(1, PlayerPrefs.GetInt("SoundEnabled", 0));
        Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled", 1));
        Assert.Equal("Music_Off", Look(MainMenuScene.MusicButton));
    }

    [Fact]
    public void DisableAdsRunsThePurchaseAndFacebookLogsInAndOut()
    {
        TestApp.Start();
        Press("Settings");

        // Hidden while the purchase runs; declined by the billing stand-in, so it comes back.
        MainMenuScene.Buttons["DisableAds"].onClick.Invoke();
        Assert.False(Shown("DisableAds"));
        // Exactly one purchase was started, for the product id listed.
        Assert.Equal(new string[] { "noncons_noads" }, PurchasingStandIn.PurchasesStarted);
        Assert.True(TestApp.RunUntil(() => Shown("DisableAds"), 2f));
        // A declined purchase writes no disable_ads key.
        Assert.False(PlayerPrefs.HasKey("disable_ads"));

        // The login button hides while its call runs; each press flips its sprite once it shows
        // again.
        Press("Facebook");
        Assert.True(TestApp.RunUntil(() => Shown("Facebook"), 2f));
        Assert.Equal("Facebook_Off", Look(MainMenuScene.FacebookButton));
        Press("Facebook");
        Assert.True(TestApp.RunUntil(() => Shown("Facebook"), 2f));
        Assert.Equal("Facebook_On", Look(MainMenuScene.FacebookButton));

        // With the key saved, the rebuilt settings menu hides the ads button from the start.
        PlayerPrefs.SetInt("disable_ads", 1);
        Reload();
        Press("Settings");
        Assert.False(Shown("DisableAds"));
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    // ------------------------------------------------------------------------ quests

    static QuestProgressController Bar(int slot)
    {
        // Slots are zero-based while reward buttons are one-based: QuestReward1 acts on Bar(0).
        return MainMenuScene.QuestBars[slot];
    }

    [Fact]
    public void QuestsFillTheBoardCompleteAndPayTheirReward()
    {
        TestApp.Start();
        Press("Quests");
        Assert.Equal("Play a game", Bar(0).text);
        Assert.Equal("Finish Fruit Stand", Bar(1).text);
        Assert.Equal("Play another game", Bar(2).text);
        Assert.Equal("Quest_first_game", Bar(0).questIcon.sprite.name);
        Assert.Equal(0f, Bar(0).progress);
        Assert.False(MainMenuScene.RewardPopup.gameObject.activeSelf);

        // Not completed: nothing happens.
        Press("QuestReward1");
        Assert.False(MainMenuScene.RewardPopup.gameObject.activeSelf);
        Assert.Equal(0, MainMenuScene.GameController.TotalCoins);

        // One game later (a reload keeps the quests), the play quest is complete.
        MainMenuScene.PlayButton.onClick.Invoke();
        Reload();
        Press("Quests");
        Assert.Equal(1f, Bar(0).progress);
        Assert.Equal(1f, Bar(2).progress);
        Assert.Equal(0f, Bar(1).progress);

        // On a bar of 0 to 100, a change of the slider puts it back at the progress.
        Bar(0).progressBar.maxValue = 100f;
        Bar(0).progressBar.value = 30f;
        Bar(0).onSliderChange();
        Assert.Equal(100f, Bar(0).progressBar.value);

        // Claiming pays 50 coins, shows the quest's icon in the popup, saves the achievement and
        // refills the slot with the next quest.
        Press("QuestReward1");
        Assert.True(MainMenuScene.RewardPopup.gameObject.activeSelf);
        Assert.Equal("Quest_first_game", MainMenuScene.RewardPopup.splashIcon.sprite.name);
        Assert.Equal(50, MainMenuScene.GameController.TotalCoins);
        Assert.Equal(1, PlayerPrefs.GetInt("first_game_achievement_completed"));
        Assert.Equal("Finish Milk Run", Bar(0).text);
        Press("RewardOk");

        // The level quest (first in a reloaded board now) completes with its level's key and
        // saves its achievement.
        PlayerPrefs.SetInt("LevelCompleted_0_0", 1);
        Reload();
        Press("Quests");
        Assert.Equal("Finish Fruit Stand", Bar(0).text);
        Assert.Equal(1f, Bar(0).progress);
        // The level quest completes from the LevelCompleted_0_0 key; the coin total still reads 50
        // after this claim.
        Press("QuestReward1");
        Assert.Equal(1, PlayerPrefs.GetInt("fruit_stand_achievement_completed"));
        Assert.Equal(50, MainMenuScene.GameController.TotalCoins);
        Assert.True(MainMenuScene.RewardPopup.gameObject.activeSelf);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void QuestsWithASavedAchievementAreSkippedAndASlotIsLeftEmpty()
    {
        TestApp.Start();
        PlayerPrefs.SetInt("first_game_achievement_completed", 1);
        PlayerPrefs.SetInt("milk_run_achievement_completed", 1);
        // With two achievements saved, only two quests remain for three slots, so the third slot's
        // object is inactive.
        Reload();
        Press("Quests");

        Assert.Equal("Finish Fruit Stand", Bar(0).text);
        Assert.Equal("Play another game", Bar(1).text);
        Assert.False(Bar(2).gameObject.activeSelf);
    }

    // ------------------------------------------------------------------------ tutorial

    [Fact]
    public void TutorialShowsDueStepsAndATriggeredStepUnlocksTheNext()
    {
        TestApp.Start();
        // On a fresh start only the play step is shown.
        Assert.True(Shown("Tutorial_Play"));
        Assert.False(Shown("Tutorial_Levels"));
        Assert.False(Shown("Tutorial_Quests"));

        // The play step starts a game, saves tutorial_play as 1, and moves the tutorial on to the
        // levels step.
        Press("Tutorial_Play");
        Assert.True(MainMenuScene.GameController.IsPlaying());
        Assert.Equal(1, PlayerPrefs.GetInt("tutorial_play"));
        // activeSelf reads each step's own flag, independent of whether the menu holding it is
        // still active.
        Assert.False(MainMenuScene.Buttons["Tutorial_Play"].gameObject.activeSelf);
        Assert.True(MainMenuScene.Buttons["Tutorial_Levels"].gameObject.activeSelf);
        Assert.False(MainMenuScene.Buttons["Tutorial_Quests"].gameObject.activeSelf);
    }

    [Fact]
    public void OwningTheSecondCharacterSkipsTheFirstTwoSteps()
    {
        TestApp.Start();
        // With the character owned and the first game achievement saved, the rebuilt scene marks
        // the first two steps done and shows only the quests step.
        MainMenuScene.GameController.SetCharacterAvailable("Tomato", true);
        PlayerPrefs.SetInt("first_game_achievement_completed", 1);
        Reload();

        Assert.Equal(1, PlayerPrefs.GetInt("tutorial_play"));
        Assert.Equal(1, PlayerPrefs.GetInt("tutorial_levels"));
        Assert.False(Shown("Tutorial_Play"));
        Assert.False(Shown("Tutorial_Levels"));
        Assert.True(Shown("Tutorial_Quests"));
    }
}
