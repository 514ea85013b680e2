/*
 * Makes an object throb in scale along a sine wave. It can optionally grow from zero over a short
 * shrink-up period, and can rotate from a start angle back to zero during that period. The base
 * scale is captured on enable and restored on disable.
 */
using UnityEngine;

public class Pulse : MonoBehaviour
{
    public bool ui = true;

    [Space(10)]
    public float pulseRate = 1f;
    public float pulseAmount = 0.05f;
    [Range(-1f, 1f)]
    public float cycleOffset = 0f;
    public bool sharp = false;
    public bool rotateOnShrinkUp = false;
    public float startAngle = 0f;

    [Header("Shrink")]
    public bool startShrinked = true;
    public float shrinkUpTime = 0.25f;

    private Vector3 originalScale;

    private float shrinkUpLerpFactor = 0f;

    void Start()
    {
        if (startShrinked)
            transform.localScale = Vector3.zero;

        if (startShrinked)
        {
            shrinkUpLerpFactor = 0f;
            transform.localScale = Vector3.zero;
            if (rotateOnShrinkUp)
                transform.rotation = Quaternion.Euler(0f, 0f, startAngle);
        }
    }

    void OnEnable()
    {
        // UI objects pulse around unit scale; other objects pulse around whatever scale they have
        // when enabled.
        if (ui)
            originalScale = Vector3.one;
        else
            originalScale = transform.localScale;

        if (ui && startShrinked)
        {
            shrinkUpLerpFactor = 0f;
            transform.localScale = Vector3.zero;
            if (rotateOnShrinkUp)
                transform.rotation = Quaternion.Euler(0f, 0f, startAngle);
        }
    }

    void OnDisable()
    {
        transform.localScale = originalScale;
    }

    void Update()
    {
        // The sine argument is PI times time, so a pulseRate of 1 completes one full cycle every 2
        // seconds. cycleOffset shifts the phase by up to half a cycle either way.
        float sineValue = pulseAmount * Mathf.Sin(Mathf.PI * (cycleOffset + pulseRate * Time.timeSinceLevelLoad));

        // Taking the absolute value keeps the scale at or above the base and gives two beats per
        // cycle.
        if (sharp)
            sineValue = Mathf.Abs(sineValue);

        Vector3 scale = originalScale * (1f + sineValue);

        if (startShrinked && shrinkUpLerpFactor < 1f)
        {
            shrinkUpLerpFactor += Time.deltaTime / shrinkUpTime;
            transform.localScale = Vector3.Lerp(Vector3.zero, scale, shrinkUpLerpFactor);
            if (rotateOnShrinkUp)
                transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(startAngle, 0f, shrinkUpLerpFactor));
        }
        else
            transform.localScale = scale;
    }
}
