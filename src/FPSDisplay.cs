/*
 * Draws a smoothed frame-time and frames-per-second readout in the top-left corner through the
 * immediate-mode GUI, with the font size scaled to screen height.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
	float deltaTime = 0.0f;
    public int fontSizeMultiplier = 2;

	void Update()
	{
		// Each frame moves the stored value 10% of the way toward the latest frame time, so single
		// slow frames barely move the readout.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}

	void OnGUI()
	{
		int w = Screen.width, h = Screen.height;

		GUIStyle style = new GUIStyle();

		Rect rect = new Rect(0, 0, w, h * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * fontSizeMultiplier / 100;
		style.normal.textColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		GUI.Label(rect, text, style);
	}
}
