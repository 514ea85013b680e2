/*
 * Runs a quest board of displayed slots, each paired with the progress bar at the same index,
 * refilled from a pool of available quests. updateQuestboard re-evaluates quests, replaces empty
 * or done slots with eligible pooled quests and refreshes the bars. getReward pays out a completed
 * quest, records its achievement in PlayerPrefs and reruns that refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Advertisements;

public class QuestBoard : MonoBehaviour
{

    public PlayerProgressController playerProgress;
    public List<BasicQuest> displayedQuestList;
    public List<BasicQuest> availableQuestList;
    public GameLoopGenerator glg;
    public QuestProgressController[] progressBar;
    public PopupMessage rewardScreen;

    GameControllerSingletone gameController;
    /// <summary>
    /// Appended to an achievement name to form its PlayerPrefs key, so "win10" is stored as
    /// "win10_achievement_completed".
    /// </summary>
    private string AchievementCompletedTag = "_achievement_completed";

    void Awake()
    {
    }
    void Start()
    {
        gameController = GameControllerSingletone.Instance;
        // qbInit lives on the singleton class, so every Start after the first only rewires
        // references and keeps quest state instead of resetting it.
        if (GameControllerSingletone.qbInit)
        {
            rewardScreen.gameObject.SetActive(false);

            for (int i = 0; i < availableQuestList.Count; i++)
            {
                if (availableQuestList[i] == null) continue;
                availableQuestList[i].playerProgress = playerProgress;
                availableQuestList[i].glg = glg;
            }

            updateQuestboard();
            return;
        }
        GameControllerSingletone.qbInit = true;
        rewardScreen.gameObject.SetActive(false);

        for (int i = 0; i < availableQuestList.Count; i++)
        {
            if (availableQuestList[i] == null) continue;
            availableQuestList[i].playerProgress = playerProgress;
            availableQuestList[i].glg = glg;

            availableQuestList[i].resetQuest();
        }

        updateQuestboard();
    }

    public void updateProgressBars()
    {

        for (int i = 0; i < progressBar.Length; i++)
        {
            // Bars beyond the slot count or for empty slots are hidden; bars of done quests are
            // left as they are here and are hidden by removeDoneQuests.
            if (i >= displayedQuestList.Count)
            {
                progressBar[i].gameObject.SetActive(false);
                continue;
            }
            else if (displayedQuestList[i] == null)
            {
                progressBar[i].gameObject.SetActive(false);
                continue;
            }
            if (!displayedQuestList[i].isDone)
            {
                // checkQuest's result is the bar's fill fraction, which QuestProgressController
                // maps onto the slider range.
                progressBar[i].progress = displayedQuestList[i].checkQuest();

                progressBar[i].gameObject.SetActive(true);
                progressBar[i].text = displayedQuestList[i].questCaption;
                progressBar[i].questIcon.sprite = displayedQuestList[i].questIcon;
            }
        }

    }
    public void checkAllQuests2()
    {
        // Return values are ignored here, so only checkQuest's effects on each quest matter.
        for (int i = 0; i < availableQuestList.Count; i++)
        {
            if (availableQuestList[i] == null) continue;
            availableQuestList[i].checkQuest();
        }

        foreach (BasicQuest quest in displayedQuestList)
        {
            // ReferenceEquals skips only true null references, bypassing any == overload the quest
            // type may define.
            if (ReferenceEquals(quest, null)) continue;
            else
            quest.checkQuest();
        }

    }
    public void updateQuestboard()
    {


        // Quests are evaluated first so isDone is current before slots are chosen for replacement.
        checkAllQuests2();

        for (int i = 0; i < displayedQuestList.Count; i++)
        {
            // An empty slot takes the first pooled quest that is not done and has no recorded
            // achievement; that quest leaves the pool so it fills only one slot, and the slot
            // stays empty if none qualifies.
            if (displayedQuestList[i] == null)
            {
                if (availableQuestList.Count > 0)
                    for (int j = 0; j < availableQuestList.Count; j++)
                    {

                        if (availableQuestList[j] != null && !availableQuestList[j].isDone && !checkAchievement(availableQuestList[j].rewardAchievement))
                        {
                            displayedQuestList[i] = availableQuestList[j];
                            availableQuestList.RemoveAt(j);
                            break;
                        }
                    }
            }
            if (displayedQuestList[i] != null)
            {
                // A done slot is cleared and refilled the same way, but only if the pool is
                // non-empty; otherwise the done quest keeps its slot.
                if (displayedQuestList[i].isDone)
                {

                    if (availableQuestList.Count > 0)
                    {

                        displayedQuestList[i]=null;

                        for (int j = 0; j < availableQuestList.Count; j++)
                        {
                            if (availableQuestList[j] != null && !availableQuestList[j].isDone && !checkAchievement(availableQuestList[j].rewardAchievement))
                            {
                                displayedQuestList[i] = availableQuestList[j];
                                availableQuestList.RemoveAt(j);
                                break;
                            }
                        }
                    }
                }
            }
        }



        updateProgressBars();

    }
    public void checkAllQuests()
    {
        checkDoneQuests();
        removeDoneQuests();
        updateProgressBars();
    }
    public void checkAllQuestsConditions(){
        // Each slot index is used directly as a bar index, so progressBar must have at least as
        // many entries as displayedQuestList.
        for (int i = 0; i < displayedQuestList.Count; i++)
        {
            if (displayedQuestList[i] == null) continue;
            progressBar[i].progress = displayedQuestList[i].checkQuest();
        }
    }
    public void giveGold(int amount)
    {
        gameController.GiveCoins(amount);
    }
    public void giveCharacter(string characterName)
    {
        gameController.BuyCharacter(characterName);
    }

    /// <summary>
    /// A recorded achievement marks the quest done in both the pool and the slots, so completions
    /// stored in PlayerPrefs override isDone.
    /// </summary>
    public void checkDoneQuests()
    {
        for (int i = 0; i < availableQuestList.Count; i++)
        {
            if (availableQuestList[i] == null) continue;
            if (checkAchievement(availableQuestList[i].rewardAchievement))
            {
                availableQuestList[i].isDone = true;
            }
        }
        for (int i = 0; i < displayedQuestList.Count; i++)
        {

            if (displayedQuestList[i] == null) continue;
            if (checkAchievement(displayedQuestList[i].rewardAchievement))
            {
                displayedQuestList[i].isDone = true;
            }

        }
    }
    public void removeDoneQuests()
    {
        for (int i = 0; i < displayedQuestList.Count; i++)
        {

            if (displayedQuestList[i] == null) continue;
            if (displayedQuestList[i].isDone)
            {
                progressBar[i].gameObject.SetActive(false);
            }
        }
    }
    public void giveAchievement(string name)
    {
        PlayerPrefs.SetInt(name + AchievementCompletedTag, 1);
    }
    /// <summary>
    /// PlayerPrefs.GetInt returns 0 for a missing key, so an achievement counts only after
    /// giveAchievement has stored 1.
    /// </summary>
    public bool checkAchievement(string name)
    {
        return (PlayerPrefs.GetInt(name + AchievementCompletedTag) == 1);
    }
    public void getReward(int i)
    {
        // Only a quest whose isCompleted is set pays out; an unhandled reward type still runs the
        // refresh below without giving anything or marking the quest done.
        if (displayedQuestList[i] == null) return;


        if (displayedQuestList[i].isCompleted)
        {
            rewardScreen.gameObject.SetActive(true);
            rewardScreen.splashIcon.sprite = displayedQuestList[i].questIcon;
            switch (displayedQuestList[i].questRewardType)
            {
                case BasicQuest.QuestRewardType.RewardWithCoins:
                    progressBar[i].progress = displayedQuestList[i].checkQuest();

                    // Once recorded, the achievement keeps this quest out of every later slot
                    // refill.
                    giveGold(displayedQuestList[i].rewardCoins);
                    giveAchievement(displayedQuestList[i].rewardAchievement);
                    displayedQuestList[i].isDone = true;

                    break;
                case BasicQuest.QuestRewardType.RewardWithAchievement:

                    giveAchievement(displayedQuestList[i].rewardAchievement);
                    progressBar[i].progress = displayedQuestList[i].checkQuest();
                    displayedQuestList[i].isDone = true;

                    break;
                default:
                    break;
            }
            // These calls mark the quest done, hide its bar and put the next eligible pooled quest
            // in its slot.
            checkAllQuests();
            removeDoneQuests();
            updateQuestboard();
        }

    }
}
