/*
 * Holds an anchor choice and an integer width for an obstacle.
 */
using UnityEngine;

public class ObstacleInfo : MonoBehaviour {

    public ObstacleAnchor anchor = ObstacleAnchor.Middle;

    public int width = 1;
}
