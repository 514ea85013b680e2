/*
 * Reloads the currently active scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Restart : MonoBehaviour
{
    public void RestartActiveScene()
    {
        SceneManager.LoadScene( SceneManager.GetActiveScene().name );
    }
}
