// Stand-in for the game engine (Unity), written for this project: box colliders as world boxes, trigger
// enter/exit messages and ray casts against the boxes; no bodies, no forces.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, which sends trigger messages only when at least one of the two objects has a
    /// Rigidbody, this stub pairs any trigger with any overlapping collider on another object.
    /// </summary>
    public class Collider : Component
    {
        public bool isTrigger;

        internal bool takesPart => !destroyed && go.running;

        // The world box (axis aligned) this collider occupies.
        internal virtual void worldBox(out Vector3 min, out Vector3 max) { min = max = transform.position; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // The box around the 8 corners moved through the transform.
        internal override void worldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 pos = transform.position, scale = transform.lossyScale;
            Quaternion rot = transform.rotation;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                var corner = center + Vector3.Scale(size, new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
                var p = pos + rot * Vector3.Scale(scale, corner);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public struct LayerMask
    {
        public static int NameToLayer(string name) => Host.layers.TryGetValue(name, out int i) ? i : -1;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly Dictionary<long, (Collider a, Collider b)> pairs = new Dictionary<long, (Collider, Collider)>();

        // Pairs of colliders overlapping (touching faces do not count) where at least one is a trigger;
        // a new pair gets OnTriggerEnter, a pair that no longer overlaps OnTriggerExit, on every script of
        // both objects. A pair with a collider gone (inactive, destroyed) is dropped silently.
        internal static void updateTriggers()
        {
            var live = new List<(Collider c, Vector3 min, Vector3 max)>();
            foreach (var c in Host.colliders)
                if (c.takesPart)
                {
                    c.worldBox(out var min, out var max);
                    live.Add((c, min, max));
                }
            var now = new Dictionary<long, (Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (!live[i].c.isTrigger) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    var (a, b) = (live[i], live[j]);
                    if ((b.c.isTrigger && j <= i) || ReferenceEquals(a.c.go, b.c.go)) continue;
                    if (a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y
                        && a.min.z < b.max.z && b.min.z < a.max.z)
                        now[key(a.c, b.c)] = (a.c, b.c);
                }
            }
            var old = new Dictionary<long, (Collider a, Collider b)>(pairs);
            pairs.Clear();
            foreach (var p in now)
            {
                pairs[p.Key] = p.Value;
                if (!old.ContainsKey(p.Key)) notify(p.Value.Item1, p.Value.Item2, Host.Msg.OnTriggerEnter);
            }
            foreach (var o in old)
                if (!now.ContainsKey(o.Key) && o.Value.a.takesPart && o.Value.b.takesPart)
                    notify(o.Value.a, o.Value.b, Host.Msg.OnTriggerExit);
        }

        static long key(Collider a, Collider b) => a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;

        static void notify(Collider a, Collider b, Host.Msg msg)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
                if (self.takesPart && other.takesPart)
                    foreach (var c in self.go.components.ToArray())
                        if (c is MonoBehaviour m && !m.destroyed) Host.send(m, msg, other);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float best = maxDistance;
            Vector3 o = ray.origin, d = ray.direction.normalized;
            foreach (var c in Host.colliders)
            {
                if (!c.takesPart || (layerMask & (1 << c.go.layer)) == 0) continue;
                // The ray is tested against the axis-aligned box around the collider, so a rotated
                // BoxCollider is hit over a larger area than in Unity, which tests the rotated box
                // itself.
                c.worldBox(out var min, out var max);
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                bool miss = false;
                for (int k = 0; k < 3 && !miss; k++)
                {
                    float ok = k == 0 ? o.x : k == 1 ? o.y : o.z, dk = k == 0 ? d.x : k == 1 ? d.y : d.z;
                    float lo = k == 0 ? min.x : k == 1 ? min.y : min.z, hi = k == 0 ? max.x : k == 1 ? max.y : max.z;
                    if (Math.Abs(dk) < 1e-9f) { miss = ok < lo || ok > hi; continue; }
                    float t1 = (lo - ok) / dk, t2 = (hi - ok) / dk;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    miss = near > far;
                }
                // As in the engine, a ray starting inside a box does not hit it.
                if (miss || near < 0 || near > best) continue;
                best = near;
                hitInfo = new RaycastHit { point = o + d * near, collider = c };
            }
            return hitInfo.collider != null;
        }
    }
}
