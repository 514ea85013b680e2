/*
 * When a PlayerController enters the trigger, calls Jump with a fixed height of 9 and a second
 * value of jumpLength divided by the shared obstacle Speed, scaled by the current pattern Z
 * multiplier. It also plays the bounce sound when both the source and the clip are set.
 */
using UnityEngine;

public class Trampoline : MonoBehaviour
{
    public AudioClip bounceSound;

    private AudioSource source;

    private static float jumpHeight = 9.0f;
    private static float jumpLength = 20.0f; //dlugosc skoku

    private void Start()
    {
        source = GetComponent<AudioSource>();
        if (source != null)
        {
            source.playOnAwake = false;
            source.loop = false;
            // Scaled once, at start, by the game-wide volume multiplier.
            source.volume *= GameControllerSingletone.VolumeMultiplier;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        Characters.Controllers.PlayerController player = other.GetComponent<Characters.Controllers.PlayerController>();

        if(player != null)
        {
            // For example, with a multiplier of 1 and the default Speed of 50, the second argument
            // is 20 / 50 = 0.4.
            player.Jump(jumpHeight, GameLoopGenerator.currentPatternZMultiplier * jumpLength / ObstacleMovementSpeedController.Speed);

            if (source != null && bounceSound != null)
            {
                source.clip = bounceSound;
                source.Play();
            }
        }
    }
}
