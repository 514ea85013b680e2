/*
 * Tips a shelf sideways once it passes a per-instance Z threshold, but only while the static
 * Enabled flag is set. It rotates about a pivot at X = ±11 on the shelf's own side and turns
 * faster the further it is past the threshold. It stops once the accumulated angle reaches 90
 * degrees. Falling back below the threshold resets that count without rotating the shelf back.
 */
using UnityEngine;

public class ShelvesFalling : MonoBehaviour
{
    public static bool Enabled = true;

    static readonly float startShakingZ = 50f;
    static readonly float startFallingZ = 90f;

    float startFallingZVariation;
    Vector3 fallingVariation;
    float rotAmountTotal;
    
    void Start ()
    {
        startFallingZVariation = Random.Range(0, 10);
        fallingVariation = new Vector3(0, 0, Random.Range(2f, 3f));
    }

    void Update()
    {
        if (Enabled)
        {
            // Positive once Z passes 90 minus a random integer offset of 0 to 9; for example, with
            // an offset of 5 it is positive past 85.
            float z = transform.position.z + startFallingZVariation - startFallingZ;

            float sideSign = Mathf.Sign(transform.position.x);

            if (z > 0)
            {
                if (Mathf.Abs(rotAmountTotal) < 90)
                {
                    // Steeper the further past the threshold, and signed by side so each row falls
                    // outward or inward consistently.
                    float stepAmount = sideSign * fallingVariation.z * Time.deltaTime * 4 * z;
                    rotAmountTotal += stepAmount;
                    transform.RotateAround(11 * Vector3.right * sideSign, Vector3.forward, stepAmount);
                }
            }
            else
            {
                rotAmountTotal = 0;
            }
        }
    }
}
