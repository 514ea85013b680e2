/*
 * Handles a collectible that is touched by the player, or by an object with a MagnetEffect acting
 * for the player. On the first touch it calls OnPickup on the player. It then destroys itself, or,
 * when pooled, plays the pickup sound and shrinks while flying toward the player before calling
 * DestroyPooledObject. The alreadyPicked flag blocks repeat triggers until the coroutine ends and
 * is cleared there, so a reused pooled instance can be picked up again.
 */
using UnityEngine;
using ObjectPooling;
using Characters.Controllers;

[RequireComponent(typeof(PooledObject))]
public class Pickup : MonoBehaviour
{
    public AudioClip pickupSound;

    private PooledObject pooledObject;
    private AudioSource source;

    /// <summary>
    /// Set on the first pickup and cleared only at the end of PickUpCoroutine, so the Destroy
    /// branch never resets it.
    /// </summary>
    private bool alreadyPicked = false;

    void Start()
    {
        pooledObject = GetComponent<PooledObject>();

        // Audio
        source = GetComponent<AudioSource>();
        if (source != null)
        {
            source.playOnAwake = false;
            source.loop = false;
            source.volume *= GameControllerSingletone.VolumeMultiplier;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if(!alreadyPicked)
        {
            // check if player pickup
            var player = other.GetComponent<PlayerController>();

            if (!player)
            {
                // A magnet's trigger counts as the player it belongs to.
                var magnetEffect = other.GetComponent<MagnetEffect>();
                if (magnetEffect != null)
                {
                    player = magnetEffect.playerController;
                }
            }

            if (player != null)
            {
                player.OnPickup();
                alreadyPicked = true;

                if (pooledObject != null)
                {
                    StartCoroutine(PickUpCoroutine(player.transform));
                }
                else Destroy(gameObject);
            }
        }
    }

    System.Collections.IEnumerator PickUpCoroutine(Transform target)
    {
        if (source != null && !source.isPlaying && pickupSound != null)
        {
            source.clip = pickupSound;
            source.Play();
        }

        Vector3 originalScale = transform.localScale;
        float factor = 0f;

        while(factor < 1)
        {
            // The step grows with factor, so the shrink speeds up: at factor 0 it advances 0.5 per
            // second, and near 1 about 3.5 per second.
            factor += 0.5f * Time.deltaTime * (1 + 6 * factor);

            transform.localScale = originalScale * (1 - factor);
            // Closes 15 times the remaining gap per second toward a point above the target, which
            // starts 9 units up and sinks to 2 as factor reaches 1.
            transform.position += 15f * ((target.position + Vector3.up * (2 + 7 * (1 - factor))) - transform.position) * Time.deltaTime;

            yield return null;
        }

        // The scale is restored before release so that a reused instance starts at full size.
        transform.localScale = originalScale;

        pooledObject.DestroyPooledObject();

        alreadyPicked = false;
    }
}
