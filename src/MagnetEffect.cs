using UnityEngine;
using Characters.Controllers;

/// <summary>
/// A collider that collects pickups for the player it belongs to.
/// </summary>
public class MagnetEffect : MonoBehaviour
{
    public PlayerController playerController;
}
