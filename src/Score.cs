/*
 * Shows the current or the best score from the game controller, and bumps the object to 1.3 times
 * its scale whenever the value changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Score : MonoBehaviour
{
    public bool bestScore;
    public Text text_Score;

    int lastScore;

    Vector3 originalScale;

    void Start()
    {
        lastScore = GameControllerSingletone.Instance.GetCurrentScore();
        text_Score.text = lastScore.ToString();
        originalScale = transform.localScale;
    }

    void Update()
    {

        int currentScore = bestScore ? GameControllerSingletone.Instance.BestScore : GameControllerSingletone.Instance.GetCurrentScore();

        if (currentScore != lastScore)
        {
            transform.localScale = originalScale * 1.3f;
            lastScore = currentScore;
            if (bestScore)
                text_Score.text = "BEST: " + currentScore.ToString();
            else
                text_Score.text = currentScore.ToString();
        }
        else
        {
            // Each frame closes the gap to the original scale by the frame-time fraction, so about
            // 63% of the bump fades away per second.
            transform.localScale += (originalScale - transform.localScale) * Time.deltaTime;
        }
    }
}
