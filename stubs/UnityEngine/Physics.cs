// Stand-in of the Unity engine (not Unity's code): plain physics. There is no motion integration
// and no gravity: bodies move only when the code or the host sets them. Each step reports new
// overlaps of box colliders (world boxes, rotation ignored) as trigger or collision messages,
// and rays are tested against the same boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ForceMode { VelocityChange = 2 }

    public class PhysicMaterial : Object { }

    public class Rigidbody : Component {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 centerOfMass { get; set; }
        /// <summary>
        /// Here VelocityChange changes velocity at once, even on a kinematic body, and no other
        /// mode exists. Unity applies added forces at the next physics step and leaves kinematic
        /// bodies unmoved.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { if (mode == ForceMode.VelocityChange) velocity += force; }
    }

    public class Collider : Component {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        PhysicMaterial _material;
        // Like Unity's, the material read from a collider is never missing.
        public PhysicMaterial material { get => _material ??= new PhysicMaterial { name = "Default (Instance)" }; set => _material = value; }
        public Rigidbody attachedRigidbody {
            get { for (Transform t = transform; t != null; t = t.parent) if (t.GetComponent<Rigidbody>()) return t.GetComponent<Rigidbody>(); return null; }
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal void Bounds(out Vector3 min, out Vector3 max) {
            Vector3 c = transform.TransformPoint(center), s = Vector3.Scale(size, transform.lossyScale) / 2;
            Vector3 half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            min = c - half;
            max = c + half;
        }
    }

    public struct JointSpring { public float spring, damper; }
    public struct WheelFrictionCurve { public float stiffness; }

    public class WheelCollider : Collider {
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float motorTorque { get; set; }
        public float steerAngle { get; set; }
        public float mass { get; set; } = 20;
        public JointSpring suspensionSpring { get; set; }
        public WheelFrictionCurve sidewaysFriction { get; set; }
        /// <summary>
        /// Here a wheel counts as grounded whenever it is enabled and not destroyed. Unity's
        /// isGrounded is true only while the wheel's suspension touches a collider.
        /// </summary>
        public bool isGrounded => enabled && !destroyed;
        // Revolutions per minute from the body's speed along the wheel's rolling direction.
        public float rpm {
            get {
                Rigidbody body = attachedRigidbody;
                if (body == null) return 0;
                Vector3 rolling = Quaternion.AngleAxis(steerAngle, transform.up) * transform.forward;
                return 60 * Vector3.Dot(body.velocity, rolling) / (2 * Mathf.PI * radius);
            }
        }
        /// <summary>
        /// The pose here is just the wheel's own transform. Unity's pose also includes suspension
        /// travel, steering and the wheel's spin.
        /// </summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat) { pos = transform.position; quat = transform.rotation; }
    }

    public struct ContactPoint { public Vector3 point { get; internal set; } }

    public class Collision {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public struct RaycastHit {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics {
        static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        internal static void Reset() => touching.Clear();

        static BoxCollider[] boxes;
        static int boxesAt = -1;
        static BoxCollider[] Boxes() {
            if (boxesAt != Engine.changes) {
                boxes = Engine.live.SelectMany(g => g.components.OfType<BoxCollider>()).ToArray();
                boxesAt = Engine.changes;
            }
            return boxes.Where(c => c.enabled && !c.destroyed).ToArray();
        }

        static Vector3 Velocity(Collider c) => c.attachedRigidbody?.velocity ?? Vector3.zero;
        static GameObject Receiver(Collider c) => c.attachedRigidbody?.gameObject ?? c.gameObject;

        internal static void Step() {
            BoxCollider[] boxes = Boxes();
            Rigidbody[] bodies = boxes.Select(c => c.attachedRigidbody).ToArray();
            Vector3[] mins = new Vector3[boxes.Length], maxs = new Vector3[boxes.Length];
            for (int i = 0; i < boxes.Length; i++) boxes[i].Bounds(out mins[i], out maxs[i]);
            HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < boxes.Length; i++)
                for (int j = i + 1; j < boxes.Length; j++) {
                    BoxCollider a = boxes[i], b = boxes[j];
                    if (ReferenceEquals(bodies[i], bodies[j])) continue;
                    Vector3 lo = Vector3.Max(mins[i], mins[j]), hi = Vector3.Min(maxs[i], maxs[j]);
                    if (lo.x > hi.x || lo.y > hi.y || lo.z > hi.z) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b))) Enter(a, b, (lo + hi) / 2);
                }
            // Only pairs with a trigger get an exit message here, and no Stay message is ever
            // sent. Unity also sends OnCollisionExit, OnCollisionStay and OnTriggerStay.
            foreach ((BoxCollider a, BoxCollider b) in touching)
                if (!now.Contains((a, b)) && a && b && (a.isTrigger || b.isTrigger)) {
                    Engine.SendTo(Receiver(a), "OnTriggerExit", b);
                    Engine.SendTo(Receiver(b), "OnTriggerExit", a);
                }
            touching = now;
        }

        static void Enter(BoxCollider a, BoxCollider b, Vector3 contact) {
            if (a.isTrigger || b.isTrigger) {
                Engine.SendTo(Receiver(a), "OnTriggerEnter", b);
                if (a && b) Engine.SendTo(Receiver(b), "OnTriggerEnter", a);
                return;
            }
            ContactPoint[] contacts = { new ContactPoint { point = contact } };
            Engine.SendTo(Receiver(a), "OnCollisionEnter", new Collision { collider = b, contacts = contacts, relativeVelocity = Velocity(a) - Velocity(b) });
            if (a && b) Engine.SendTo(Receiver(b), "OnCollisionEnter", new Collision { collider = a, contacts = contacts, relativeVelocity = Velocity(b) - Velocity(a) });
        }

        // The nearest box the ray enters within maxDistance; a box holding the origin is skipped.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            foreach (BoxCollider box in Boxes()) {
                box.Bounds(out Vector3 min, out Vector3 max);
                Vector3 o = ray.origin, d = ray.direction;
                if (o.x >= min.x && o.x <= max.x && o.y >= min.y && o.y <= max.y && o.z >= min.z && o.z <= max.z) continue;
                float near = 0, far = best;
                for (int k = 0; k < 3 && near <= far; k++) {
                    float ok = k == 0 ? o.x : k == 1 ? o.y : o.z, dk = k == 0 ? d.x : k == 1 ? d.y : d.z;
                    float lo = k == 0 ? min.x : k == 1 ? min.y : min.z, hi = k == 0 ? max.x : k == 1 ? max.y : max.z;
                    if (Math.Abs(dk) < 1e-8f) { if (ok < lo || ok > hi) near = far + 1; continue; }
                    float t1 = (lo - ok) / dk, t2 = (hi - ok) / dk;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far) { best = near; hitInfo = new RaycastHit { collider = box, point = ray.GetPoint(near), distance = near }; }
            }
            return hitInfo.collider != null;
        }
    }
}
