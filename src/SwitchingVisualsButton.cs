/*
 * Shows one of two sprite-and-color looks on a target Image, picked by a boolean, so that an
 * on/off setting can be reflected.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchingVisualsButton : MonoBehaviour
{
    public Image visuals;

    public Sprite mainLook;
    public Sprite alterLook;

    public Color mainColor = Color.white;
    public Color alterColor = Color.white;
	
	// Use this for initialization
	void Start ()
    {
	}

    public void SwitchVisuals(bool toMainLook)
    {
        visuals.sprite = toMainLook ? mainLook : alterLook;
        visuals.color = toMainLook ? mainColor : alterColor;
    }
}
