// Stand-in for the Unity engine's 2D physics (plain: bodies move by velocity, forces and gravity each fixed step;
// colliders overlap as axis-aligned boxes from the transform; a dynamic body is pushed out of solid colliders, with friction;
// jointed bodies move together; collision and trigger messages go to both sides when an overlap starts or ends).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public struct LayerMask
    {
        /// <summary>Layer names by number: the engine's built-in ones and the game's own.</summary>
        public static readonly Dictionary<string, int> Names = new Dictionary<string, int>
        { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5, ["Ground"] = 8, ["Player"] = 9, ["Dead Player"] = 10 };
        public static int NameToLayer(string layerName) => Names.TryGetValue(layerName, out var l) ? l : -1;
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f, bounciness;
        public PhysicsMaterial2D() { }
    }

    public class Rigidbody2D : Component
    {
        internal Vector2 vel;
        public Vector2 velocity { get => vel; set { vel = value; WakeUp(); } }
        public float angularVelocity, mass = 1, drag, angularDrag = 0.05f, gravityScale = 1;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;
        public RigidbodySleepMode2D sleepMode = RigidbodySleepMode2D.StartAwake;
        public RigidbodyInterpolation2D interpolation;
        public CollisionDetectionMode2D collisionDetectionMode;
        internal Vector2 force;
        internal float torque, stillTime;
        internal bool asleep;

        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public bool freezeRotation { get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!Dynamic) return;
            if (mode == ForceMode2D.Impulse) vel += f / Mass; else force += f;
            WakeUp();
        }
        public void AddTorque(float t, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!Dynamic) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += t / Mass * Mathf.Rad2Deg; else torque += t;
            WakeUp();
        }
        internal float Mass => mass > 0 ? mass : 1;
        public bool IsAwake() => !asleep;
        public void Sleep() { asleep = true; vel = Vector2.zero; angularVelocity = 0; }
        public void WakeUp() { asleep = false; stillTime = 0; }
        internal bool Dynamic => bodyType == RigidbodyType2D.Dynamic;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody
        {
            get { for (var t = transform; t != null; t = t.parent) { var r = t.GetComponent<Rigidbody2D>(); if (r != null) return r; } return null; }
        }
        protected virtual Vector2 LocalSize => Vector2.one;
        protected virtual Vector2 LocalCenter => offset;
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var size = LocalSize;
                var c = transform.TransformPoint(LocalCenter);
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0));
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public float edgeRadius;
        protected override Vector2 LocalSize => size + Vector2.one * edgeRadius * 2;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool enableCollision;
    }
    public class AnchoredJoint2D : Joint2D { }
    /// <summary>
    /// This hinge has no anchor, motor or limits and only links bodies as any Joint2D does, whereas
    /// Unity's hinge lets the linked bodies turn about the anchor.
    /// </summary>
    public class HingeJoint2D : AnchoredJoint2D
    {
    }

    /// <summary>
    /// This contact point carries no normal, separation or impulse, which Unity's contact point
    /// gives. Collision2D likewise lacks Unity's gameObject and transform.
    /// </summary>
    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        const float Skin = 0.01f;
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>();

        internal static void Reset() { gravity = new Vector2(0, -9.81f); ignored.Clear(); contacts.Clear(); }

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); } else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        static List<Collider2D> Colliders()
        {
            var list = new List<Collider2D>();
            foreach (var g in Engine.SceneObjects())
                if (g.activeInHierarchy) foreach (var c in g.components) if (c is Collider2D col && col.enabled) list.Add(col);
            return list;
        }

        // Penetration depth along the smaller axis (negative = gap), with the push direction for a.
        static bool Overlap(Bounds a, Bounds b, float skin, out Vector2 push)
        {
            float ox = Mathf.Min(a.max.x, b.max.x) - Mathf.Max(a.min.x, b.min.x);
            float oy = Mathf.Min(a.max.y, b.max.y) - Mathf.Max(a.min.y, b.min.y);
            push = Vector2.zero;
            if (ox < -skin || oy < -skin) return false;
            if (ox <= 0 || oy <= 0) return true;
            if (ox < oy) push = new Vector2(a.center.x < b.center.x ? -ox : ox, 0);
            else push = new Vector2(0, a.center.y < b.center.y ? -oy : oy);
            return true;
        }

        internal static void Simulate(float dt)
        {
            if (dt <= 0) return;
            var cols = Colliders();
            var bodies = new List<Rigidbody2D>();
            foreach (var g in Engine.SceneObjects())
                if (g.activeInHierarchy) foreach (var c in g.components) if (c is Rigidbody2D rb && rb.simulated) bodies.Add(rb);

            // Integrate.
            foreach (var rb in bodies)
            {
                if (rb.bodyType == RigidbodyType2D.Static || rb.asleep) continue;
                if (rb.Dynamic)
                {
                    rb.vel += (gravity * rb.gravityScale + rb.force / rb.Mass) * dt;
                    rb.angularVelocity += rb.torque / rb.Mass * Mathf.Rad2Deg * dt;
                    rb.vel *= 1f / (1f + rb.drag * dt);
                    rb.angularVelocity *= 1f / (1f + rb.angularDrag * dt);
                }
                rb.force = Vector2.zero; rb.torque = 0;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) rb.vel.x = 0;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) rb.vel.y = 0;
                if (rb.freezeRotation) rb.angularVelocity = 0;
            }

            // Jointed dynamic bodies move as one: they share their mass-weighted velocity.
            var groups = new Dictionary<Rigidbody2D, Rigidbody2D>();
            Rigidbody2D Root(Rigidbody2D r) { while (groups.TryGetValue(r, out var p) && p != r) r = p; return r; }
            foreach (var rb in bodies) groups[rb] = rb;
            foreach (var rb in bodies)
                foreach (var j in rb.gameObject.GetComponents<Joint2D>())
                    if (j.enabled && j.connectedBody != null && groups.ContainsKey(j.connectedBody) && rb.Dynamic && j.connectedBody.Dynamic)
                        groups[Root(rb)] = Root(j.connectedBody);
            foreach (var grp in bodies.Where(b => b.Dynamic && !b.asleep).GroupBy(Root).Where(g => g.Count() > 1))
            {
                float m = grp.Sum(b => b.Mass);
                var v = grp.Aggregate(Vector2.zero, (s, b) => s + b.velocity * b.Mass) / m;
                foreach (var b in grp) b.vel = v;
            }

            // A moving body goes its own way in world space, parents first: a body under a moving body is not carried along.
            int Depth(Transform t) { int d = 0; for (; t.parent != null; t = t.parent) d++; return d; }
            foreach (var (rb, to) in bodies.Where(b => b.bodyType != RigidbodyType2D.Static && !b.asleep && (b.Dynamic || b.velocity != Vector2.zero || b.angularVelocity != 0))
                .Select(b => (b, b.transform.position + (Vector3)(b.velocity * dt))).OrderBy(m => Depth(m.b.transform)).ToList())
            {
                rb.transform.position = to;
                if (rb.angularVelocity != 0) rb.transform.Rotate(0, 0, rb.angularVelocity * dt);
            }

            // Overlaps: each collider on a body against every other collider.
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            var rel = new Dictionary<(Collider2D, Collider2D), (Vector2 v, Vector2 point)>();
            var seen = new HashSet<(Collider2D, Collider2D)>();
            foreach (var a in cols)
            {
                var ra = a.attachedRigidbody;
                if (ra == null || !ra.simulated) continue;
                foreach (var b in cols)
                {
                    if (a == b || seen.Contains((b, a)) || ignored.Contains((a, b))) continue;
                    var rbB = b.attachedRigidbody;
                    if (rbB == ra || (rbB != null && !rbB.simulated)) continue;
                    if (rbB != null && Linked(ra, rbB)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !ra.Dynamic && (rbB == null || !rbB.Dynamic)) continue;
                    if (!Overlap(a.bounds, b.bounds, trigger ? 0 : Skin, out var push)) continue;
                    seen.Add((a, b));
                    var va = ra.velocity; var vb = rbB != null ? rbB.velocity : Vector2.zero;
                    if (!trigger)
                    {
                        if (ra.Dynamic && (rbB == null || !rbB.Dynamic)) Resolve(ra, push, b);
                        else if (!ra.Dynamic && rbB != null && rbB.Dynamic) Resolve(rbB, -push, a);
                        else if (ra.Dynamic && rbB.Dynamic) { Resolve(ra, push / 2, b); Resolve(rbB, -push / 2, a); }
                    }
                    var ab = a.bounds; var bb = b.bounds;
                    var point = new Vector2((Mathf.Max(ab.min.x, bb.min.x) + Mathf.Min(ab.max.x, bb.max.x)) / 2, (Mathf.Max(ab.min.y, bb.min.y) + Mathf.Min(ab.max.y, bb.max.y)) / 2);
                    now[(a, b)] = trigger;
                    rel[(a, b)] = (va - vb, point);
                }
            }

            // Sleep.
            foreach (var rb in bodies)
            {
                if (!rb.Dynamic || rb.asleep || rb.sleepMode == RigidbodySleepMode2D.NeverSleep) continue;
                rb.stillTime = rb.velocity.magnitude < 0.05f && Mathf.Abs(rb.angularVelocity) < 2f ? rb.stillTime + dt : 0;
                if (rb.stillTime >= 0.5f) rb.Sleep();
            }

            // Only Enter and Exit messages are sent. Unity also sends OnCollisionStay2D and
            // OnTriggerStay2D on each step that a contact lasts.
            var old = contacts;
            contacts = now;
            foreach (var kv in now)
                if (!old.ContainsKey(kv.Key) && !old.ContainsKey((kv.Key.Item2, kv.Key.Item1)))
                    Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, true, rel[kv.Key]);
            // A pair is dropped with no Exit message when either collider has been destroyed; a
            // merely disabled collider still gets one. Unity by default sends the Exit callback
            // when a collider is disabled or destroyed.
            foreach (var kv in old)
                if (!now.ContainsKey(kv.Key) && !now.ContainsKey((kv.Key.Item2, kv.Key.Item1)) && kv.Key.Item1 && kv.Key.Item2)
                    Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, false, (Vector2.zero, Vector2.zero));
        }

        // Bodies joined by an enabled joint, or parts of the same body hierarchy (a ragdoll), do not collide.
        static bool Linked(Rigidbody2D a, Rigidbody2D b)
        {
            foreach (var j in a.gameObject.GetComponents<Joint2D>()) if (j.enabled && j.connectedBody == b && !j.enableCollision) return true;
            foreach (var j in b.gameObject.GetComponents<Joint2D>()) if (j.enabled && j.connectedBody == a && !j.enableCollision) return true;
            // The same-hierarchy rule is this stub's own and applies only when neither body sits
            // on the root transform. Unity lets separate bodies in one hierarchy collide unless a
            // joint or IgnoreCollision keeps them apart.
            return a.transform.root == b.transform.root && a.transform.root != a.transform && a.transform.root != b.transform;
        }

        static void Resolve(Rigidbody2D rb, Vector2 push, Collider2D other)
        {
            rb.transform.position += (Vector3)push;
            // Only the other collider's material counts here, giving friction 0.4 and no bounce
            // when it has none. Unity combines the materials of both colliders.
            float bounce = other.sharedMaterial != null ? other.sharedMaterial.bounciness : 0;
            float friction = other.sharedMaterial != null ? other.sharedMaterial.friction : 0.4f;
            float v = rb.vel.y;
            if (push.x != 0 && Mathf.Sign(rb.velocity.x) != Mathf.Sign(push.x)) rb.vel.x = -rb.vel.x * bounce;
            if (push.y != 0 && Mathf.Sign(rb.velocity.y) != Mathf.Sign(push.y)) rb.vel.y = -rb.vel.y * bounce;
            // Friction on a body resting on the collider (held up against its gravity): the sliding speed drops by the
            // friction times the speed the contact took off.
            if (push.y * gravity.y * rb.gravityScale < 0) rb.vel.x = Mathf.MoveTowards(rb.vel.x, 0, friction * Mathf.Abs(v - rb.vel.y));
        }

        static void Notify(Collider2D a, Collider2D b, bool trigger, bool enter, (Vector2 v, Vector2 point) info)
        {
            string msg = (trigger ? "OnTrigger" : "OnCollision") + (enter ? "Enter2D" : "Exit2D");
            foreach (var (self, other, sign) in new[] { (a, b, 1f), (b, a, -1f) })
            {
                if (!self || !other) continue;
                object arg = trigger ? other : (object)new Collision2D
                {
                    collider = other, otherCollider = self, rigidbody = other.attachedRigidbody, otherRigidbody = self.attachedRigidbody,
                    relativeVelocity = info.v * sign,
                    contacts = new[] { new ContactPoint2D { point = info.point, collider = other, otherCollider = self } }
                };
                var targets = new List<GameObject> { self.gameObject };
                var body = self.attachedRigidbody;
                if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
                foreach (var g in targets)
                    if (g && g.activeInHierarchy)
                        foreach (var mb in g.components.OfType<MonoBehaviour>().ToList()) if (mb) Engine.Send(mb, msg, arg);
            }
        }
    }
}
