// Stand-in for the Unity engine (UnityEngine): 2D physics as plain geometry. Boxes (turned about z
// for slopes), circles and capsules (as boxes) answer ray, circle and box-cast queries; bodies move
// by their velocity; overlapping pairs send the trigger and collision messages. No gravity and no
// collision response: there is no physics solver. Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly List<string> names = new List<string>
            { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground", "Player", "Enemy" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string layerName)
        {
            int i = names.IndexOf(layerName);
            // An unknown name is appended to the stub's list and gets the next free index, unlike
            // Unity, where NameToLayer returns -1 for a name that has no layer.
            if (i < 0) { names.Add(layerName); i = names.Count - 1; }
            return i;
        }
        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness;
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public RigidbodyType2D bodyType;
        public RigidbodyConstraints2D constraints;
        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }
        /// <summary>
        /// The transform is set at once here; in Unity, MovePosition on a body takes effect during
        /// the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position) => transform.position = new Vector3(position.x, position.y, transform.position.z);
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force)
        {
            Vector2 f = transform.rotation * (Vector3)relativeForce;
            // Mass is not used, unlike Unity, where a force or impulse changes velocity by its
            // size divided by the body's mass.
            velocity += mode == ForceMode2D.Impulse ? f : f * Time.fixedDeltaTime;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        public Bounds bounds { get { Shape s = Shape; Vector2 e = s.Extents; return new Bounds(new Vector3(s.c.x, s.c.y, transform.position.z), new Vector3(e.x * 2, e.y * 2, 0)); } }
        internal abstract Shape Shape { get; }
        internal Vector2 Center => transform.TransformPoint(offset);

        /// <summary>True while this collider touches or overlaps one on the given layers.</summary>
        public bool IsTouchingLayers(int layerMask = -1) =>
            isActiveAndEnabled && Physics2D.Colliders(layerMask).Any(o => o != this && o.gameObject != gameObject && Shape.Overlap(o.Shape, -0.02f, out _, out _));
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Shape Shape
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Shape.Box(Center, new Vector2(Math.Abs(s.x) * size.x / 2, Math.Abs(s.y) * size.y / 2), transform.rotation.ZAngle);
            }
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);
        internal override Shape Shape
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // The capsule is a box of the full size with no rotation, unlike Unity, where the
                // ends are rounded and the shape turns with the transform.
                return Shape.Box(Center, new Vector2(Math.Abs(s.x) * size.x / 2, Math.Abs(s.y) * size.y / 2), 0);
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Shape Shape
        {
            get { Vector3 s = transform.lossyScale; return Shape.Circle(Center, radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y))); }
        }
    }

    /// <summary>A box with half sizes h turned by an angle, or a circle of radius r, at c.</summary>
    internal struct Shape
    {
        internal Vector2 c, h;
        internal float r, cos, sin;
        internal bool circle;

        internal static Shape Box(Vector2 c, Vector2 h, float degrees)
        {
            double a = degrees * Mathf.Deg2Rad;
            return new Shape { c = c, h = h, cos = (float)Math.Cos(a), sin = (float)Math.Sin(a) };
        }
        internal static Shape Circle(Vector2 c, float r) => new Shape { c = c, r = r, circle = true, cos = 1 };

        internal Vector2 Extents => circle ? new Vector2(r, r)
            : new Vector2(Math.Abs(cos) * h.x + Math.Abs(sin) * h.y, Math.Abs(sin) * h.x + Math.Abs(cos) * h.y);
        internal Vector2 ToLocal(Vector2 p) { Vector2 d = p - c; return new Vector2(d.x * cos + d.y * sin, -d.x * sin + d.y * cos); }
        internal Vector2 ToWorldDir(Vector2 d) => new Vector2(d.x * cos - d.y * sin, d.x * sin + d.y * cos);

        internal bool Contains(Vector2 p)
        {
            if (circle) return (p - c).sqrMagnitude < r * r - 1e-9f;
            Vector2 l = ToLocal(p);
            return Math.Abs(l.x) < h.x - 1e-6f && Math.Abs(l.y) < h.y - 1e-6f;
        }

        /// <summary>Where a ray from o along unit d enters this shape, with the surface normal.</summary>
        internal bool Ray(Vector2 o, Vector2 d, out float t, out Vector2 normal)
        {
            t = 0; normal = Vector2.zero;
            if (circle)
            {
                Vector2 m = o - c;
                float b = Vector2.Dot(m, d), k = m.sqrMagnitude - r * r, disc = b * b - k;
                if (disc < 0) return false;
                t = -b - (float)Math.Sqrt(disc);
                if (t < 0) return false;
                normal = (o + d * t - c).normalized;
                return true;
            }
            Vector2 lo = ToLocal(o), ld = new Vector2(d.x * cos + d.y * sin, -d.x * sin + d.y * cos);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector2 n = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float p = axis == 0 ? lo.x : lo.y, v = axis == 0 ? ld.x : ld.y, half = axis == 0 ? h.x : h.y;
                if (Math.Abs(v) < 1e-9f) { if (Math.Abs(p) > half) return false; continue; }
                float t1 = (-half - p) / v, t2 = (half - p) / v;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tmin) { tmin = near; n = axis == 0 ? new Vector2(-Math.Sign(v), 0) : new Vector2(0, -Math.Sign(v)); }
                tmax = Math.Min(tmax, far);
            }
            if (tmin > tmax || tmin < -1e-6f) return false;
            t = Math.Max(0, tmin);
            normal = ToWorldDir(n);
            return true;
        }

        /// <summary>Whether the shapes overlap by more than slack; normal points from other to this.</summary>
        internal bool Overlap(Shape o, float slack, out Vector2 normal, out Vector2 point)
        {
            if (circle && o.circle)
            {
                Vector2 d = c - o.c;
                normal = d.sqrMagnitude > 0 ? d.normalized : Vector2.up;
                point = o.c + normal * o.r;
                return r + o.r - d.magnitude > slack;
            }
            if (circle || o.circle)
            {
                Shape box = circle ? o : this, round = circle ? this : o;
                Vector2 l = box.ToLocal(round.c);
                Vector2 q = new Vector2(Mathf.Clamp(l.x, -box.h.x, box.h.x), Mathf.Clamp(l.y, -box.h.y, box.h.y));
                Vector2 n;
                float depth;
                if (q == l)
                {
                    float px = box.h.x - Math.Abs(l.x), py = box.h.y - Math.Abs(l.y);
                    n = px < py ? new Vector2(Mathf.Sign(l.x), 0) : new Vector2(0, Mathf.Sign(l.y));
                    depth = round.r + Math.Min(px, py);
                }
                else { n = (l - q).normalized; depth = round.r - (l - q).magnitude; }
                point = box.c + box.ToWorldDir(q);
                normal = box.ToWorldDir(n) * (circle ? 1 : -1);
                return depth > slack;
            }
            // two boxes: separating axes of both
            normal = Vector2.up;
            float best = float.PositiveInfinity;
            Vector2[] axes = { ToWorldDir(Vector2.right), ToWorldDir(Vector2.up), o.ToWorldDir(Vector2.right), o.ToWorldDir(Vector2.up) };
            foreach (Vector2 a in axes)
            {
                float ra = Radius(a), rb = o.Radius(a), dist = Vector2.Dot(c - o.c, a);
                float depth = ra + rb - Math.Abs(dist);
                if (depth < best) { best = depth; normal = dist >= 0 ? a : -a; }
            }
            Vector2 lc = o.ToLocal(c);
            point = o.c + o.ToWorldDir(new Vector2(Mathf.Clamp(lc.x, -o.h.x, o.h.x), Mathf.Clamp(lc.y, -o.h.y, o.h.y)));
            return best > slack;
        }

        private float Radius(Vector2 axis) =>
            Math.Abs(Vector2.Dot(ToWorldDir(Vector2.right), axis)) * h.x + Math.Abs(Vector2.Dot(ToWorldDir(Vector2.up), axis)) * h.y;
    }

    public struct RaycastHit2D
    {
        public Vector2 point, normal;
        public float distance;
        public Collider2D collider;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactPoint2D
    {
        public Vector2 point, normal;
    }

    public class Collision2D
    {
        internal ContactPoint2D[] contacts = new ContactPoint2D[0];
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
        public int contactCount => contacts.Length;
        public int GetContacts(ContactPoint2D[] into)
        {
            int n = Math.Min(into.Length, contacts.Length);
            Array.Copy(contacts, into, n);
            return n;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        private static Dictionary<(int, int), (Collider2D a, Collider2D b)> touching = new Dictionary<(int, int), (Collider2D, Collider2D)>();
        private static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();

        internal static void Reset() { touching.Clear(); ignored.Clear(); }

        /// <summary>The layer collision matrix of the project's settings: such pairs never touch.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignored.Add((layer1, layer2)); ignored.Add((layer2, layer1)); }
            else { ignored.Remove((layer1, layer2)); ignored.Remove((layer2, layer1)); }
        }

        internal static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Engine.Live<Collider2D>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        /// <summary>Every collider on the ray, nearest first; rays starting inside a collider skip it.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 d = direction.normalized;
            if (d == Vector2.zero) return new RaycastHit2D[0];
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                Shape s = c.Shape;
                if (s.Contains(origin) || !s.Ray(origin, d, out float t, out Vector2 n) || t > distance) continue;
                hits.Add(new RaycastHit2D { collider = c, distance = t, point = origin + d * t, normal = n });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Shape circle = Shape.Circle(point, radius);
            return Colliders(layerMask).Where(c => circle.Overlap(c.Shape, 0f, out _, out _)).ToArray();
        }

        /// <summary>Sweeps an upright box of the given size; the angle is not used by the game. A collider the
        /// box overlaps where it starts is hit at distance 0, as Unity's casts do by default.</summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 d = direction.normalized;
            RaycastHit2D best = default;
            foreach (Collider2D c in Colliders(layerMask))
            {
                Vector2 e = c.Shape.Extents;
                // Each collider is widened by its bounding-box extents, so circles and turned
                // boxes are swept as upright boxes, unlike Unity, which sweeps against the real
                // shape.
                Shape grown = Shape.Box(c.Shape.c, new Vector2(e.x + size.x / 2, e.y + size.y / 2), 0);
                float t = 0f;
                Vector2 n = -d;
                if (!grown.Contains(origin) && (!grown.Ray(origin, d, out t, out n) || t > distance)) continue;
                if (best.collider == null || t < best.distance)
                    best = new RaycastHit2D { collider = c, distance = t, point = origin + d * t, normal = n };
            }
            return best;
        }

        /// <summary>One fixed step: bodies move by their velocity, then contacts send their messages.</summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D rb in Engine.Live<Rigidbody2D>())
            {
                if (rb.bodyType == RigidbodyType2D.Static) continue;
                // Only velocity moves bodies; there is no gravity, unlike Unity, where a dynamic
                // body also falls by its gravity scale.
                rb.transform.position += (Vector3)(rb.velocity * dt);
                if (!rb.freezeRotation && rb.angularVelocity != 0)
                    rb.transform.rotation = Transform.Normal(Quaternion.AngleAxis(rb.angularVelocity * dt, Vector3.forward) * rb.transform.rotation);
            }
            Collider2D[] all = Colliders(AllLayers).ToArray();
            Shape[] shapes = all.Select(c => c.Shape).ToArray();
            Rigidbody2D[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            var now = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D, Vector2, Vector2)>();
            var stayed = new List<(Collider2D, Collider2D, Vector2, Vector2)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if (a.gameObject == b.gameObject || ignored.Contains((a.gameObject.layer, b.gameObject.layer))) continue;
                    Rigidbody2D ra = bodies[i], rb = bodies[j];
                    // Two kinematic bodies still exchange collision messages here, unlike Unity,
                    // where by default kinematic pairs report only triggers.
                    if (ra == null && rb == null || ra != null && ra == rb) continue;
                    if (!shapes[i].Overlap(shapes[j], 1e-5f, out Vector2 n, out Vector2 p)) continue;
                    var key = (Math.Min(a.id, b.id), Math.Max(a.id, b.id));
                    now[key] = (a, b);
                    (touching.ContainsKey(key) ? stayed : entered).Add((a, b, n, p));
                }
            var exited = touching.Where(t => !now.ContainsKey(t.Key)).Select(t => t.Value).ToList();
            touching = now;
            foreach (var (a, b, n, p) in entered) Send(a, b, n, p, "Enter");
            foreach (var (a, b, n, p) in stayed) Send(a, b, n, p, "Stay");
            foreach (var (a, b) in exited) Send(a, b, Vector2.zero, Vector2.zero, "Exit");
        }

        private static void Send(Collider2D a, Collider2D b, Vector2 normal, Vector2 point, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            Deliver(a, b, trigger, normal, point, phase);
            Deliver(b, a, trigger, -normal, point, phase);
        }

        private static void Deliver(Collider2D self, Collider2D other, bool trigger, Vector2 normal, Vector2 point, string phase)
        {
            if (!self.gameObject.activeInHierarchy) return;
            object arg = trigger ? (object)other
                : new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { point = point, normal = normal } } };
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            var receivers = new List<GameObject> { self.gameObject };
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) receivers.Add(body.gameObject);
            foreach (GameObject go in receivers)
                foreach (Component c in go.comps.ToArray())
                    if (c is MonoBehaviour && !c.destroyed && c.awoken && go.activeInHierarchy) Engine.Call(c, message, arg, true);
        }
    }
}
