// Stand-in for UnityEngine's colliders, Rigidbody and CharacterController: shapes with world bounds, a simple body and a walking capsule.
using System;

namespace UnityEngine {
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public abstract class Collider : Behaviour {
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>Colliders on a Rigidbody or a CharacterController move, and only they raise trigger messages.</summary>
        internal bool IsDynamic => this is CharacterController || attachedRigidbody != null;

        /// <summary>
        /// This stub computes bounds for a disabled collider or an inactive object as well; Unity
        /// returns an empty box then.
        /// </summary>
        public Bounds bounds => WorldBounds();

        internal abstract Bounds WorldBounds();

        /// <summary>The point of the shape nearest to p, in world space.</summary>
        public abstract Vector3 ClosestPoint(Vector3 p);

        /// <summary>The distance along the ray to the shape, or -1.</summary>
        internal abstract float RayDistance(Vector3 origin, Vector3 direction, float maxDistance, out Vector3 normal);

        internal override void EngineEnabled() => Physics.Register(this);

        internal override void EngineDisabled() => Physics.Unregister(this);

        internal static Bounds BoundsOfLocalBox(Transform t, Vector3 center, Vector3 size) {
            var half = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; ++i) {
                var corner = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                b.Encapsulate(t.TransformPoint(corner));
            }
            return b;
        }

        internal static float MaxAbs(Vector3 v) => Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
    }

    public class BoxCollider : Collider {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Bounds WorldBounds() => BoundsOfLocalBox(transform, center, size);

        public override Vector3 ClosestPoint(Vector3 p) {
            var local = transform.InverseTransformPoint(p);
            var half = size * 0.5f;
            var clamped = new Vector3(
                Mathf.Clamp(local.x, center.x - half.x, center.x + half.x),
                Mathf.Clamp(local.y, center.y - half.y, center.y + half.y),
                Mathf.Clamp(local.z, center.z - half.z, center.z + half.z));
            return transform.TransformPoint(clamped);
        }

        /// <summary>A slab test in the box's own space, so rotated and scaled boxes are hit where they are.</summary>
        internal override float RayDistance(Vector3 origin, Vector3 direction, float maxDistance, out Vector3 normal) {
            normal = Vector3.up;
            var o = transform.InverseTransformPoint(origin);
            var d = transform.InverseTransformPoint(origin + direction) - o;
            var min = center - size * 0.5f;
            var max = center + size * 0.5f;
            // tMin starts at 0, so an origin inside the box is a hit at distance 0 with normal up;
            // Unity's raycasts do not detect colliders that contain the origin.
            float tMin = 0f, tMax = float.MaxValue;
            int axis = -1;
            float sign = 1f;
            for (int i = 0; i < 3; ++i) {
                if (Mathf.Abs(d[i]) < 1e-8f) {
                    if (o[i] < min[i] || o[i] > max[i]) return -1f;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return -1f;
            }
            if (axis >= 0) {
                var localNormal = Vector3.zero;
                localNormal[axis] = sign;
                normal = transform.TransformDirection(localNormal).normalized;
            }
            var hit = transform.TransformPoint(o + d * tMin);
            float distance = Vector3.Distance(origin, hit);
            return distance <= maxDistance ? distance : -1f;
        }
    }

    public class SphereCollider : Collider {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal float WorldRadius => radius * MaxAbs(transform.lossyScale);

        internal override Bounds WorldBounds() => new Bounds(transform.TransformPoint(center), Vector3.one * WorldRadius * 2f);

        public override Vector3 ClosestPoint(Vector3 p) {
            var c = transform.TransformPoint(center);
            var offset = p - c;
            return offset.magnitude <= WorldRadius ? p : c + offset.normalized * WorldRadius;
        }

        internal override float RayDistance(Vector3 origin, Vector3 direction, float maxDistance, out Vector3 normal) =>
            Physics.RaySphere(origin, direction, transform.TransformPoint(center), WorldRadius, maxDistance, out normal);
    }

    public class CapsuleCollider : Collider {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override Bounds WorldBounds() {
            Segment(out var a, out var b, out var r);
            var bounds = new Bounds(a, Vector3.one * r * 2f);
            bounds.Encapsulate(new Bounds(b, Vector3.one * r * 2f));
            return bounds;
        }

        internal void Segment(out Vector3 a, out Vector3 b, out float r) {
            var scale = transform.lossyScale;
            var axis = Vector3.zero;
            axis[direction] = 1f;
            r = radius * Mathf.Max(Mathf.Abs(scale[(direction + 1) % 3]), Mathf.Abs(scale[(direction + 2) % 3]));
            float half = Mathf.Max(0f, height * 0.5f * Mathf.Abs(scale[direction]) - r);
            var c = transform.TransformPoint(center);
            var worldAxis = transform.TransformDirection(axis).normalized;
            a = c - worldAxis * half;
            b = c + worldAxis * half;
        }

        public override Vector3 ClosestPoint(Vector3 p) {
            Segment(out var a, out var b, out var r);
            var onAxis = Physics.ClosestOnSegment(a, b, p);
            var offset = p - onAxis;
            return offset.magnitude <= r ? p : onAxis + offset.normalized * r;
        }

        internal override float RayDistance(Vector3 origin, Vector3 direction, float maxDistance, out Vector3 normal) {
            Segment(out var a, out var b, out var r);
            return Physics.RayCapsule(origin, direction, a, b, r, maxDistance, out normal);
        }
    }

    /// <summary>
    /// No mesh is read: this stub collides as the box given by center and size, a unit cube unless
    /// set, where Unity uses the mesh.
    /// </summary>
    public class MeshCollider : BoxCollider {
        public bool convex;
    }

    public class Rigidbody : Component {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float sleepThreshold = 0.005f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        public void AddForce(Vector3 force, ForceMode mode) {
            if (isKinematic) return;
            velocity += mode == ForceMode.Impulse ? force / mass :
                mode == ForceMode.VelocityChange ? force :
                mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime : force * Time.fixedDeltaTime / mass;
        }

        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);

        public void AddTorque(Vector3 torque, ForceMode mode) {
            if (isKinematic) return;
            // Torque is divided by mass in every mode here; Unity scales it by the inertia tensor,
            // and Acceleration and VelocityChange ignore that.
            angularVelocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? torque / mass : torque * Time.fixedDeltaTime / mass;
        }

        /// <summary>
        /// The transform moves at once; Unity applies MovePosition and MoveRotation during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;

        public void MoveRotation(Quaternion r) => transform.rotation = r;

        public void Sleep() => velocity = angularVelocity = Vector3.zero;

        /// <summary>
        /// Empty, as this stub has no sleeping state; in Unity it wakes a sleeping body.
        /// </summary>
        public void WakeUp() { }

        /// <summary>One step: gravity, drag, and a stop on the first solid surface below.</summary>
        internal void Step(float dt, Vector3 startPosition, Quaternion startRotation) {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= Mathf.Clamp01(1f - drag * dt);
            angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
            var move = velocity * dt;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) move.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) move.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) move.z = 0;
            var pos = startPosition;
            // Only this downward check stops the body; unlike Unity, colliders at its sides or
            // above do not block it.
            if (move.y < 0f && Physics.GroundBelow(pos + Vector3.up * 0.05f, -move.y + 0.05f, transform, out float groundY)) {
                move.y = groundY - pos.y;
                velocity = new Vector3(velocity.x * 0.8f, 0f, velocity.z * 0.8f);
                angularVelocity *= 0.8f;
            }
            transform.position = pos + move;
            // Rotation is held only when all three FreezeRotation flags are set; Unity freezes
            // each axis on its own, so a single flag does nothing here.
            if ((constraints & RigidbodyConstraints.FreezeRotation) != RigidbodyConstraints.FreezeRotation && angularVelocity.sqrMagnitude > 1e-6f) {
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg * dt, angularVelocity.normalized) * startRotation;
            }
            else {
                transform.rotation = startRotation;
            }
        }
    }

    /// <summary>An upright capsule that walks: blocked by solid colliders at its sides, standing on those below.</summary>
    public class CharacterController : Collider {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;
        public float minMoveDistance = 0.001f;

        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        float WorldRadius => radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.z));
        float WorldHeight => Mathf.Max(height * Mathf.Abs(transform.lossyScale.y), WorldRadius * 2f);
        Vector3 WorldCenter => transform.TransformPoint(center);

        internal override Bounds WorldBounds() => new Bounds(WorldCenter, new Vector3(WorldRadius * 2f, WorldHeight, WorldRadius * 2f));

        public override Vector3 ClosestPoint(Vector3 p) {
            float half = WorldHeight * 0.5f - WorldRadius;
            var c = WorldCenter;
            var onAxis = Physics.ClosestOnSegment(c - Vector3.up * half, c + Vector3.up * half, p);
            var offset = p - onAxis;
            return offset.magnitude <= WorldRadius ? p : onAxis + offset.normalized * WorldRadius;
        }

        internal override float RayDistance(Vector3 origin, Vector3 direction, float maxDistance, out Vector3 normal) {
            float half = WorldHeight * 0.5f - WorldRadius;
            var c = WorldCenter;
            return Physics.RayCapsule(origin, direction, c - Vector3.up * half, c + Vector3.up * half, WorldRadius, maxDistance, out normal);
        }

        public bool SimpleMove(Vector3 speed) {
            // speed.y is added to the move as well; Unity's SimpleMove ignores the y part of
            // speed.
            Move((speed + Physics.gravity) * Time.deltaTime);
            return isGrounded;
        }

        /// <summary>
        /// Unlike Unity, Move does not sweep or slide: blocking is tested only at the end point, a
        /// blocked move falls back to its X part, else its Z part, else none, slopeLimit is not
        /// read, and nothing above stops upward motion, so Above is never set.
        /// </summary>
        public CollisionFlags Move(Vector3 motion) {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            var flags = CollisionFlags.None;
            var start = transform.position;
            var horizontal = new Vector3(motion.x, 0f, motion.z);
            if (horizontal.sqrMagnitude > minMoveDistance * minMoveDistance) {
                if (SidesBlocked(start + horizontal)) {
                    flags |= CollisionFlags.Sides;
                    var alongX = new Vector3(motion.x, 0f, 0f);
                    var alongZ = new Vector3(0f, 0f, motion.z);
                    horizontal = !SidesBlocked(start + alongX) ? alongX : !SidesBlocked(start + alongZ) ? alongZ : Vector3.zero;
                }
            }
            var pos = start + horizontal;
            float feetOffset = WorldCenter.y - WorldHeight * 0.5f - start.y;
            float feet = pos.y + feetOffset;
            isGrounded = false;
            if (motion.y <= 0f) {
                float reach = stepOffset + WorldRadius;
                if (Physics.GroundBelow(new Vector3(pos.x, feet + reach, pos.z), reach - motion.y + skinWidth, transform, out float groundY, WorldRadius * 0.5f)) {
                    if (feet + motion.y <= groundY + skinWidth) {
                        motion.y = groundY - feet;
                        isGrounded = true;
                        flags |= CollisionFlags.Below;
                    }
                }
            }
            pos.y += motion.y;
            transform.position = pos;
            velocity = Time.deltaTime > 0 ? (pos - start) / Time.deltaTime : Vector3.zero;
            collisionFlags = flags;
            return flags;
        }

        /// <summary>True when a solid collider overlaps the body above the step height at that position.</summary>
        bool SidesBlocked(Vector3 position) {
            var c = position + (WorldCenter - transform.position);
            float r = WorldRadius;
            float bottom = c.y - WorldHeight * 0.5f + stepOffset + r;
            float top = c.y + WorldHeight * 0.5f - r;
            if (top < bottom) top = bottom;
            var a = new Vector3(c.x, bottom, c.z);
            var b = new Vector3(c.x, top, c.z);
            foreach (var col in Physics.Query(Physics.CapsuleBounds(a, b, r), ~0, QueryTriggerInteraction.Ignore)) {
                if (col == this || col.transform.IsChildOf(transform)) continue;
                var onAxis = Physics.ClosestOnSegment(a, b, col.ClosestPoint(Physics.ClosestOnSegment(a, b, col.bounds.center)));
                if ((col.ClosestPoint(onAxis) - onAxis).magnitude < r - 0.01f) return true;
            }
            return false;
        }
    }
}
