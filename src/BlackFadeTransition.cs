/*
 * Fades a full-screen Image's alpha toward 1 (Fade) or 0 (UnFade) over fadeTime seconds, then
 * stops. Fade and UnFade only set the direction, so a fade picks up from the current alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlackFadeTransition : MonoBehaviour {

	public Image blackFiller;
	public float fadeTime = 0.5f;
	public bool startFaded;

	bool active;
	
	int alphaDirection = 1;
	float alpha;
	
	void Start()
	{
		if(startFaded)
		{
			alpha = 1;
			alphaDirection = -1;

			active = true;
			blackFiller.enabled = true;
		}
		else
		{
			blackFiller.enabled = false;
		}
	}

	// Update is called once per frame
	void Update () {
		
		if(active)
		{
			blackFiller.color = new Color(blackFiller.color.r,blackFiller.color.g,blackFiller.color.b,alpha);
			
			// Per-frame step is deltaTime/fadeTime, e.g. fadeTime 0.5 at 60 fps adds about 0.033,
			// so about 30 frames.
			alpha += alphaDirection * Time.deltaTime / fadeTime;
			if(alpha > 1 || alpha < 0)
			{
				// Only a fade-out hides the image; a finished fade-in stays black.
				if(alpha<0)
					blackFiller.enabled = false;
				
				// The clamp leaves alpha at exactly 0 or 1 for the next fade.
				alpha = Mathf.Clamp01(alpha + alphaDirection * Time.deltaTime / fadeTime);
				
				active = false;
			}
		}
	}
	
	public void Fade()
	{
		alphaDirection = 1;
		
		active = true;
		blackFiller.enabled = true;
	}
	
	public void UnFade()
	{
		alphaDirection = -1;

		active = true;
		blackFiller.enabled = true;
	}
}
