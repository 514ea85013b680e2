/*
 * Rotates the object about Z at spinRate degrees per second of either game time or the game
 * controller's play time, so it stands still while the chosen clock does not change.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    public float spinRate = 180f;
    public bool playTime = false;

    private float lastTime;

	// Use this for initialization
	void Start ()
    {
        lastTime = playTime ? GameControllerSingletone.Instance.playTime : Time.time;
    }
	
	// Update is called once per frame
	void Update ()
    {
        float currentTime = playTime ? GameControllerSingletone.Instance.playTime : Time.time;

        transform.rotation *= Quaternion.Euler(0f, 0f, spinRate * (currentTime - lastTime));

        lastTime = currentTime;
    }
}
