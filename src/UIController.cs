/*
 * Switches between the scene's menu panels and loads other scenes. Start registers each panel in a
 * dictionary by menu type, hides them all, and opens the main menu. Immediate calls swap panels at
 * once. The delayed overloads run one coroutine at a time, which waits and then switches panel or
 * loads a scene. The previously shown menu is remembered so that GoBack can return to it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// Unknown means no panel is shown, and it is the starting value for both the current and the
    /// previous menu.
    /// </summary>
    [System.Serializable]
    public enum MenuType
    {
        MainMenu,
        RestartMenu,
        WinRestartMenu,
        PauseMenu,
        SettingsMenu,
        LevelSelectMenu,
        CreditsMenu,
        QuestMenu,
        Unknown,
    }
    
    [Header("UI")]
    public GameObject mainMenu;
    public GameObject restartMenu;
    public GameObject winRestartMenu;
    public GameObject settingsMenu;
    public GameObject levelSelectMenu;
    public GameObject pauseMenu;
    public GameObject creditsMenu;
    public GameObject questsMenu;

    /// <summary>
    /// Holds the pending delayed transition, and further delayed calls are ignored while it is
    /// non-null. Menu transitions clear it when they finish; scene loads do not, since the scene is
    /// replaced.
    /// </summary>
    private IEnumerator goToCoroutine = null;

    /// <summary>
    /// Only one step of history is kept, so calling GoBack twice toggles between the last two
    /// menus.
    /// </summary>
    private MenuType prevMenuType  = MenuType.Unknown;
    private MenuType currentMenuType = MenuType.Unknown;
    private Dictionary<MenuType, GameObject> menus = new Dictionary<MenuType, GameObject>();

    // Use this for initialization
    void Start ()
    {
        menus[MenuType.MainMenu] = mainMenu;
        menus[MenuType.RestartMenu] = restartMenu;
        menus[MenuType.WinRestartMenu] = winRestartMenu;
        menus[MenuType.SettingsMenu] = settingsMenu;
        menus[MenuType.LevelSelectMenu] = levelSelectMenu;
        menus[MenuType.CreditsMenu] = creditsMenu;
        menus[MenuType.QuestMenu] = questsMenu;

        // Hiding every registered panel first means the main menu is the only registered panel
        // visible after Start, whatever was active in the scene.
        foreach (GameObject menu in menus.Values)
            menu.SetActive(false);

        GoToMainMenu();
    }    

    public void GoToMainMenu()
    {
        GoToMenu(MenuType.MainMenu);
    }

    public void GoToCharacterSelection()
    {
        SceneManager.LoadScene("CharacterSelection");
    }

    public void GoToRestartMenu()
    {
        GoToMenu(MenuType.RestartMenu);
    }

    public void GoToWinRestartMenu()
    {
        GoToMenu(MenuType.WinRestartMenu);
    }

    public void GoToSettingsMenu()
    {
        GoToMenu(MenuType.SettingsMenu);
    }

    public void GoToLevelSelectMenu()
    {
        GoToMenu(MenuType.LevelSelectMenu);
    }

    public void GoToCreditsMenu()
    {
        GoToMenu(MenuType.CreditsMenu);
    }

    public void GoToQuestsMenu()
    {
        GoToMenu(MenuType.QuestMenu);
    }

    /// <summary>
    /// Every delayed overload shares goToCoroutine, so a call made while another delayed transition
    /// is pending is dropped rather than queued.
    /// </summary>
    public void GoToMainMenu(float delay)
    {
        if (goToCoroutine == null)
        {
            goToCoroutine = GoToMenuCoroutine(delay, MenuType.MainMenu);
            StartCoroutine(goToCoroutine);
        }
    }

    public void GoToCharacterSelection(float delay)
    {
        if (goToCoroutine == null)
        {
            goToCoroutine = SwitchSceneCoroutine(delay, "CharacterSelection");
            StartCoroutine(goToCoroutine);
        }
    }

    public void RestartScene(float delay)
    {
        if (goToCoroutine == null)
        {
            goToCoroutine = SwitchSceneCoroutine(delay, "MainMenu");
            StartCoroutine(goToCoroutine);
        }
    }

    IEnumerator SwitchSceneCoroutine(float delay, string sceneName)
    {
        yield return new WaitForSeconds(delay);
        SceneManager.LoadScene(sceneName);
    }

    public void GoToRestartMenu(float delay)
    {
        if (goToCoroutine == null)
        {
            goToCoroutine = GoToMenuCoroutine(delay, MenuType.RestartMenu);
            StartCoroutine(goToCoroutine);
        }
    }

    public void GoToSettingsMenu(float delay)
    {
        if (goToCoroutine == null)
        {
            goToCoroutine = GoToMenuCoroutine(delay, MenuType.SettingsMenu);
            StartCoroutine(goToCoroutine);
        }
    }

    public void GoToLevelSelectMenu(float delay)
    {
        if (goToCoroutine == null)
        {
            goToCoroutine = GoToMenuCoroutine(delay, MenuType.LevelSelectMenu);
            StartCoroutine(goToCoroutine);
        }
    }

    public void GoToCreditsMenu(float delay)
    {
        if (goToCoroutine == null)
        {
            goToCoroutine = GoToMenuCoroutine(delay, MenuType.CreditsMenu);
            StartCoroutine(goToCoroutine);
        }
    }

    public void GoToQuestsMenu(float delay)
    {
        if (goToCoroutine == null)
        {
            goToCoroutine = GoToMenuCoroutine(delay, MenuType.QuestMenu);
            StartCoroutine(goToCoroutine);
        }
    }

    /// <summary>
    /// Hides the current panel without showing another; the hidden panel becomes the previous menu,
    /// so GoBack can restore it.
    /// </summary>
    public void DisableMenus()
    {
        GoToMenu(MenuType.Unknown);
    }

    public void GoBack()
    {
        // The previous menu is Unknown until a second switch happens, so GoBack from the first
        // main menu does nothing.
        if (prevMenuType == MenuType.Unknown)
            return;

        GoToMenu(prevMenuType);
    }

    IEnumerator GoToMenuCoroutine(float delay, MenuType menuType)
    {
        yield return new WaitForSeconds(delay);

        GoToMenu(menuType);
        goToCoroutine = null;
    }

    private void GoToMenu(MenuType menuType)
    {
        // Requesting the menu already shown does nothing, which keeps the previous menu from being
        // overwritten with the current one.
        if (menuType == currentMenuType)
            return;

        prevMenuType = currentMenuType;
        currentMenuType = menuType;

        // Unknown has no dictionary entry, so both lookups are guarded; for example, going from
        // MainMenu to Unknown only hides the main panel.
        if (prevMenuType != MenuType.Unknown)
            menus[prevMenuType].SetActive(false);

        if (currentMenuType != MenuType.Unknown)
            menus[currentMenuType].SetActive(true);
    }
}
