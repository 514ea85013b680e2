/*
 * Gives one level button its look by querying the level generator. Each refresh ranks the level as
 * unavailable, locked, unlocked or selected, applies that state's sprite and color, and toggles a
 * completed marker held in the first child. Refreshes happen whenever the object is enabled after
 * Start, and whenever the menu calls UpdateStateType.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class LevelSelectButtonController : MonoBehaviour
{
    [System.Serializable]
    public class State
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    private enum StateType
    {
        Unavailable,
        Locked,
        Unlocked,
        Selected,
    }

    public int levelId;

    [Space(10)]
    public GameLoopGenerator gameLoopGenerator;

    [Header("States")]
    public State unavailable = new State();
    public State locked = new State();
    public State unlocked = new State();
    public State selected = new State();

    private StateType currentStateType;

    private Image imageComponent;
    private GameObject levelCompletedSymbol;

    /// <summary>
    /// OnEnable runs before Start on first activation, so this flag holds it off until Start has
    /// run; Start then calls OnEnable itself to do the first refresh.
    /// </summary>
    private bool initialized = false;


    void Start ()
    {
        initialized = true;
        OnEnable();        
    }

    private bool IsInitialized()
    {
        return initialized;
    }

    private void OnEnable()
    {
        if (!IsInitialized())
            return;

        if (imageComponent == null)
        {
            imageComponent = GetComponent<Image>();
            // The completed marker is taken from the first child transform, so a button with no
            // children throws here.
            levelCompletedSymbol = transform.GetChild(0).gameObject;
        }

        UpdateStateType();
    }    

    public void UpdateStateType()
    {
        // Each check runs only if the previous one passed, so the states nest: a level must be
        // available to count as locked, and unlocked to count as selected. The last state reached
        // is the one applied.
        currentStateType = StateType.Unavailable;

        if (gameLoopGenerator.IsLevelAvailable(levelId))
        {
            currentStateType = StateType.Locked;

            if (gameLoopGenerator.IsLevelUnlocked(levelId))
            {
                currentStateType = StateType.Unlocked;

                if (gameLoopGenerator.IsLevelSelected(levelId))
                {
                    currentStateType = StateType.Selected;
                }
            }
        }

        levelCompletedSymbol.SetActive(gameLoopGenerator.IsLevelCompleted(levelId));

        switch(currentStateType)
        {
            case StateType.Unavailable:
                imageComponent.sprite = unavailable.sprite;
                imageComponent.color = unavailable.color;
                break;
            case StateType.Locked:
                imageComponent.sprite = locked.sprite;
                imageComponent.color = locked.color;
                break;
            case StateType.Unlocked:
                imageComponent.sprite = unlocked.sprite;
                imageComponent.color = unlocked.color;
                break;
            case StateType.Selected:
                imageComponent.sprite = selected.sprite;
                imageComponent.color = selected.color;
                break;
        }
    }
}
