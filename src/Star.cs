using UnityEngine;

/// <summary>
/// Goal pickup: when the player touches it the game is won, the player is deactivated and the
/// pickup effects are spawned.
/// </summary>
public class Star : MonoBehaviour
{
    public AudioClip sound;
    public GameObject[] spawnOnPickUp;
    
    private AudioSource source;

    private void Start()
    {
        // Audio
        source = GetComponent<AudioSource>();
        if (source != null)
        {
            source.playOnAwake = false;
            source.loop = false;
            // Scales the clip volume by the global multiplier once, when the object starts.
            source.volume *= GameControllerSingletone.VolumeMultiplier;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        Characters.Controllers.PlayerController player = other.GetComponent<Characters.Controllers.PlayerController>();

        if(player != null)
        {
            player.WinTheGame();
            player.Active = false;

            for (int i = 0; i < spawnOnPickUp.Length; i++)
                Instantiate(spawnOnPickUp[i], transform.position, Quaternion.identity);

            Destroy(gameObject);

            // Played from a temporary object at the source's volume, as this object and its
            // source are removed at the end of the frame.
            if (source != null && sound != null)
            {
                AudioSource.PlayClipAtPoint(sound, transform.position, source.volume);
            }
        }
    }
}
