using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Same smoothed readout as FPSDisplay, but written into a UI Text on this GameObject.
/// </summary>
public class FPSDisplayUIText : MonoBehaviour
{
    float deltaTime = 0.0f;
    Text text;

    // Use this for initialization
    void Start()
    {
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Moves 10% toward each new frame delta, so single spikes barely change the text.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        text.text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
    }
}
