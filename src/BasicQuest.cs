/*
 * Quest asset that records a baseline when reset and later reports completion as 0 or 1. The
 * baseline is the games count from PlayerPrefs, or a level check through glg.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Quest", menuName = "Gameplay/Quest", order = 1)]
public class BasicQuest : ScriptableObject {
	
	public enum QuestRewardType {RewardWithCoins, RewardWithAchievement};
	public enum QuestTriggerType {OnPlayTime, OnCoinsCollected, OnLevelComplete};
	
	public QuestTriggerType questTriggerType;
	public QuestRewardType questRewardType;
	
	public bool isReset;
	public bool isCompleted;
	public bool isDone;
	
	public string questCaption;
	public string questDescription;
	public Sprite questIcon;
	public int worldCompletedId;
	public int levelCompletedId;
	
	public int rewardCoins;
	public string rewardAchievement;
	
	[HideInInspector] public PlayerProgressController playerProgress;
	[HideInInspector] public GameLoopGenerator glg;
	
	int coinsCount;
	int gamesCount;

	void Awake() 
	{
		// Registered in Awake.
		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// Snapshots the saved games count as the baseline that checkQuest compares against, and clears
	/// both completion flags.
	/// </summary>
	public void resetQuest()
	{
		gamesCount = PlayerPrefs.GetInt("GamesCount");
		isReset = true;
		isCompleted = false;
		isDone = false;
	}

	// returns quest completion progress (0 = not completed ; 1 = completed) 
	public float checkQuest()
	{
		switch(questTriggerType)
		{
			case QuestTriggerType.OnPlayTime:
				// Completes once the saved count exceeds the baseline, e.g. baseline 7 completes
				// when the count reaches 8.
				if(gamesCount < PlayerPrefs.GetInt("GamesCount"))
				{
					isCompleted = true;
					return 1f;
				}
				else
					return 0f;
			case QuestTriggerType.OnCoinsCollected:
			
				break;
			case QuestTriggerType.OnLevelComplete:
				// Delegates to glg, which must be assigned before this trigger type is checked.
				if(glg.checkIfLevelCompleted(worldCompletedId, levelCompletedId))
				{
					isCompleted = true;
					return 1f;
				}
				else
					return 0f;
		}

		// Reached by OnCoinsCollected and any other trigger value, so they report 0.
		return 0f;
	}
}
