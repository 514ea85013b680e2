/*
 * Runs the world-selection menu: it shows the current world name, refreshes every level button
 * found under the holder, and steps between worlds behind a black fade. A world switch fades out,
 * waits the fade time, asks the generator to switch, refreshes the text and buttons, and then
 * fades back in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectMenuController : MonoBehaviour
{
    [Header("Components")]
    public GameLoopGenerator generator;
    public BlackFadeTransition blackFadeTransition;

    [Header("UI Elements")]
    public Text textWorldName;
    public GameObject levelSelectButtonsHolder;

    /// <summary>
    /// Holds the running world-switch coroutine. While it is non-null, further NextWorld or
    /// PrevWorld calls are ignored, so fades cannot overlap.
    /// </summary>
    private IEnumerator switchWorldCoroutine = null;
    private LevelSelectButtonController[] levelButtons;

    void Start ()
    {
        UpdateText();

        levelButtons = levelSelectButtonsHolder.GetComponentsInChildren<LevelSelectButtonController>();
        UpdateLevelSelectButtons();
	}

    private void UpdateText()
    {
        textWorldName.text = generator.GetWorldName();
    }

    public void UpdateLevelSelectButtons()
    {
        for (int i = 0; i < levelButtons.Length; i++)
            levelButtons[i].UpdateStateType();
    }

    public void NextWorld()
    {
        if (switchWorldCoroutine == null)
        {
            switchWorldCoroutine = NextWorldCoroutine();
            StartCoroutine(switchWorldCoroutine);
        }
    }

    IEnumerator NextWorldCoroutine()
    {
        blackFadeTransition.Fade();
        yield return new WaitForSeconds(blackFadeTransition.fadeTime);

        generator.SwitchToNextWorld();
        UpdateText();
        UpdateLevelSelectButtons();

        blackFadeTransition.UnFade();

        switchWorldCoroutine = null;
    }

    public void PrevWorld()
    {
        if (switchWorldCoroutine == null)
        {
            switchWorldCoroutine = PrevWorldCoroutine();
            StartCoroutine(switchWorldCoroutine);
        }
    }

    IEnumerator PrevWorldCoroutine()
    {
        blackFadeTransition.Fade();
        yield return new WaitForSeconds(blackFadeTransition.fadeTime);

        generator.SwitchToPrevWorld();
        UpdateText();
        UpdateLevelSelectButtons();

        blackFadeTransition.UnFade();

        switchWorldCoroutine = null;
    }
    
    /// <summary>
    /// This object's Button click fires only when the generator accepts the id, and it relies on a
    /// Button component being on the same object.
    /// </summary>
    public void SwitchToGameLoop(int id)
    {
        if (generator.SwitchToGameLoop(id))
            GetComponent<Button>().onClick.Invoke();
    }
}
