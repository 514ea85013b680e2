/*
 * Copies the shared static Speed into the referenced WorldZMovement at start and again every
 * frame.
 */
using UnityEngine;

public class ObstacleMovementSpeedController : MonoBehaviour {

	public WorldZMovement worldZMovement;

	public static float Speed
    {
        get; set;
    } = 50f;
	
	void Start () {
		 worldZMovement.speed	= Speed;
	}
	
	void Update () {
		worldZMovement.speed = Speed;
	}
}
