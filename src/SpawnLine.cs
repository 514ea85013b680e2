/*
 * Has no members or behaviour. Its presence on a game object is all it provides.
 */
using UnityEngine;

public class SpawnLine : MonoBehaviour
{

}
