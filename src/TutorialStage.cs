/*
 * A tutorial step whose progress lives in PlayerPrefs. It unlocks when its required key is empty
 * or stored as 1, records completion by storing 1 under its own reward key, and hides itself once
 * done. onTrigger clicks its button, completes the stage, and asks the controller to start any
 * stages that are now unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialStage : MonoBehaviour
{


    public string requiredReward;
    public string reward;
    public Button button;
    [HideInInspector]
    public TutorialStageController tsc;




    // Use this for initialization
    void Start()
    {
        if (checkComplete())
        {
            gameObject.SetActive(false);
        }

    }
   
    public bool checkStageUnlocked()
    {
        if(requiredReward == string.Empty)
        {
            return true;
        }
        if(PlayerPrefs.GetInt(requiredReward) == 1)
        {
            return true;
        }
        return false;
    }
    public bool checkComplete()
    {
        return PlayerPrefs.GetInt(reward, 0) == 1;
    }

    public void completeStage()
    {
        PlayerPrefs.SetInt(reward, 1);
        gameObject.SetActive(false);
    }
    public void startStage()
    {
        gameObject.SetActive(true);
    }
    public void onTrigger()
    {
        button.onClick.Invoke();
        completeStage();

        tsc.checkAll();
    }
}
