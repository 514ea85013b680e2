/*
 * Wraps the position on each axis selected in warpMode whenever it leaves the range from warpMin
 * to warpMax, adding the remainder of the position by the crossed bound to the opposite bound.
 */
using UnityEngine;

public class Warp : MonoBehaviour
{
    [System.Flags]
    public enum WarpMode
    {
        /// <summary>
        /// Bit flags, so axes combine: X and Z together equal 5.
        /// </summary>
        X = 1 << 0,
        Y = 1 << 1,
        Z = 1 << 2
    }

    [EnumFlag]
    public WarpMode warpMode;
    public Vector3 warpMin = new Vector3(-1, -1, -1);
    public Vector3 warpMax = new Vector3(1, 1, 1);

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = transform.position;
        if ((warpMode & WarpMode.X) != 0)
        {
            if (pos.x < warpMin.x)
            {
                // With a warpMin of -1 and a warpMax of 1, an x of -1.3 becomes 1 + (-0.3) = 0.7.
                pos.x = warpMax.x + pos.x % warpMin.x;
            }

            if (pos.x > warpMax.x)
            {
                // With a warpMin of -1 and a warpMax of 1, an x of 1.2 becomes -1 + 0.2 = -0.8.
                pos.x = warpMin.x + pos.x % warpMax.x;
            }
        }

        if ((warpMode & WarpMode.Y) != 0)
        {
            if (pos.y < warpMin.y)
            {
                pos.y = warpMax.y + pos.y % warpMin.y;
            }

            if (pos.y > warpMax.y)
            {
                pos.y = warpMin.y + pos.y % warpMax.y;
            }
        }

        if ((warpMode & WarpMode.Z) != 0)
        {
            if (pos.z < warpMin.z)
            {
                pos.z = warpMax.z + pos.z % warpMin.z;
            }

            if (pos.z > warpMax.z)
            {
                pos.z = warpMin.z + pos.z % warpMax.z;
            }
        }

        transform.position = pos;
    }
}
