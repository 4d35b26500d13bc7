// Stand-in for the Unity engine's physics: colliders as world boxes, rigidbodies, raycasts, collision and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyConstraints { None = 0, FreezeRotationY = 32 }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The collider's world axis-aligned box; false when it has no shape.</summary>
        internal virtual bool Shape(out Bounds b) { b = default; return false; }

        /// <summary>The axis-aligned box around a local box seen through the transform.</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Matrix4x4 m = t.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                b.Encapsulate(m.MultiplyPoint3x4(center + Vector3.Scale(corner, size)));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        /// <summary>
        /// A rotated or sheared box collides here as the larger world-axis box around its eight
        /// corners, whereas Unity's BoxCollider keeps its own orientation.
        /// </summary>
        internal override bool Shape(out Bounds b) { b = WorldBox(transform, center, size); return true; }
    }

    /// <summary>Collides as the box around its mesh; without vertices it collides with nothing.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override bool Shape(out Bounds b)
        {
            b = default;
            if (sharedMesh == null || sharedMesh.vertices.Length == 0) return false;
            Bounds m = sharedMesh.bounds;
            b = WorldBox(transform, m.center, m.size);
            return true;
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// The simulation here changes velocity only through gravity and the push-out, with no
        /// mass, drag or angular motion, and never reads centerOfMass or constraints, all of which
        /// Unity's Rigidbody applies.
        /// </summary>
        public Vector3 velocity, centerOfMass;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    /// <summary>What a behaviour is told about the other side of a collision.</summary>
    public class Collision
    {
        public Collider collider;
        public Rigidbody rigidbody;
        public ContactPoint[] contacts;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        const float ContactOffset = 0.01f;

        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore) ignoredLayers.Add(key); else ignoredLayers.Remove(key);
        }

        static List<T> InScene<T>()
        {
            var list = new List<T>();
            foreach (GameObject r in EngineLoop.roots.ToArray()) list.AddRange(r.GetComponentsInChildren<T>());
            return list;
        }

        static List<Collider> Colliders() => InScene<Collider>().FindAll(c => c.enabled && c.Shape(out _));

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray, out _, maxDistance, layerMask);

        /// <summary>The nearest collider box on the mask that the ray enters within maxDistance (not one it starts in).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool hit = false;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                c.Shape(out Bounds b);
                if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance || hit && d >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d };
                hit = true;
            }
            return hit;
        }

        /// <summary>
        /// One fixed step: bodies move by their velocity (plus gravity); a body sunk into a solid collider without a
        /// moving body of its own is pushed back out to touching; then touching pairs that start or stop
        /// touching are told OnCollisionEnter/Exit, or OnTriggerEnter/Exit if either is a trigger.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (Rigidbody rb in InScene<Rigidbody>())
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * step;
                rb.transform.position += rb.velocity * step;
            }

            List<Collider> all = Colliders();
            var now = new Dictionary<(Collider, Collider), bool>();
            foreach (Collider a in all)
            {
                Rigidbody ra = a.attachedRigidbody;
                if (ra == null) continue;
                foreach (Collider b in all)
                {
                    Rigidbody rb = b.attachedRigidbody;
                    if (b == a || rb == ra || now.ContainsKey((b, a))) continue;
                    int la = a.gameObject.layer, lb = b.gameObject.layer;
                    if (ignoredLayers.Contains((Math.Min(la, lb), Math.Max(la, lb)))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool dynamic = !ra.isKinematic || rb != null && !rb.isKinematic;
                    if (!trigger && !dynamic) continue;
                    // Only a non-kinematic body against a collider with no moving body is pushed
                    // out; two non-kinematic bodies sink into each other here and only get contact
                    // messages, where Unity would push them apart.
                    if (!trigger && !ra.isKinematic && (rb == null || rb.isKinematic)) PushOut(ra, a, b);
                    a.Shape(out Bounds ba);
                    b.Shape(out Bounds bb);
                    ba.extents += Vector3.one * ContactOffset;
                    if (ba.Intersects(bb)) now[(a, b)] = trigger;
                }
            }

            var old = contacts;
            contacts = now;
            foreach (var p in now)
                if (!old.ContainsKey(p.Key)) Tell(p.Key.Item1, p.Key.Item2, p.Value, "Enter");
            foreach (var p in old)
                if (!now.ContainsKey(p.Key) && p.Key.Item1 != null && p.Key.Item2 != null) Tell(p.Key.Item1, p.Key.Item2, p.Value, "Exit");
        }

        /// <summary>Moves the body out of the other box along the axis of least overlap, and stops it going back in.</summary>
        static void PushOut(Rigidbody body, Collider mine, Collider other)
        {
            mine.Shape(out Bounds a);
            other.Shape(out Bounds b);
            int axis = -1;
            float depth = 0;
            for (int i = 0; i < 3; i++)
            {
                float down = b.max[i] - a.min[i], up = a.max[i] - b.min[i];
                if (down <= 0 || up <= 0) return;
                float d = down < up ? down : -up;
                if (axis < 0 || Math.Abs(d) < Math.Abs(depth)) { axis = i; depth = d; }
            }
            Vector3 move = Vector3.zero;
            move[axis] = depth;
            body.transform.position += move;
            Vector3 v = body.velocity;
            if (v[axis] * depth < 0) { v[axis] = 0; body.velocity = v; }
        }

        static void Tell(Collider a, Collider b, bool trigger, string phase)
        {
            if (trigger)
            {
                Send(a, "OnTrigger" + phase, b);
                Send(b, "OnTrigger" + phase, a);
                return;
            }
            Send(a, "OnCollision" + phase, Hit(a, b));
            Send(b, "OnCollision" + phase, Hit(b, a));
        }

        static Collision Hit(Collider self, Collider other)
        {
            self.Shape(out Bounds a);
            other.Shape(out Bounds b);
            // The single contact point is the centre of the overlap of the two boxes, not a point
            // on the touching surfaces as Unity reports.
            Vector3 point = (Vector3.Max(a.min, b.min) + Vector3.Min(a.max, b.max)) * 0.5f;
            return new Collision
            {
                collider = other,
                rigidbody = other.attachedRigidbody,
                contacts = new[] { new ContactPoint { point = point } },
            };
        }

        /// <summary>The message goes to the collider's object and to its rigidbody's object.</summary>
        static void Send(Collider c, string message, object arg)
        {
            c.gameObject.SendMessage(message, arg);
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) rb.gameObject.SendMessage(message, arg);
        }
    }
}
