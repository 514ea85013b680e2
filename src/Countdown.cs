/*
 * Drives an on-screen countdown whose running state is the GameObject's active flag.
 * StartCountdown records the start time and activates the object. Update then writes the remaining
 * whole seconds or "GO!" each frame, and calls StopCountdown to deactivate it once the duration
 * passes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Countdown : MonoBehaviour
{
    public Text countdownText;

    float _duration;
    float _startTime;

    public float playerPreparationTime = 0.5f;

    void Start()
    {
        StopCountdown();
    }

    void Update()
    {
        if (!IsActive())
            return;

        float elapsedTime = Time.time - _startTime;
        if (elapsedTime > _duration)
        {
            StopCountdown();
            return;
        }

        // Example with duration 3.5 and preparation 0.5: the text shows 3 at first, 2 from one
        // second, 1 from two seconds, and "GO!" for the final half second.
        if (elapsedTime + playerPreparationTime >= _duration)
            countdownText.text = "GO!";
        else
            countdownText.text = Mathf.CeilToInt((_duration - elapsedTime) - playerPreparationTime).ToString();
    }

    public bool IsActive()
    {
        return gameObject.activeInHierarchy;
    }

    public void StartCountdown(float duration)
    {
        if(IsActive())
        {
            Debug.LogWarning("Ignoring StartCountdown call. Countdown already started.");
            return;
        }

        _startTime = Time.time;
        _duration = duration;

        gameObject.SetActive(true);
    }

    public void StopCountdown()
    {
        if (!IsActive())
        {
            Debug.LogWarning("Ignoring StopCountdown call. Countdown is not currently active.");
            return;
        }

        gameObject.SetActive(false);

        _duration = 0f;
        _startTime = 0f;
    }

}
