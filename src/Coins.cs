/*
 * Shows a coin count read each frame from GameControllerSingletone, either the total or the coins
 * gained. When the number changes, the label scales up by 30% and either jumps to the new value or
 * counts toward it along an animation curve. The scale then eases back to the original on frames
 * without a change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Coins : MonoBehaviour {

	public Text text_Coins;
	public enum DisplayType { TotalCoins, CoinsGained };
	
	int lastCoins;
	public DisplayType displayType;
	
	[Header("Smooth change")]
	public bool smoothChange;
	public bool pulseOnChange = true;
	public AnimationCurve smoothChangeCurve;
	public float smoothChangeDuration = 1;

	Vector3 originalScale;

	IEnumerator smoothChangeCoroutine;

	void Start()
	{
		// Shown directly so the first frame does not animate from zero.
		lastCoins = GetCoinsAmout();
        text_Coins.text = lastCoins.ToString();
        
		originalScale = transform.localScale;
	}
	
	void Update () 
	{
		int coins = GetCoinsAmout();
		
		if(coins != lastCoins)
		{
			if(pulseOnChange)
				transform.localScale = originalScale * 1.3f;
			
			if(smoothChange)
			{
				// A running count is replaced; the new one starts from the previous target, not
				// from the number currently shown.
				if(smoothChangeCoroutine != null)
					StopCoroutine(smoothChangeCoroutine);
				
				smoothChangeCoroutine = SmoothChangeCoroutine(lastCoins, coins);
				StartCoroutine(smoothChangeCoroutine);
			}
			else
			{
				text_Coins.text = coins.ToString();
			}
			
			lastCoins = coins;
		}
		else if(pulseOnChange)
			transform.localScale += (originalScale - transform.localScale) * Time.deltaTime;
	}

	IEnumerator SmoothChangeCoroutine(int coinsStart, int coinsEnd)
	{
		float lerpFactor = 0;
		while(lerpFactor < 1)
		{
			// Duration is in seconds, e.g. 1 s at 60 fps takes about 60 frames.
			lerpFactor += Time.deltaTime / smoothChangeDuration;
			
			text_Coins.text = Mathf.RoundToInt(Mathf.Lerp(coinsStart, coinsEnd, smoothChangeCurve.Evaluate(lerpFactor))).ToString();
			
			yield return null;
		}
		
		// Sets the exact final value, since the rounded curve value on the last frame may differ.
		text_Coins.text = coinsEnd.ToString();

		smoothChangeCoroutine = null;
	}
	
	int GetCoinsAmout()
	{
		int coins = 0;
		// Any other display type yields 0.
		switch(displayType)
		{
			case DisplayType.TotalCoins:
				coins = GameControllerSingletone.Instance.TotalCoins;
				break;
				
			case DisplayType.CoinsGained:
				coins = GameControllerSingletone.Instance.CoinsGained;
				break;
		}

		return coins;
	}
}
