// Stand-in for UnityEngine (legacy PhysX module): rigidbodies moved by their velocity each fixed step, sphere and
// box colliders, overlap and ray queries, and trigger/collision messages. No contact response (bodies pass through).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public sealed class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_UseGravity = true, m_IsKinematic;
        [SerializeField] private RigidbodyConstraints m_Constraints;
        [NonSerialized] private Vector3 m_Velocity, m_AngularVelocity;
        [NonSerialized] private Vector3? m_MoveTo;

        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        /// <summary>Radians per second.</summary>
        public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }
        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-7f); }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
        /// <summary>
        /// Reads and writes the transform directly here. In Unity, setting Rigidbody.position moves
        /// the body in the physics scene, and the transform only follows after the next physics
        /// step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>Moves the body to <paramref name="position"/> at the next physics step.</summary>
        public void MovePosition(Vector3 position) => m_MoveTo = position;

        // Forces change the velocity at once; Force and Acceleration act over one fixed step.
        static Vector3 Delta(Vector3 f, ForceMode mode, float mass) => mode switch
        {
            ForceMode.Force => f * (Time.fixedDeltaTime / mass),
            ForceMode.Acceleration => f * Time.fixedDeltaTime,
            ForceMode.Impulse => f / mass,
            _ => f,
        };
        /// <summary>
        /// Unity instead accumulates added forces and applies them during the next simulation step.
        /// There, velocity read straight after AddForce still holds the old value; here it already
        /// includes the push.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!m_IsKinematic) m_Velocity += Delta(force, mode, m_Mass); }
        /// <summary>The inertia is taken as the mass about every axis.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!m_IsKinematic) m_AngularVelocity += Delta(torque, mode, m_Mass); }
        /// <summary>A push away from the explosion that falls off linearly to nothing at the radius (radius 0: no falloff).</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 d = position - (explosionPosition - Vector3.up * upwardsModifier);
            float dist = Vector3.Distance(position, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
            AddForce((d.sqrMagnitude > 0f ? d.normalized : Vector3.up) * f, mode);
        }

        internal void Step(float dt)
        {
            if (m_MoveTo.HasValue) { transform.position = m_MoveTo.Value; m_MoveTo = null; }
            if (m_IsKinematic) return;
            if (m_UseGravity) m_Velocity += Physics.gravity * dt;
            var c = m_Constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) m_Velocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) m_Velocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) m_Velocity.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) m_AngularVelocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) m_AngularVelocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) m_AngularVelocity.z = 0f;
            if (m_Velocity != Vector3.zero) transform.position += m_Velocity * dt;
            float w = m_AngularVelocity.magnitude;
            // Angular velocity is integrated as it stands, with no angular drag, no upper limit
            // and no sleeping. A Unity rigidbody by default has an angular drag of 0.05 and a
            // maxAngularVelocity of 7 radians per second, and it goes to sleep when nearly at
            // rest.
            if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity / w) * transform.rotation;
        }
    }

    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true, m_IsTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal bool Live => m_Enabled && this != null && gameObject.activeInHierarchy;
        internal float MaxScale { get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        internal abstract Vector3 WorldCenter { get; }
        internal abstract float BoundRadius { get; } // of a sphere around WorldCenter holding the shape
        /// <summary>Point of this shape nearest to p (p itself when inside).</summary>
        internal abstract Vector3 Closest(Vector3 p);
        internal abstract bool Ray(Ray ray, out float distance, out Vector3 normal);
    }

    public sealed class SphereCollider : Collider
    {
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private Vector3 m_Center;
        public float radius { get => m_Radius; set => m_Radius = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        internal float WorldRadius => m_Radius * MaxScale;
        internal override Vector3 WorldCenter => transform.TransformPoint(m_Center);
        internal override float BoundRadius => WorldRadius;
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = WorldCenter, d = p - c; float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }
        internal override bool Ray(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter, oc = ray.origin - c; float r = WorldRadius;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            distance = 0f; normal = default;
            if (q <= 0f || disc < 0f) return false; // a ray starting inside does not hit
            distance = -b - Mathf.Sqrt(disc);
            if (distance < 0f) return false;
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;
        [SerializeField] private Vector3 m_Center;
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        internal override Vector3 WorldCenter => transform.TransformPoint(m_Center);
        internal override float BoundRadius => Half.magnitude;
        internal Quaternion Rotation => transform.rotation;
        internal Vector3 Half { get { var s = transform.lossyScale; return new Vector3(Mathf.Abs(m_Size.x * s.x), Mathf.Abs(m_Size.y * s.y), Mathf.Abs(m_Size.z * s.z)) * 0.5f; } }
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 h = Half, l = Quaternion.Inverse(Rotation) * (p - WorldCenter);
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return WorldCenter + Rotation * l;
        }
        internal override bool Ray(Ray ray, out float distance, out Vector3 normal)
        {
            var inv = Quaternion.Inverse(Rotation);
            Vector3 o = inv * (ray.origin - WorldCenter), d = inv * ray.direction, h = Half;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity; int axis = -1;
            distance = 0f; normal = default;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < -h[i] || o[i] > h[i]) return false; continue; }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMin < 0f || axis < 0) return false; // starts inside or box behind
            var n = Vector3.zero; n[axis] = d[axis] > 0f ? -1f : 1f;
            distance = tMin; normal = Rotation * n;
            return true;
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
        /// <summary>Impulse that stops the approach along the contact normal (no bounce).</summary>
        public Vector3 impulse { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static bool InMask(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;
        static List<Collider> LiveColliders() => StandIn.Engine.Live<Collider>().Where(c => c.Live).ToList();

        /// <summary>Enabled colliders (triggers too) of active objects that touch the sphere, in creation order.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            LiveColliders().Where(c => InMask(c, layerMask) && (c.Closest(position) - position).sqrMagnitude <= radius * radius).ToArray();

        /// <summary>Nearest hit along the ray; colliders the ray starts inside are not hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default; bool any = false;
            foreach (var c in LiveColliders())
            {
                if (!InMask(c, layerMask) || !c.Ray(ray, out float d, out Vector3 n) || d > maxDistance || (any && d >= hitInfo.distance)) continue;
                hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c }; any = true;
            }
            return any;
        }

        internal static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa) return (b.Closest(sa.WorldCenter) - sa.WorldCenter).sqrMagnitude <= sa.WorldRadius * sa.WorldRadius;
            if (b is SphereCollider) return Overlap(b, a);
            return BoxesOverlap((BoxCollider)a, (BoxCollider)b);
        }

        // Separating-axis test for two oriented boxes.
        static bool BoxesOverlap(BoxCollider a, BoxCollider b)
        {
            Quaternion ra = a.Rotation, rb = b.Rotation;
            Vector3[] ax = { ra * Vector3.right, ra * Vector3.up, ra * Vector3.forward }, bx = { rb * Vector3.right, rb * Vector3.up, rb * Vector3.forward };
            Vector3 ha = a.Half, hb = b.Half, t = b.WorldCenter - a.WorldCenter;
            var axes = new List<Vector3>(ax.Concat(bx));
            foreach (var u in ax) foreach (var v in bx) { var x = Vector3.Cross(u, v); if (x.sqrMagnitude > 1e-8f) axes.Add(x.normalized); }
            foreach (var L in axes)
            {
                float pa = 0f, pb = 0f;
                for (int i = 0; i < 3; i++) { pa += ha[i] * Mathf.Abs(Vector3.Dot(ax[i], L)); pb += hb[i] * Mathf.Abs(Vector3.Dot(bx[i], L)); }
                if (Mathf.Abs(Vector3.Dot(t, L)) > pa + pb) return false;
            }
            return true;
        }

        readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider A, B; public readonly bool Trigger;
            public Pair(Collider a, Collider b, bool trigger) { A = a; B = b; Trigger = trigger; }
            public bool Equals(Pair o) => ReferenceEquals(A, o.A) && ReferenceEquals(B, o.B);
            public override bool Equals(object o) => o is Pair p && Equals(p);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(A) * 31 + RuntimeHelpers.GetHashCode(B);
        }
        static HashSet<Pair> s_Touching = new HashSet<Pair>();

        [StandIn.ModuleInit]
        static void Init()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            s_Touching = new HashSet<Pair>();
            StandIn.Engine.FixedStep += Step;
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var rb in StandIn.Engine.Live<Rigidbody>().ToList()) if (rb != null && rb.gameObject.activeInHierarchy) rb.Step(dt);

            // Pairs in creation order; a message needs a rigidbody on one side (a moving one for collisions).
            var cs = LiveColliders(); var bodies = cs.Select(c => c.attachedRigidbody).ToList();
            var centers = cs.Select(c => c.WorldCenter).ToList(); var bounds = cs.Select(c => c.BoundRadius).ToList();
            var now = new HashSet<Pair>(); var events = new List<(Pair, string)>();
            // Layers are not checked for contacts here, so objects on any two layers can touch.
            // Unity skips pairs whose layers are set not to collide, through the layer collision
            // matrix or Physics.IgnoreLayerCollision.
            for (int i = 0; i < cs.Count; i++)
                for (int j = i + 1; j < cs.Count; j++)
                {
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra == null && rb == null || ra != null && ReferenceEquals(ra, rb)) continue;
                    bool trigger = cs[i].isTrigger || cs[j].isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    float reach = bounds[i] + bounds[j];
                    if ((centers[i] - centers[j]).sqrMagnitude > reach * reach || !Overlap(cs[i], cs[j])) continue;
                    var p = new Pair(cs[i], cs[j], trigger); now.Add(p);
                    events.Add((p, s_Touching.Contains(p) ? "Stay" : "Enter"));
                }
            // Separated pairs get Exit; a pair that ended because a collider was disabled or destroyed gets none.
            foreach (var p in s_Touching) if (!now.Contains(p) && p.A.Live && p.B.Live) events.Add((p, "Exit"));
            s_Touching = now;
            foreach (var (p, phase) in events) Send(p, phase);
        }

        static void Send(Pair p, string phase)
        {
            if (p.Trigger) { Notify(p.A, "OnTrigger" + phase, p.B); Notify(p.B, "OnTrigger" + phase, p.A); return; }
            Rigidbody ra = p.A.attachedRigidbody, rb = p.B.attachedRigidbody;
            Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero;
            Vector3 n = p.A.WorldCenter - p.B.WorldCenter; n = n.sqrMagnitude > 0f ? n.normalized : Vector3.up; // from B to A
            float ia = ra != null && !ra.isKinematic ? 1f / ra.mass : 0f, ib = rb != null && !rb.isKinematic ? 1f / rb.mass : 0f;
            float vn = Vector3.Dot(va - vb, n), j = vn < 0f && ia + ib > 0f ? -vn / (ia + ib) : 0f;
            // Unity's Collision also carries contact points, which this stub does not produce.
            // Code can read only the collider, bodies, impulse and relative velocity.
            Notify(p.A, "OnCollision" + phase, new Collision { collider = p.B, impulse = n * j, relativeVelocity = vb - va });
            Notify(p.B, "OnCollision" + phase, new Collision { collider = p.A, impulse = -n * j, relativeVelocity = va - vb });
        }

        // To the collider's object, and to its rigidbody's object when that is another one.
        static void Notify(Collider self, string message, object arg)
        {
            if (self == null) return;
            var go = self.gameObject; StandIn.Engine.SendMessage(go, message, arg);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != go) StandIn.Engine.SendMessage(body.gameObject, message, arg);
        }
    }
}
