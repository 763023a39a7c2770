// Stand-in for Unity's physics: colliders as world-aligned boxes, spheres and capsules,
// layer-masked queries, trigger messages, Rigidbody with gravity and CharacterController.Move
// with the floor at y = 0. Unity itself can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1 }

    public struct RaycastHit
    {
        public Collider collider;
        public Transform transform => collider?.transform;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal bool Live => enabled && !_destroyed && gameObject.activeInHierarchy;
        internal abstract (Vector3 min, Vector3 max) Bounds { get; }
        /// <summary>Spheres that cover the shape; boxes give none and are tested by their bounds.</summary>
        internal virtual IEnumerable<(Vector3 c, float r)> Spheres => Array.Empty<(Vector3, float)>();

        internal bool Overlaps(Vector3 p, float r)
        {
            var spheres = Spheres.ToList();
            if (spheres.Count == 0)
            {
                var (min, max) = Bounds;
                var q = Vector3.Max(min, Vector3.Min(max, p));
                return (q - p).sqrMagnitude <= r * r;
            }
            return spheres.Any(s => (s.c - p).sqrMagnitude <= (s.r + r) * (s.r + r));
        }

        internal bool Overlaps(Collider other)
        {
            var mine = Spheres.ToList();
            if (mine.Count > 0) return mine.Any(s => other.Overlaps(s.c, s.r));
            if (other.Spheres.Any()) return other.Overlaps(this);
            var (a0, a1) = Bounds;
            var (b0, b1) = other.Bounds;
            return a0.x <= b1.x && b0.x <= a1.x && a0.y <= b1.y && b0.y <= a1.y && a0.z <= b1.z && b0.z <= a1.z;
        }

        protected static float MaxAbs(Vector3 s) => Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));

        protected (Vector3 min, Vector3 max) SphereBounds() =>
            (Spheres.Select(s => s.c - Vector3.one * s.r).Aggregate(Vector3.Min), Spheres.Select(s => s.c + Vector3.one * s.r).Aggregate(Vector3.Max));

        protected IEnumerable<(Vector3, float)> Capsule(Vector3 center, float radius, float height)
        {
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z)), half = Math.Max(height * Math.Abs(s.y) / 2f - r, 0f);
            var c = transform.TransformPoint(center);
            // A character controller stays upright whatever its rotation.
            var up = this is CharacterController ? Vector3.up : transform.rotation * Vector3.up;
            int n = half > 0 ? Math.Max(2, (int)Math.Ceiling(2 * half / Math.Max(r, 0.1f)) + 1) : 1;
            for (int i = 0; i < n; i++)
                yield return (c + up * (n == 1 ? 0 : -half + 2 * half * i / (n - 1)), r);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override (Vector3 min, Vector3 max) Bounds
        {
            get
            {
                // The result is the world-aligned box around the rotated box, so a rotated box
                // covers more space than in Unity, which tests the oriented box.
                var rotation = transform.rotation;
                var half = Vector3.Scale(transform.lossyScale, size) / 2f;
                var c = transform.TransformPoint(center);
                Vector3 x = rotation * new Vector3(half.x, 0, 0), y = rotation * new Vector3(0, half.y, 0), z = rotation * new Vector3(0, 0, half.z);
                var e = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
                return (c - e, c + e);
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override IEnumerable<(Vector3, float)> Spheres => new[] { (transform.TransformPoint(center), radius * MaxAbs(transform.lossyScale)) };
        internal override (Vector3 min, Vector3 max) Bounds => SphereBounds();
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>
        /// Always lies along the local y axis and is covered by a row of spheres, unlike Unity's
        /// capsule with its direction setting.
        /// </summary>
        internal override IEnumerable<(Vector3, float)> Spheres => Capsule(center, radius, height);
        internal override (Vector3 min, Vector3 max) Bounds => SphereBounds();
    }

    public class CharacterController : Collider
    {
        private const float StepOffset = 0.3f;
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public bool isGrounded { get; private set; }

        internal override IEnumerable<(Vector3, float)> Spheres => Capsule(center, radius, height);
        internal override (Vector3 min, Vector3 max) Bounds => SphereBounds();

        /// <summary>Slides along walls (colliders that rise above the step offset) and stands on y = 0.</summary>
        public void Move(Vector3 motion)
        {
            var start = transform.position;
            var flat = new Vector3(motion.x, 0, motion.z);
            foreach (var step in new[] { flat, new Vector3(flat.x, 0, 0), new Vector3(0, 0, flat.z) })
            {
                if (step == Vector3.zero || Blocked(start + step)) continue;
                start += step;
                break;
            }
            start.y += motion.y;
            isGrounded = start.y <= 0f;
            if (isGrounded) start.y = 0f;
            transform.position = start;
        }

        private bool Blocked(Vector3 at)
        {
            var old = transform.position;
            transform.position = at + Vector3.up * StepOffset;
            var (min, max) = Bounds;
            bool blocked = Physics.Live().Any(c =>
            {
                if (c.isTrigger || c == this) return false;
                var (cMin, cMax) = c.Bounds;
                return cMax.y > at.y + StepOffset && cMin.x <= max.x && min.x <= cMax.x && cMin.y <= max.y && min.y <= cMax.y &&
                       cMin.z <= max.z && min.z <= cMax.z && c.GetComponentInParent<CharacterController>() != this && Overlaps(c);
            });
            transform.position = old;
            return blocked;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        /// <summary>
        /// There is no mass, so Force adds force × fixedDeltaTime as if the mass were 1, unlike
        /// Unity, which divides by mass; Acceleration and VelocityChange do not exist here.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += force * (mode == ForceMode.Impulse ? 1f : Time.fixedDeltaTime);

        public void AddTorque(Vector3 torque) => angularVelocity += torque * Time.fixedDeltaTime;

        internal void Step(float dt)
        {
            if (isKinematic) return;
            velocity += Physics.gravity * dt;
            var p = transform.position + velocity * dt;
            if (p.y < 0f) { p.y = 0f; velocity = new Vector3(velocity.x * 0.8f, 0f, velocity.z * 0.8f); angularVelocity *= 0.8f; }
            transform.position = p;
            if (angularVelocity.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        private static HashSet<(Collider, Collider)> _touching = new();

        internal static IEnumerable<Collider> Live() => Host.Components.OfType<Collider>().Where(c => c.Live);
        private static IEnumerable<Collider> Live(int mask) => Live().Where(c => ((1 << c.gameObject.layer) & mask) != 0);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int n = 0;
            foreach (var c in Live(layerMask))
            {
                if (n == results.Length) break;
                if (c.Overlaps(position, radius)) results[n++] = c;
            }
            return n;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => Live(layerMask).Any(c => c.Overlaps(position, radius));

        /// <summary>
        /// A collider that holds the origin counts as a hit because near starts at 0, unlike Unity,
        /// which does not detect colliders the ray starts inside.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(origin, 0f, direction, maxDistance, layerMask).Any();

        /// <summary>
        /// Hits carry only the collider, with no point, normal or distance, unlike Unity.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(origin, radius, direction, maxDistance, layerMask).ToArray();

        // The ray against each collider's bounds grown by the radius (slab test).
        private static IEnumerable<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            var d = direction.normalized;
            foreach (var c in Live(layerMask))
            {
                var (min, max) = c.Bounds;
                min -= Vector3.one * radius;
                max += Vector3.one * radius;
                float near = 0f, far = maxDistance;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z, v = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                    float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z, hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                    if (Math.Abs(v) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / v, t2 = (hi - o) / v;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    miss = near > far;
                }
                if (!miss) yield return new RaycastHit { collider = c };
            }
        }

        /// <summary>Moves bodies, then sends OnTriggerEnter to both sides of each new trigger contact.</summary>
        internal static void Step(float dt)
        {
            foreach (var body in Host.Components.OfType<Rigidbody>().Where(b => !b._destroyed && b.gameObject.activeInHierarchy).ToList())
                body.Step(dt);

            var live = Live().ToList();
            var bodies = live.Where(c => c is CharacterController || c.GetComponentInParent<Rigidbody>() != null).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var trigger in live.Where(c => c.isTrigger))
                foreach (var body in bodies)
                    if (body != trigger && body.gameObject != trigger.gameObject && trigger.Overlaps(body))
                        now.Add((trigger, body));
            // Only OnTriggerEnter is sent; Unity also sends OnTriggerStay and OnTriggerExit, and
            // OnCollisionEnter for solid contacts.
            foreach (var (trigger, body) in now.Where(p => !_touching.Contains(p)).ToList())
            {
                Send(trigger, body);
                Send(body, trigger);
            }
            _touching = now;
        }

        private static void Send(Collider to, Collider other)
        {
            if (to._destroyed || !to.gameObject.activeInHierarchy) return;
            foreach (var mb in to.gameObject.GetComponents<MonoBehaviour>())
                Host.Call(mb, "OnTriggerEnter", other);
        }
    }
}
