// Stand-in for UnityEngine's animation types (Unity can't run here): an Animator that stores its bool and
// float parameters (by name or by hash; StringToHash is CRC-32 of the name, so both reach the same
// parameter) and an AnimationCurve of keyframes evaluated with Hermite interpolation, clamped at the ends.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Parameter values are runtime state: a clone starts from the defaults.
        [System.NonSerialized] private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [System.NonSerialized] private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public static int StringToHash(string name)
        {
            return unchecked((int)Crc32Util.Compute(Encoding.UTF8.GetBytes(name ?? string.Empty)));
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            bools[id] = value;
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            bool value;
            return bools.TryGetValue(id, out value) && value;
        }

        public void SetFloat(int id, float value)
        {
            floats[id] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            float value;
            return floats.TryGetValue(id, out value) ? value : 0f;
        }
    }

    [System.Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        // Flat tangents, as in Unity.
        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time
        {
            get { return m_Time; }
        }

        public float value
        {
            get { return m_Value; }
        }

        public float inTangent
        {
            get { return m_InTangent; }
        }

        public float outTangent
        {
            get { return m_OutTangent; }
        }
    }

    [System.Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // Kept sorted by time.
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                Keyframe[] sorted = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
                System.Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
                m_Keys = sorted;
            }
        }

        // Cubic Hermite between the surrounding keys; before the first key or after the last, that key's
        // value. No keys gives 0. An infinite tangent holds the left key's value (a step).
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
            {
                return 0f;
            }
            Keyframe first = m_Keys[0];
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }
            int i = 0;
            while (m_Keys[i + 1].time <= time)
            {
                i++;
            }
            Keyframe k0 = m_Keys[i];
            Keyframe k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
