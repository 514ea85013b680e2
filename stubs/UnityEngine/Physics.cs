// Stand-in for UnityEngine's physics module (Unity can't run here): colliders with world AABB bounds,
// Physics.OverlapBox/Linecast/SphereCast against those bounds with layer masks, a Rigidbody that
// integrates velocity, gravity, AddForce and MovePosition each fixed step, and OnTriggerEnter /
// OnCollisionEnter when two bounds start to overlap. No collision response, no rotation dynamics
// (unless the host turns on EngineHost.SolidColliders, a plain push-out against static colliders).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        internal static readonly string[] names = new string[32];

        static LayerMask()
        {
            // Unity's built-in layers.
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        private int mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask result = new LayerMask();
            result.mask = intVal;
            return result;
        }

        public static int NameToLayer(string layerName)
        {
            if (layerName == null)
            {
                return -1;
            }
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public struct RaycastHit
    {
        internal Vector3 m_Normal;

        public Vector3 normal { get { return m_Normal; } }
    }

    public class Collision
    {
        private readonly Collider m_Collider;

        internal Collision(Collider other)
        {
            m_Collider = other;
        }

        // Like Unity: the other side's Rigidbody's GameObject if it has one, else its collider's.
        public GameObject gameObject
        {
            get
            {
                Rigidbody body = m_Collider.attachedRigidbody;
                return body != null ? body.gameObject : m_Collider.gameObject;
            }
        }
    }

    public class Collider : Component
    {
        private static int nextId;
        internal readonly int id = ++nextId;

        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger { get; set; }

        // The Rigidbody on this object or the nearest ancestor that has one.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        // World-space axis-aligned bounds.
        public Bounds bounds
        {
            // This stub computes the bounds even for a disabled collider or one on an inactive
            // object, unlike Unity, which gives an empty bounding box in those cases.
            get
            {
                Vector3 min, max;
                GetWorldBox(out min, out max);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        protected internal override void OnComponentAdded()
        {
            base.OnComponentAdded();
            Physics.EnsureHooked();
        }

        internal virtual void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            min = max = transform.position;
        }

        // Usable by queries and contacts: live object, active in hierarchy, collider enabled.
        internal bool IsUsable()
        {
            return this != null && m_Enabled && gameObject != null && gameObject.activeInHierarchy;
        }

        internal static void Encapsulate(Vector3 p, ref Vector3 min, ref Vector3 max, bool first)
        {
            if (first)
            {
                min = p;
                max = p;
                return;
            }
            min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
            max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
        }

        // Box given in local space (center, half size), its 8 corners taken through localToWorldMatrix.
        internal void LocalBoxToWorld(Vector3 localCenter, Vector3 half, out Vector3 min, out Vector3 max)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            min = max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    localCenter.x + ((i & 1) == 0 ? -half.x : half.x),
                    localCenter.y + ((i & 2) == 0 ? -half.y : half.y),
                    localCenter.z + ((i & 4) == 0 ? -half.z : half.z));
                Encapsulate(m.MultiplyPoint(corner), ref min, ref max, i == 0);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            LocalBoxToWorld(center, size * 0.5f, out min, out max);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 s = transform.lossyScale;
            float sx = Mathf.Abs(s.x), sz = Mathf.Abs(s.z);
            // Along Y, as the game's capsules are.
            Vector3 axis = new Vector3(0f, 1f, 0f);
            float radiusScale = Mathf.Max(sx, sz);

            // The segment between the two cap centres, in world space, grown by the world radius.
            float r = Mathf.Abs(radius);
            float halfSegment = Mathf.Max(0f, height * 0.5f - r);
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 a = m.MultiplyPoint(center + axis * halfSegment);
            Vector3 b = m.MultiplyPoint(center - axis * halfSegment);
            float rw = r * radiusScale;
            Vector3 ext = new Vector3(rw, rw, rw);
            min = new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)) - ext;
            max = new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)) + ext;
        }
    }

    public class Rigidbody : Component
    {
        private Vector3 m_Velocity = Vector3.zero;
        private Vector3 m_Force = Vector3.zero;
        private bool m_HasMove;
        private Vector3 m_MoveTarget;

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;

        public Vector3 position
        {
            get { return transform.position; }
        }

        // Takes effect at the next physics step (the body is teleported there, then integrated).
        public void MovePosition(Vector3 position)
        {
            m_MoveTarget = position;
            m_HasMove = true;
        }

        // ForceMode.Force: accumulated, applied as force / mass * dt at the next physics step.
        public void AddForce(Vector3 force)
        {
            m_Force = m_Force + force;
        }

        protected internal override void OnComponentAdded()
        {
            base.OnComponentAdded();
            Physics.EnsureHooked();
        }

        internal void Step(float dt)
        {
            Vector3 force = m_Force;
            m_Force = Vector3.zero;
            bool hasMove = m_HasMove;
            m_HasMove = false;

            Vector3 pos = hasMove ? m_MoveTarget : transform.position;
            if (useGravity)
            {
                m_Velocity = m_Velocity + Physics.gravityValue * dt;
            }
            if (mass > 0f)
            {
                m_Velocity = m_Velocity + force * (dt / mass);
            }
            pos = pos + m_Velocity * dt;
            transform.position = pos;
        }

        internal void ClearPending()
        {
            m_Force = Vector3.zero;
            m_HasMove = false;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is fixed at Unity's default here and cannot be changed, unlike Unity's
        /// Physics.gravity, which can be set.
        /// </summary>
        internal static readonly Vector3 gravityValue = new Vector3(0f, -9.81f, 0f);

        private const int AllLayers = ~0;
        private const float Epsilon = 1e-6f;

        // Pairs of collider ids whose bounds overlapped at the end of the last step.
        private static HashSet<long> overlapping = new HashSet<long>();

        static Physics()
        {
            EngineHost.PhysicsStep += Step;
            EngineHost.Resetting += OnReset;
        }

        // Calling this runs the static constructor (the subscriptions) once.
        internal static void EnsureHooked()
        {
        }

        private static void OnReset()
        {
            overlapping.Clear();
        }

        // ---------- queries ----------

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            return OverlapBox(center, halfExtents, Quaternion.identity, AllLayers);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            // The world AABB of the (possibly rotated) query box.
            Vector3 h = new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z));
            // A rotated query box is widened to its world AABB, and only colliders' AABBs are
            // tested. This stub can therefore return colliders whose real shapes miss the query
            // box, unlike Unity, which tests the oriented box against each collider's actual
            // shape.
            Vector3 ax = orientation * new Vector3(h.x, 0f, 0f);
            Vector3 ay = orientation * new Vector3(0f, h.y, 0f);
            Vector3 az = orientation * new Vector3(0f, 0f, h.z);
            Vector3 ext = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            Vector3 qmin = center - ext;
            Vector3 qmax = center + ext;

            List<Collider> result = new List<Collider>();
            foreach (Collider c in QueryColliders(layerMask))
            {
                Vector3 min, max;
                c.GetWorldBox(out min, out max);
                if (Overlaps(qmin, qmax, min, max))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            Vector3 d = end - start;
            float length = d.magnitude;
            hitInfo = new RaycastHit();
            if (length < Epsilon)
            {
                return false;
            }
            Vector3 dir = d * (1f / length);
            return Cast(start, dir, length, 0f, layerMask, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            Vector3 dir = ray.direction;
            float len = dir.magnitude;
            if (len < Epsilon)
            {
                return false;
            }
            dir = dir * (1f / len);
            RaycastHit hit;
            // Growing every AABB by the radius turns the sphere into a cube. This stub can
            // therefore report hits near box corners where Unity's true sphere sweep would miss.
            return Cast(ray.origin, dir, maxDistance, Mathf.Abs(radius), layerMask, out hit);
        }

        // A ray (unit dir) against every queryable AABB grown by `grow`, within maxDistance.
        // Like Unity, a shape the cast starts inside is not hit.
        private static bool Cast(Vector3 origin, Vector3 dir, float maxDistance, float grow, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float best = float.PositiveInfinity;
            Vector3 g = new Vector3(grow, grow, grow);
            foreach (Collider c in QueryColliders(layerMask))
            {
                Vector3 min, max;
                c.GetWorldBox(out min, out max);
                min = min - g;
                max = max + g;
                float t;
                Vector3 normal;
                if (RayBox(origin, dir, min, max, out t, out normal) && t <= maxDistance && t < best)
                {
                    best = t;
                    found = true;
                    // The normal is always an axis direction of the grown AABB's entered face,
                    // unlike Unity, which gives the surface normal of the collider's real shape.
                    hitInfo.m_Normal = normal;
                }
            }
            return found;
        }

        // Slab test; t = entry distance (>= 0), normal = outward normal of the face entered.
        private static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tHit, out Vector3 normal)
        {
            tHit = 0f;
            normal = Vector3.zero;
            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = Get(o, axis), da = Get(d, axis), mn = Get(min, axis), mx = Get(max, axis);
                if (Mathf.Abs(da) < Epsilon)
                {
                    if (oa < mn || oa > mx)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (mn - oa) / da;
                float t2 = (mx - oa) / da;
                float sign = -1f; // entering through the min face: normal points to -axis
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    enterAxis = axis;
                    enterSign = sign;
                }
                if (t2 < tExit)
                {
                    tExit = t2;
                }
                if (tEnter > tExit)
                {
                    return false;
                }
            }
            if (enterAxis < 0 || tEnter < 0f || tExit < 0f)
            {
                return false; // parallel inside every slab, or the origin is inside the box
            }
            tHit = tEnter;
            normal = enterAxis == 0 ? new Vector3(enterSign, 0f, 0f)
                : enterAxis == 1 ? new Vector3(0f, enterSign, 0f)
                : new Vector3(0f, 0f, enterSign);
            return true;
        }

        private static IEnumerable<Collider> QueryColliders(int layerMask)
        {
            foreach (Collider c in EngineHost.Live<Collider>())
            {
                if (!c.IsUsable())
                {
                    continue;
                }
                int layer = c.gameObject.layer;
                if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0)
                {
                    continue;
                }
                yield return c;
            }
        }

        // ---------- the fixed step ----------

        private struct Entry
        {
            public Collider collider;
            public Rigidbody body;
            public Vector3 min;
            public Vector3 max;
        }

        private static void Step(float dt)
        {
            // (1) integrate bodies.
            List<Rigidbody> bodies = new List<Rigidbody>(EngineHost.Live<Rigidbody>());
            foreach (Rigidbody body in bodies)
            {
                if (body == null || body.gameObject == null || !body.gameObject.activeInHierarchy)
                {
                    if (body != null)
                    {
                        body.ClearPending();
                    }
                    continue;
                }
                body.Step(dt);
            }

            // (2) contacts: pairs that start to overlap this step.
            List<Entry> entries = new List<Entry>();
            foreach (Collider c in EngineHost.Live<Collider>())
            {
                if (!c.IsUsable())
                {
                    continue;
                }
                Entry e = new Entry();
                e.collider = c;
                e.body = c.attachedRigidbody;
                c.GetWorldBox(out e.min, out e.max);
                entries.Add(e);
            }

            HashSet<long> now = new HashSet<long>();
            List<KeyValuePair<Entry, Entry>> started = new List<KeyValuePair<Entry, Entry>>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int j = i + 1; j < entries.Count; j++)
                {
                    Entry b = entries[j];
                    if (a.body == null && b.body == null)
                    {
                        continue;
                    }
                    if (ReferenceEquals(a.body, b.body))
                    {
                        continue;
                    }
                    if (!Overlaps(a.min, a.max, b.min, b.max))
                    {
                        continue;
                    }
                    long key = PairKey(a.collider, b.collider);
                    now.Add(key);
                    if (!overlapping.Contains(key))
                    {
                        started.Add(new KeyValuePair<Entry, Entry>(a, b));
                    }
                }
            }
            // Pairs that stop overlapping are simply dropped here, and pairs that stay overlapping
            // get no further message. This stub sends no OnTriggerStay, OnTriggerExit,
            // OnCollisionStay or OnCollisionExit, unlike Unity, which sends all of these.
            overlapping = now;

            foreach (KeyValuePair<Entry, Entry> pair in started)
            {
                Entry a = pair.Key;
                Entry b = pair.Value;
                if (a.collider.isTrigger || b.collider.isTrigger)
                {
                    SendBoth(a, "OnTriggerEnter", b.collider);
                    SendBoth(b, "OnTriggerEnter", a.collider);
                }
                else
                {
                    SendBoth(a, "OnCollisionEnter", new Collision(b.collider));
                    SendBoth(b, "OnCollisionEnter", new Collision(a.collider));
                }
            }

            // (3) optional plain push-out of dynamic bodies from static solid colliders.
            if (EngineHost.SolidColliders)
            {
                PushOut(entries);
            }
        }

        private static void SendBoth(Entry side, string message, object arg)
        {
            GameObject go = side.collider.gameObject;
            EngineHost.Send(go, message, arg);
            if (side.body != null && side.body.gameObject != go)
            {
                EngineHost.Send(side.body.gameObject, message, arg);
            }
        }

        private static void PushOut(List<Entry> entries)
        {
            foreach (Entry e in entries)
            {
                Rigidbody body = e.body;
                if (body == null || e.collider.isTrigger)
                {
                    continue;
                }
                Vector3 min, max;
                e.collider.GetWorldBox(out min, out max);
                foreach (Entry s in entries)
                {
                    if (s.body != null || s.collider.isTrigger || !Overlaps(min, max, s.min, s.max))
                    {
                        continue;
                    }
                    // Smallest way out, along one axis.
                    int bestAxis = -1;
                    float bestDepth = float.PositiveInfinity;
                    float bestSign = 0f;
                    for (int axis = 0; axis < 3; axis++)
                    {
                        float up = Get(s.max, axis) - Get(min, axis);   // move +axis by this
                        float down = Get(max, axis) - Get(s.min, axis); // move -axis by this
                        if (up < bestDepth)
                        {
                            bestDepth = up;
                            bestAxis = axis;
                            bestSign = 1f;
                        }
                        if (down < bestDepth)
                        {
                            bestDepth = down;
                            bestAxis = axis;
                            bestSign = -1f;
                        }
                    }
                    Vector3 n = bestAxis == 0 ? new Vector3(bestSign, 0f, 0f)
                        : bestAxis == 1 ? new Vector3(0f, bestSign, 0f)
                        : new Vector3(0f, 0f, bestSign);
                    Vector3 shift = n * bestDepth;
                    body.transform.position = body.transform.position + shift;
                    min = min + shift;
                    max = max + shift;
                    float into = Vector3.Dot(body.velocity, n);
                    if (into < 0f)
                    {
                        body.velocity = body.velocity - n * into;
                    }
                }
            }
        }

        // ---------- helpers ----------

        private static long PairKey(Collider a, Collider b)
        {
            long lo = a.id < b.id ? a.id : b.id;
            long hi = a.id < b.id ? b.id : a.id;
            return (hi << 32) | lo;
        }

        // Strict overlap: boxes that only touch do not overlap.
        private static bool Overlaps(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax)
        {
            return amin.x < bmax.x && bmin.x < amax.x
                && amin.y < bmax.y && bmin.y < amax.y
                && amin.z < bmax.z && bmin.z < amax.z;
        }

        private static float Get(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }

    public static partial class EngineHost
    {
        // Names a layer (0..31) for LayerMask.NameToLayer. Layer names survive Reset.
        public static void DefineLayer(int layer, string name)
        {
            if (layer < 0 || layer > 31)
            {
                throw new System.ArgumentOutOfRangeException("layer", "A layer must be in the range 0..31.");
            }
            LayerMask.names[layer] = name;
        }

        // Off by default (plain physics: no collision response). When on, after contacts each step a
        // body's solid colliders are pushed out of static (body-less) solid colliders
        // along the shortest axis, and its velocity into that face is removed, so a body can stand
        // on a floor.
        public static bool SolidColliders { get; set; }
    }
}
