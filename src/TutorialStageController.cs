/*
 * Owns the tutorial stages. On Start it hides them all, shows each stage that is unlocked and not
 * yet complete, and hands itself to every stage so that completing one re-runs that check.
 */
using UnityEngine;

public class TutorialStageController : MonoBehaviour
{

    public int stageToDisable1;
    public int stageToDisable2;
    public string disableOn;

    public TutorialStage[] tutorials;

    public void checkAll()
    {
        foreach(TutorialStage tutorial in tutorials)
        {
            if (tutorial.checkStageUnlocked() && !tutorial.checkComplete())
            {
                tutorial.startStage();
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // When disableOn is non-empty and the character at index 1 is available, the stages at the
        // two given indices are stored as complete, so they are skipped.
        if (disableOn != string.Empty && GameControllerSingletone.Instance.IsCharacterAvailable(GameControllerSingletone.Instance.GetCharacterInfo(1).name))
        {
            PlayerPrefs.SetInt(tutorials[stageToDisable1].reward, 1);
            PlayerPrefs.SetInt(tutorials[stageToDisable2].reward, 1);
        }

        foreach (TutorialStage tutorial in tutorials)
        {
            tutorial.gameObject.SetActive(false);
        }
        checkAll();

        foreach (TutorialStage tutorial in tutorials)
        {
            tutorial.tsc = this;
        }
    }

}
