// Stand-in for the Unity engine's physics: box and sphere colliders as axis-aligned boxes (scaled
// by lossyScale, rotation ignored), rigidbodies, the layer collision matrix, enter messages for new
// overlaps, Raycast and SphereCastAll. Nothing is moved by forces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger;
        public Vector3 center = Vector3.zero;
        internal virtual Vector3 HalfSize => Vector3.zero;
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale, h = Vector3.Scale(HalfSize, s);
                return new Bounds(transform.position + Vector3.Scale(center, s), new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z)) * 2f);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 HalfSize => size * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// The radius is scaled per axis by lossyScale, so a non-uniform scale gives a box that is
        /// not a cube; Unity sizes a sphere collider by its largest scale axis.
        /// </summary>
        internal override Vector3 HalfSize => Vector3.one * radius;
    }

    public class Rigidbody : Component
    {
        bool m_Sleeping;
        public void Sleep() => m_Sleeping = true;
        public void WakeUp() => m_Sleeping = false;
        public bool IsSleeping() => m_Sleeping;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
        public GameObject gameObject => collider.gameObject;
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        /// <summary>The host's part: names a layer, as the project's tag manager would.</summary>
        public static void Define(int layer, string layerName) => s_Names[layer] = layerName;
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
    }

    public static class Physics
    {
        static readonly HashSet<int> s_Ignored = new HashSet<int>();
        static HashSet<Tuple<Collider, Collider>> s_Touching = new HashSet<Tuple<Collider, Collider>>();

        static int LayerPair(int layer1, int layer2) => Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) s_Ignored.Add(LayerPair(layer1, layer2)); else s_Ignored.Remove(LayerPair(layer1, layer2));
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_Ignored.Contains(LayerPair(layer1, layer2));

        internal static void Reset() => s_Touching.Clear();

        static List<Collider> Colliders(int mask = -1) => GameObject.All
            .Where(g => g.activeInHierarchy && (mask & 1 << g.layer) != 0)
            .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToList();

        internal static void Step()
        {
            var all = Colliders();
            var touching = new HashSet<Tuple<Collider, Collider>>();
            var entered = new List<Tuple<Collider, Collider>>();
            foreach (var a in all.Where(c => c.GetComponent<Rigidbody>() != null))
                foreach (var b in all)
                {
                    if (a == b || a.gameObject == b.gameObject || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    bool bodyB = b.GetComponent<Rigidbody>() != null;
                    var pair = bodyB && b.GetHashCode() < a.GetHashCode() ? Tuple.Create(b, a) : Tuple.Create(a, b);
                    if (touching.Contains(pair) || !a.bounds.Intersects(b.bounds)) continue;
                    touching.Add(pair);
                    if (!s_Touching.Contains(pair)) entered.Add(pair);
                }
            s_Touching = touching;
            foreach (var pair in entered)
            {
                if (!pair.Item1 || !pair.Item2 || !pair.Item1.gameObject.activeInHierarchy || !pair.Item2.gameObject.activeInHierarchy) continue;
                if (pair.Item1.isTrigger || pair.Item2.isTrigger)
                {
                    Tell(pair.Item1, "OnTriggerEnter", pair.Item2);
                    Tell(pair.Item2, "OnTriggerEnter", pair.Item1);
                }
                else
                {
                    Tell(pair.Item1, "OnCollisionEnter", MakeCollision(pair.Item1, pair.Item2));
                    Tell(pair.Item2, "OnCollisionEnter", MakeCollision(pair.Item2, pair.Item1));
                }
            }
        }

        /// <summary>
        /// Behaviours that are disabled or not yet started get nothing here, while Unity also
        /// delivers collision and trigger messages to disabled MonoBehaviours.
        /// </summary>
        static void Tell(Collider receiver, string message, object arg)
        {
            foreach (var b in receiver.gameObject.components.OfType<MonoBehaviour>().ToList())
                if (b.started && b.isActiveAndEnabled) EngineLoop.Send(b, message, arg);
        }

        static Collision MakeCollision(Collider receiver, Collider other)
        {
            Bounds r = receiver.bounds, o = other.bounds;
            Vector3 min = Vector3.Max(r.min, o.min), max = Vector3.Min(r.max, o.max), depth = max - min;
            int axis = depth.x <= depth.y && depth.x <= depth.z ? 0 : depth.y <= depth.z ? 1 : 2;
            Vector3 normal = Vector3.zero;
            normal[axis] = r.center[axis] >= o.center[axis] ? 1f : -1f;
            return new Collision { collider = other, contacts = new[] { new ContactPoint { point = (min + max) * 0.5f, normal = normal } } };
        }

        /// <summary>
        /// A ray that starts inside a box counts as a hit at distance 0 here, whereas Unity's
        /// Raycast does not report a collider the ray starts inside.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Colliders(layerMask).Any(c => Hit(c.bounds, origin, direction.normalized, maxDistance, out _));

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                b.size += Vector3.one * radius * 2f;
                if (Hit(b, origin, direction.normalized, maxDistance, out float distance))
                    hits.Add(new RaycastHit { collider = c, distance = distance, point = origin + direction.normalized * distance });
            }
            return hits.ToArray();
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask) =>
            SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask);

        static bool Hit(Bounds b, Vector3 origin, Vector3 dir, float maxDistance, out float distance)
        {
            float tMin = 0f, tMax = maxDistance;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-8f)
                {
                    if (origin[i] < b.min[i] || origin[i] > b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }
    }
}
