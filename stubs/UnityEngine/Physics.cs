// Engine stand-in (UnityEngine): physics on the Jitter2 engine: Rigidbody, box colliders, raycasts, the layer collision matrix, collision and trigger messages.
using System;
using System.Collections.Generic;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using JBody = Jitter2.Dynamics.RigidBody;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    // Unity's bits: position X/Y/Z 2/4/8, rotation X/Y/Z 16/32/64.
    public enum RigidbodyConstraints { None = 0, FreezePositionY = 4, FreezeRotation = 112, FreezeAll = 126 }

    // The pose is the transform's: writing either moves the body, and the body's motion moves the transform after each
    // step. Velocities live here between steps; forces change them at once (ForceMode.Force and Acceleration over one
    // fixed step).
    public class Rigidbody : Component
    {
        [NonSerialized] internal JBody body;
        [NonSerialized] internal Vector3 syncPos, syncCom, vPre, vPrev;
        [NonSerialized] internal Quaternion syncRot;
        [NonSerialized] internal float syncMass, thin;
        Vector3 m_Velocity, m_AngularVelocity;
        bool m_Kinematic;
        public Vector3 linearVelocity { get => m_Velocity; set { if (!m_Kinematic) m_Velocity = value; } }
        public Vector3 angularVelocity { get => m_AngularVelocity; set { if (!m_Kinematic) m_AngularVelocity = Limit(value); } }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        // Setting it drops the body's velocity.
        public bool isKinematic { get => m_Kinematic; set { m_Kinematic = value; if (value) m_Velocity = m_AngularVelocity = Vector3.zero; } }
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 centerOfMass { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get => transform.position; set { transform.position = value; Physics.Place(this); } }
        public Quaternion rotation { get => transform.rotation; set { transform.rotation = value; Physics.Place(this); } }
        public void MoveRotation(Quaternion rot) => rotation = rot;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_Kinematic) return;
            float dt = Time.fixedDeltaTime;
            m_Velocity += mode == ForceMode.Force ? force * (dt / mass) : mode == ForceMode.Acceleration ? force * dt
                : mode == ForceMode.Impulse ? force / mass : force;
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(rotation * force, mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (m_Kinematic) return;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) torque *= Time.fixedDeltaTime;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                // Through the inverse inertia of the body's colliders (in its own axes) scaled to its mass.
                if (body == null && Physics.dirty) Physics.Sync();
                torque = body == null ? torque / mass : Physics.V(JVector.Transform(Physics.J(torque), body.InverseInertia));
            }
            angularVelocity = m_AngularVelocity + rotation * torque;
        }
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddRelativeTorque(Quaternion.Inverse(rotation) * torque, mode);

        Vector3 Limit(Vector3 w) => w.magnitude > maxAngularVelocity ? w.normalized * maxAngularVelocity : w;

        // Before a step: the state the scripts gave, damping as v / (1 + d * dt).
        internal void Push(float dt)
        {
            MotionType type = m_Kinematic ? MotionType.Kinematic : MotionType.Dynamic;
            if (body.MotionType != type) body.MotionType = type;
            body.AffectedByGravity = useGravity;
            float ld = Math.Max(0f, linearDamping) * dt, ad = Math.Max(0f, angularDamping) * dt;
            body.Damping = (ld / (1f + ld), ad / (1f + ad));
            MotionAxes axes = MotionAxes.All & ~(MotionAxes)((int)constraints >> 1);
            if (body.AllowedMotion != axes) body.AllowedMotion = axes;
            // Continuous detection (Jitter's speculative contacts, which take the bounce away) only for a body that moves
            // more than half its thinnest collider in a step.
            bool ccd = !m_Kinematic && m_Velocity.magnitude * dt > 0.5f * thin;
            if (body.EnableCcd != ccd) body.EnableCcd = ccd;
            vPrev = vPre;
            vPre = m_Velocity;
            body.Velocity = Physics.J(m_Velocity);
            body.AngularVelocity = Physics.J(m_AngularVelocity = Limit(m_AngularVelocity));
        }

        // After a step: the body's motion moves the transform.
        internal void Pull()
        {
            if (m_Kinematic) return;
            Quaternion q = Physics.Q(body.Orientation);
            transform.rotation = q;
            transform.position = Physics.V(body.Position) - q * centerOfMass;
            syncPos = transform.position;
            syncRot = transform.rotation;
            m_Velocity = Physics.V(body.Velocity);
            m_AngularVelocity = Limit(Physics.V(body.AngularVelocity));
        }
    }

    public class PhysicsMaterial : Object { public float dynamicFriction { get; set; } = 0.6f; public float bounciness { get; set; } }

    // A collider with a Rigidbody on its object or above it is a shape of that body; any other is a static body of its own.
    public class Collider : Component
    {
        [NonSerialized] internal int id;
        [NonSerialized] internal Rigidbody owner;
        [NonSerialized] internal JBody body;
        [NonSerialized] internal RigidBodyShape shape;
        [NonSerialized] internal Vector3 shapePos, shapeSize, syncPos;
        [NonSerialized] internal Quaternion shapeRot, syncRot;
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set { m_Enabled = value; Physics.dirty = true; } }
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        internal virtual Vector3 Size => Vector3.one;
        internal virtual Vector3 Center => Vector3.zero;
        internal bool live => !destroyed && m_Enabled && go.activeInHierarchy;
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override Vector3 Size => size;
        internal override Vector3 Center => center;
    }
    // A box of its object's scale.
    public class MeshCollider : Collider { }

    public struct RaycastHit
    {
        internal Rigidbody body;
        public float distance { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider collider { get; set; }
        // The Rigidbody's transform when the collider has one.
        public Transform transform => body != null ? body.transform : collider != null ? collider.transform : null;
    }
    public struct ContactPoint { public Vector3 point { get; set; } public Vector3 normal { get; set; } }
    // What a receiver of OnCollisionEnter learns about the other side; the normal points towards the receiver.
    public class Collision
    {
        internal Rigidbody body;
        public GameObject gameObject => body != null ? body.gameObject : collider != null ? collider.gameObject : null;
        public Transform transform => gameObject != null ? gameObject.transform : null;
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; }
        public Vector3 relativeVelocity { get; set; }
    }

    /// <summary>
    /// One Jitter world, stepped by Engine.Frame once per fixed step after the FixedUpdates (Simulate); Engine.Reset
    /// clears it. Sync brings it up to date with the scene: bodies of active objects, shapes of enabled colliders, and
    /// transforms written since the last step (teleports). Project setting: IgnoreLayerCollision, set by the host.
    /// </summary>
    public static class Physics
    {
        static readonly int[] ignored = new int[32];
        // Unity's layer collision matrix: colliders on these layers never touch (nor fire triggers).
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignored[layer1] |= 1 << layer2; ignored[layer2] |= 1 << layer1; }
            else { ignored[layer1] &= ~(1 << layer2); ignored[layer2] &= ~(1 << layer1); }
        }
        static bool Touches(Collider a, Collider b) => (ignored[a.gameObject.layer] >> b.gameObject.layer & 1) == 0;

        // Raycasts bring the world up to date first when objects, colliders or bodies came, went or changed state.
        internal static bool dirty;
        static World world;
        static int lastId;
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly Dictionary<ulong, Collider> byShape = new Dictionary<ulong, Collider>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>(), triggers = new HashSet<(Collider, Collider)>();
        const float ContactOffset = 0.02f;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        // Triggers and the collider the ray starts inside are not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            hitInfo = default;
            if (world == null || dirty) Sync();
            Vector3 d = direction.normalized;
            if (d == Vector3.zero || !(maxDistance > 0f)) return false;
            bool Pre(IDynamicTreeProxy p) => p is RigidBodyShape s && byShape.TryGetValue(s.ShapeId, out Collider c) && !c.isTrigger && (layerMask >> c.gameObject.layer & 1) != 0;
            if (!world.DynamicTree.RayCast(J(origin), J(d), Math.Min(maxDistance, float.MaxValue), Pre, r => r.Lambda > 0f, out IDynamicTreeProxy hit, out JVector n, out float lambda))
                return false;
            Collider col = byShape[((RigidBodyShape)hit).ShapeId];
            hitInfo = new RaycastHit { body = col.owner, collider = col, distance = lambda, point = origin + d * lambda, normal = V(n) };
            return true;
        }

        internal static void Register(Component c)
        {
            if (c is Collider col) { col.id = ++lastId; colliders.Add(col); }
            else bodies.Add((Rigidbody)c);
            dirty = true;
        }

        internal static void Clear()
        {
            world?.Clear();
            colliders.Clear();
            bodies.Clear();
            byShape.Clear();
            touching.Clear();
            triggers.Clear();
            dirty = false;
        }

        // A step: the scene's changes in, the step, the motion out, then the messages.
        internal static void Simulate(float dt)
        {
            Sync();
            foreach (Rigidbody rb in bodies) if (rb.body != null) rb.Push(dt);
            world.Step(dt, false);
            foreach (Rigidbody rb in bodies) if (rb.body != null) rb.Pull();
            Contacts();
            Triggers();
        }

        internal static void Sync()
        {
            dirty = false;
            if (world == null)
            {
                world = new World { Gravity = new JVector(0f, -9.81f, 0f), AllowDeactivation = false, BroadPhaseFilter = new LayerFilter() };
                world.PreSubStep += _ => Combine();
            }
            colliders.RemoveAll(c => c.destroyed && c.shape == null);
            foreach (Rigidbody rb in bodies)
            {
                bool live = !rb.destroyed && rb.gameObject.activeInHierarchy;
                if (!live && rb.body != null) { world.Remove(rb.body); rb.body = null; }
                if (live && rb.body == null)
                {
                    rb.body = world.CreateRigidBody();
                    rb.syncMass = 0f;
                    Place(rb);
                }
            }
            bodies.RemoveAll(rb => rb.destroyed);
            foreach (Rigidbody rb in bodies) rb.thin = float.MaxValue;
            foreach (Collider c in colliders)
            {
                bool live = c.live;
                Rigidbody owner = live ? c.GetComponentInParent<Rigidbody>() : null;
                Vector3 size = Vector3.zero, pos = Vector3.zero;
                Quaternion rot = Quaternion.identity;
                if (live)
                {
                    Transform t = c.transform;
                    Vector3 scale = t.lossyScale;
                    size = Abs(Vector3.Scale(c.Size, scale));
                    pos = Vector3.Scale(c.Center, scale);
                    if (!(owner is null) && owner.gameObject != c.gameObject)
                    {
                        Quaternion inv = Quaternion.Inverse(owner.transform.rotation);
                        rot = (inv * t.rotation).normalized;
                        pos = inv * (t.position - owner.transform.position) + rot * pos;
                    }
                    if (!(owner is null))
                    {
                        pos -= owner.centerOfMass;
                        if (!c.isTrigger) owner.thin = Math.Min(owner.thin, Math.Min(size.x, Math.Min(size.y, size.z)));
                    }
                }
                if (c.shape != null && (!live || !ReferenceEquals(owner, c.owner) || (!(owner is null) && owner.body != c.body)
                    || pos != c.shapePos || size != c.shapeSize || Quaternion.Dot(rot, c.shapeRot) < 0.9999999f))
                    Detach(c);
                if (!live || c.shape != null) continue;
                c.owner = owner;
                c.shapePos = pos;
                c.shapeSize = size;
                c.shapeRot = rot;
                c.shape = new TransformedShape(new BoxShape(Math.Max(size.x, 1e-3f), Math.Max(size.y, 1e-3f), Math.Max(size.z, 1e-3f)),
                    J(pos), JMatrix.CreateFromQuaternion(J(rot)));
                byShape[c.shape.ShapeId] = c;
                if (owner is null)
                {
                    c.body = world.CreateRigidBody();
                    c.body.AddShape(c.shape);
                    c.body.MotionType = MotionType.Static;
                    c.syncPos = c.transform.position;
                    c.syncRot = c.transform.rotation;
                    c.body.Position = J(c.syncPos);
                    c.body.Orientation = J(c.syncRot);
                }
                else
                {
                    c.body = owner.body;
                    c.body.AddShape(c.shape, MassInertiaUpdateMode.Preserve);
                    owner.syncMass = 0f;
                }
            }
            foreach (Rigidbody rb in bodies)
            {
                if (rb.body == null) continue;
                if (rb.syncMass != rb.mass) SetMass(rb);
                if (rb.transform.position != rb.syncPos || rb.centerOfMass != rb.syncCom || Quaternion.Dot(rb.transform.rotation, rb.syncRot) < 0.9999999f)
                    Place(rb);
                PhysicsMaterial m = null;
                foreach (Collider c in rb.GetComponentsInChildren<Collider>()) if (c.owner == rb && !c.isTrigger && c.sharedMaterial != null) { m = c.sharedMaterial; break; }
                Surface(rb.body, m);
            }
            foreach (Collider c in colliders)
            {
                if (c.shape == null || !(c.owner is null)) continue;
                Vector3 p = c.transform.position;
                Quaternion q = c.transform.rotation;
                if (p != c.syncPos || Quaternion.Dot(q, c.syncRot) < 0.9999999f)
                {
                    c.body.Position = J(c.syncPos = p);
                    c.body.Orientation = J(c.syncRot = q);
                }
                Surface(c.body, c.sharedMaterial);
            }
        }

        // The inertia of the solid colliders (as in Unity, triggers weigh nothing), scaled to the body's mass.
        static void SetMass(Rigidbody rb)
        {
            float mass = Math.Max(rb.mass, 1e-6f), total = 0f;
            JSymmetricMatrix inertia = JSymmetricMatrix.Zero;
            foreach (RigidBodyShape s in rb.body.Shapes)
            {
                if (byShape[s.ShapeId].isTrigger) continue;
                s.CalculateMassInertia(out JSymmetricMatrix i, out _, out float m);
                inertia += i;
                total += m;
            }
            if (total > 0f) rb.body.SetMassInertia(inertia * (mass / total), mass);
            else rb.body.SetMassInertia(mass);
            rb.syncMass = rb.mass;
        }

        static void Detach(Collider c)
        {
            byShape.Remove(c.shape.ShapeId);
            if (c.owner is null) world.Remove(c.body);
            else if (c.owner.body == c.body) { c.body.RemoveShape(c.shape, MassInertiaUpdateMode.Preserve); c.owner.syncMass = 0f; }
            c.shape = null;
            c.body = null;
            c.owner = null;
        }

        // Unity's defaults without a material: friction 0.6, no bounce. Unity combines two materials by their average;
        // Jitter takes the larger value when a contact begins, so Combine gives every contact, the ones the step has just
        // found included, the averages before it is solved (a body keeps half its bounciness: the sum is the average).
        static void Combine()
        {
            foreach (ref ContactData d in world.RawData.ActiveContacts)
                if (byShape.TryGetValue(d.Key.Key1, out Collider a) && byShape.TryGetValue(d.Key.Key2, out Collider b))
                {
                    d.Friction = (a.body.Friction + b.body.Friction) * 0.5f;
                    d.Restitution = a.body.Restitution + b.body.Restitution;
                }
        }

        static void Surface(JBody b, PhysicsMaterial m)
        {
            float f = m != null ? Math.Max(0f, m.dynamicFriction) : 0.6f, e = m != null ? Mathf.Clamp01(m.bounciness) * 0.5f : 0f;
            if (b.Friction != f) b.Friction = f;
            if (b.Restitution != e) b.Restitution = e;
        }

        // Moves a body to its transform's pose (its centre of mass is the body's origin).
        internal static void Place(Rigidbody rb)
        {
            if (rb.body == null) return;
            rb.syncPos = rb.transform.position;
            rb.syncRot = rb.transform.rotation;
            rb.syncCom = rb.centerOfMass;
            rb.body.Position = J(rb.syncPos + rb.syncRot * rb.syncCom);
            rb.body.Orientation = J(rb.syncRot);
        }

        // OnCollisionEnter once for each pair that comes within the contact offset (a pair ends at twice that distance).
        static readonly List<(Collider, Collider)> candidates = new List<(Collider, Collider)>();
        static void Contacts()
        {
            candidates.Clear();
            foreach (ref ContactData d in world.RawData.ActiveContacts)
                if (byShape.TryGetValue(d.Key.Key1, out Collider a) && byShape.TryGetValue(d.Key.Key2, out Collider b)) candidates.Add(Pair(a, b));
            candidates.AddRange(touching);
            foreach ((Collider a, Collider b) p in candidates)
            {
                Collider a = p.a, b = p.b;
                bool was = touching.Contains(p);
                if (a.shape == null || b.shape == null || !a.live || !b.live) { touching.Remove(p); continue; }
                RigidBodyShape sa = a.shape, sb = b.shape;
                JBody ba = a.body, bb = b.body;
                NarrowPhase.Collision(sa, sb, ba.Orientation, bb.Orientation, ba.Position, bb.Position, out JVector pa, out JVector pb, out JVector n, out float depth);
                if (depth < -(was ? 2f : 1f) * ContactOffset) { touching.Remove(p); continue; }
                if (was) continue;
                touching.Add(p);
                Vector3 point = (V(pa) + V(pb)) * 0.5f, normal = V(n).normalized;
                // The velocities before the step of the first contact: a contact predicted one step ahead (CCD) has
                // already slowed the bodies in the step before.
                Vector3 rel = Velocity(b, false) - Velocity(a, false), relPrev = Velocity(b, true) - Velocity(a, true);
                if (Math.Abs(Vector3.Dot(relPrev, normal)) > Math.Abs(Vector3.Dot(rel, normal))) rel = relPrev;
                Send(a, "OnCollisionEnter", new Collision { collider = b, body = b.owner, relativeVelocity = rel, contacts = new[] { new ContactPoint { point = point, normal = -normal } } });
                Send(b, "OnCollisionEnter", new Collision { collider = a, body = a.owner, relativeVelocity = -rel, contacts = new[] { new ContactPoint { point = point, normal = normal } } });
            }
        }

        static Vector3 Velocity(Collider c, bool previous) => c.owner is null ? Vector3.zero : previous ? c.owner.vPrev : c.owner.vPre;

        // OnTriggerEnter/Stay/Exit for each pair of a trigger and a collider that overlap, at least one of them on a
        // Rigidbody. A pair whose collider went away ends without a message, as in Unity.
        static readonly List<IDynamicTreeProxy> found = new List<IDynamicTreeProxy>();
        static HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();
        static void Triggers()
        {
            overlaps.Clear();
            foreach (Collider t in colliders)
            {
                if (t.shape == null || !t.isTrigger) continue;
                found.Clear();
                JBoundingBox box = t.shape.WorldBoundingBox;
                world.DynamicTree.Query(found, box);
                RigidBodyShape st = t.shape;
                JBody bt = t.body;
                foreach (IDynamicTreeProxy p in found)
                {
                    if (!(p is RigidBodyShape s) || s.RigidBody == bt || !byShape.TryGetValue(s.ShapeId, out Collider c)) continue;
                    if ((t.owner is null && c.owner is null) || !Touches(t, c)) continue;
                    JBody bc = s.RigidBody;
                    if (NarrowPhase.Overlap(st, s, bt.Orientation, bc.Orientation, bt.Position, bc.Position)) overlaps.Add(Pair(t, c));
                }
            }
            foreach ((Collider a, Collider b) p in overlaps)
            {
                string message = triggers.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(p.a, message, p.b);
                Send(p.b, message, p.a);
            }
            foreach ((Collider a, Collider b) p in triggers)
                if (!overlaps.Contains(p) && p.a.live && p.b.live)
                {
                    Send(p.a, "OnTriggerExit", p.b);
                    Send(p.b, "OnTriggerExit", p.a);
                }
            (triggers, overlaps) = (overlaps, triggers);
        }

        // To the scripts on the collider's object and on its Rigidbody's object (disabled ones too, as in Unity).
        static void Send(Collider to, string message, object arg)
        {
            if (to.destroyed) return;
            to.gameObject.SendMessage(message, arg);
            if (!(to.owner is null) && to.owner.gameObject != to.gameObject) to.owner.gameObject.SendMessage(message, arg);
        }

        static (Collider, Collider) Pair(Collider a, Collider b) => a.id < b.id ? (a, b) : (b, a);

        sealed class LayerFilter : IBroadPhaseFilter
        {
            public bool Filter(IDynamicTreeProxy a, IDynamicTreeProxy b) =>
                a is RigidBodyShape sa && b is RigidBodyShape sb && sa.RigidBody != sb.RigidBody
                && byShape.TryGetValue(sa.ShapeId, out Collider ca) && byShape.TryGetValue(sb.ShapeId, out Collider cb)
                && !ca.isTrigger && !cb.isTrigger && Touches(ca, cb);
        }

        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        internal static JVector J(Vector3 v) => new JVector(v.x, v.y, v.z);
        internal static Vector3 V(JVector v) => new Vector3(v.X, v.Y, v.Z);
        internal static JQuaternion J(Quaternion q) => new JQuaternion(q.x, q.y, q.z, q.w);
        internal static Quaternion Q(JQuaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
    }
}
