using UnityEngine;

public class DoNotDestroyOnLoad : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        // Keeps the whole GameObject, with all its components, across scene loads.
        DontDestroyOnLoad(gameObject);
    }
}
