/*
 * Destroys its game object once the particle system's main duration has passed after Start.
 */
using UnityEngine;

public class OneTimeEffect : MonoBehaviour
{
    public ParticleSystem particleSystemComponent;

    // Use this for initialization
    void Start()
    {
        Destroy(gameObject, particleSystemComponent.main.duration);
    }
}
