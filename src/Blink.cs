/*
 * Toggles every child Renderer on and off along a sine wave over time since level load.
 */
using UnityEngine;

public class Blink : MonoBehaviour {
	
	public float blinkRate = 1f;
	[Range(-1f,1f)]
	public float cycleOffset;
	[Range(-1f,1f)]
	public float blinkBorder;
	
	private Renderer[] rendererComponents;
	private bool renderersEnabled = true;

	// Use this for initialization
	void Start () {
		// Collected once; renderers added later are not toggled.
		Component[] tempObjects = GetComponentsInChildren(typeof(Renderer));
		rendererComponents = new Renderer[tempObjects.Length];
		for(int i=0; i<tempObjects.Length; i++)
			rendererComponents[i] = (Renderer)tempObjects[i];
	}
	
	// Update is called once per frame
	void Update () {
		// Period is 2/blinkRate seconds, e.g. blinkRate 1 gives 2 s. With blinkBorder 0, renderers
		// show for half of each cycle.
		float val = Mathf.Sin(Mathf.PI * (cycleOffset + blinkRate * Time.timeSinceLevelLoad));

		// The flag makes renderers switch only when crossing the border, not every frame; a value
		// exactly equal to blinkBorder changes nothing.
		if(val < blinkBorder && renderersEnabled)
		{
			renderersEnabled = false;

			for(int i=0; i<rendererComponents.Length; i++)
				rendererComponents[i].enabled = false;
		}
		else if(val > blinkBorder && !renderersEnabled)
		{
			renderersEnabled = true;
			
			for(int i=0; i<rendererComponents.Length; i++)
				rendererComponents[i].enabled = true;
		}
	}
}
