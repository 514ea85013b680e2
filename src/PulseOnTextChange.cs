/*
 * Watches a Text every frame. Whenever its string differs from the last one seen, it restarts a
 * scale animation that adds a curve value to the original scale over pulseTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class PulseOnTextChange : MonoBehaviour
{
    public AnimationCurve pulseCurve;
    public float pulseTime;

    private Vector3 originalScale;

    private Text textComponent;
    private string lastText;
    
	// Use this for initialization
	void Start ()
    {
        textComponent = GetComponent<Text>();
        lastText = textComponent.text;
        originalScale = transform.localScale;
	}

    // Update is called once per frame
    void Update ()
    {
        if (textComponent.text.CompareTo(lastText) != 0)
        {
            // Stopping the running pulse first keeps rapid text changes from stacking two
            // coroutines on the same transform.
            if (pulseCoroutine != null)
                StopCoroutine(pulseCoroutine);
            pulseCoroutine = PulseCoroutine();
            StartCoroutine(pulseCoroutine);

            lastText = textComponent.text;
        }
    }

    IEnumerator pulseCoroutine = null;

    IEnumerator PulseCoroutine()
    {
        float lerpFactor = 0f;

        while (lerpFactor < 1f)
        {
            lerpFactor += Time.deltaTime / pulseTime;
            // The curve value is added to every axis, so a curve that ends at 0 returns the object
            // to its original size.
            transform.localScale = originalScale + Vector3.one * pulseCurve.Evaluate(lerpFactor);
            yield return null;
        }
    }
}
