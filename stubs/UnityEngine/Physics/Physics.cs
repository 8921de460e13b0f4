// Stand-in for UnityEngine.Physics: ray and shape queries against enabled colliders, layer masks, and trigger messages each fixed step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public struct RaycastHit {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public struct LayerMask {
        static readonly string[] names = new string[32];
        public int value { get; set; }

        static LayerMask() => ResetNames();

        internal static void ResetNames() {
            Array.Clear(names, 0, names.Length);
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        /// <summary>The host names its layers, as the project's tag manager would.</summary>
        public static void SetLayerName(int layer, string name) => names[layer] = name;

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (var n in layerNames) {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }

    public static class Physics {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool autoSimulation { get; set; } = true;

        static readonly List<Collider> colliders = new List<Collider>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Register(Collider c) {
            if (!colliders.Contains(c)) colliders.Add(c);
        }

        internal static void Unregister(Collider c) => colliders.Remove(c);

        internal static void Reset() {
            colliders.Clear();
            touching.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
            LayerMask.ResetNames();
        }

        static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q) {
            if (c.destroyed || !c.isActiveAndEnabled) return false;
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers)) return false;
            return true;
        }

        /// <summary>The accepted colliders whose world bounds meet the given bounds.</summary>
        internal static IEnumerable<Collider> Query(Bounds area, int layerMask, QueryTriggerInteraction q) =>
            colliders.ToArray().Where(c => Accepts(c, layerMask, q) && c.bounds.Intersects(area));

        //======================================================================
        // Raycasts
        //======================================================================

        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _, Mathf.Infinity);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, q);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask, q);
            hitInfo = hits.Length > 0 ? hits.OrderBy(h => h.distance).First() : default;
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, q);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, q);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) {
            var dir = direction.normalized;
            var result = new List<RaycastHit>();
            foreach (var c in colliders.ToArray()) {
                if (!Accepts(c, layerMask, q)) continue;
                float d = c.RayDistance(origin, dir, maxDistance, out var normal);
                if (d >= 0f) result.Add(new RaycastHit { collider = c, distance = d, point = origin + dir * d, normal = normal });
            }
            return result.ToArray();
        }

        //======================================================================
        // Shape checks
        //======================================================================

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            OverlapSphere(position, radius, layerMask, q).Length > 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Query(new Bounds(position, Vector3.one * radius * 2f), layerMask, q)
                .Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            OverlapCapsule(start, end, radius, layerMask, q).Length > 0;

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Query(CapsuleBounds(point0, point1, radius), layerMask, q).Where(c => CapsuleTouches(c, point0, point1, radius)).ToArray();

        internal static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r) {
            var bounds = new Bounds(a, Vector3.one * r * 2f);
            bounds.Encapsulate(new Bounds(b, Vector3.one * r * 2f));
            return bounds;
        }

        /// <summary>Alternates between the closest points of segment and shape until they settle.</summary>
        static bool CapsuleTouches(Collider c, Vector3 a, Vector3 b, float r) {
            var onSegment = ClosestOnSegment(a, b, c.bounds.center);
            for (int i = 0; i < 4; ++i) {
                var onShape = c.ClosestPoint(onSegment);
                if ((onShape - onSegment).sqrMagnitude <= r * r) return true;
                onSegment = ClosestOnSegment(a, b, onShape);
            }
            return (c.ClosestPoint(onSegment) - onSegment).sqrMagnitude <= r * r;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p) {
            var ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        internal static float RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float radius, float maxDistance, out Vector3 normal) {
            normal = Vector3.up;
            var oc = origin - center;
            float b = Vector3.Dot(oc, dir);
            float c = oc.sqrMagnitude - radius * radius;
            // An origin inside the sphere is a hit at distance 0 with normal -dir; Unity's
            // raycasts do not detect colliders that contain the origin.
            if (c <= 0f) { normal = -dir; return 0f; }
            float disc = b * b - c;
            if (disc < 0f) return -1f;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f || t > maxDistance) return -1f;
            normal = (origin + dir * t - center).normalized;
            return t;
        }

        /// <summary>
        /// The capsule is approximated by a row of up to 33 spheres along its axis, so a ray that
        /// meets it between two of them hits slightly deeper than on Unity's exact capsule.
        /// </summary>
        internal static float RayCapsule(Vector3 origin, Vector3 dir, Vector3 a, Vector3 b, float r, float maxDistance, out Vector3 normal) {
            normal = Vector3.up;
            float best = -1f;
            int samples = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(a, b) / Mathf.Max(r, 0.01f)) * 2, 1, 32);
            for (int i = 0; i <= samples; ++i) {
                var center = Vector3.Lerp(a, b, (float)i / samples);
                float t = RaySphere(origin, dir, center, r, maxDistance, out var n);
                if (t >= 0f && (best < 0f || t < best)) { best = t; normal = n; }
            }
            return best;
        }

        /// <summary>The top of the highest solid surface under the point, within the distance; other points around it by the radius.</summary>
        internal static bool GroundBelow(Vector3 from, float distance, Transform self, out float groundY, float footRadius = 0f) {
            groundY = float.MinValue;
            var offsets = footRadius > 0f
                ? new[] { Vector3.zero, new Vector3(footRadius, 0, 0), new Vector3(-footRadius, 0, 0), new Vector3(0, 0, footRadius), new Vector3(0, 0, -footRadius) }
                : new[] { Vector3.zero };
            foreach (var offset in offsets) {
                foreach (var hit in RaycastAll(from + offset, Vector3.down, distance, AllLayers, QueryTriggerInteraction.Ignore)) {
                    if (hit.collider.transform.IsChildOf(self) || hit.collider.IsDynamic && !(hit.collider.attachedRigidbody?.isKinematic ?? false)) continue;
                    groundY = Mathf.Max(groundY, hit.point.y);
                }
            }
            return groundY > float.MinValue;
        }

        //======================================================================
        // Simulation
        //======================================================================

        /// <summary>
        /// Bodies move in world space: each starts from where it was before any body of this step
        /// moved, so a body under a moving parent is not carried along as well.
        /// </summary>
        internal static void Simulate(float dt) {
            // Simulate sends only trigger messages; unlike Unity, nothing here raises
            // OnCollisionEnter, Stay or Exit.
            var bodies = Object.FindObjectsOfType<Rigidbody>();
            var starts = bodies.Select(b => (b.transform.position, b.transform.rotation)).ToArray();
            for (int i = 0; i < bodies.Length; i++) bodies[i].Step(dt, starts[i].position, starts[i].rotation);
            UpdateTriggers();
        }

        /// <summary>Enter, Stay and Exit for each overlapping pair where one side is a trigger and one side moves.</summary>
        static void UpdateTriggers() {
            var active = colliders.Where(c => !c.destroyed && c.isActiveAndEnabled).ToArray();
            var boxes = active.Select(c => (collider: c, bounds: c.bounds)).OrderBy(e => e.bounds.min.x).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var dynamic = new Dictionary<Collider, bool>();
            bool IsDynamic(Collider c) => dynamic.TryGetValue(c, out var d) ? d : dynamic[c] = c.IsDynamic;
            for (int i = 0; i < boxes.Length; ++i) {
                var (a, ab) = boxes[i];
                for (int j = i + 1; j < boxes.Length && boxes[j].bounds.min.x <= ab.max.x; ++j) {
                    var (b, bb) = boxes[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    // Pairs are found by overlapping world bounds only, so triggers can fire where
                    // just the bounding boxes meet, unlike Unity, which tests the shapes
                    // themselves.
                    if (!ab.Intersects(bb)) continue;
                    if (!IsDynamic(a) && !IsDynamic(b)) continue;
                    var ra = a.attachedRigidbody;
                    if (ra != null && ra == b.attachedRigidbody) continue;
                    now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            }
            foreach (var pair in now) SendPair(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching) {
                if (!now.Contains(pair)) SendPair(pair, "OnTriggerExit");
            }
            touching = now;
        }

        static void SendPair((Collider a, Collider b) pair, string message) {
            Send(pair.a, pair.b, message);
            Send(pair.b, pair.a, message);
        }

        static void Send(Collider self, Collider other, string message) {
            if (self.destroyed || other.destroyed) return;
            foreach (var mb in self.gameObject.GetComponents<MonoBehaviour>()) {
                // Disabled MonoBehaviours are skipped here; Unity sends trigger messages to
                // disabled MonoBehaviours too.
                if (mb.isActiveAndEnabled) Messages.Callback(mb, message, other);
            }
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) {
                foreach (var mb in body.gameObject.GetComponents<MonoBehaviour>()) {
                    if (mb.isActiveAndEnabled) Messages.Callback(mb, message, other);
                }
            }
        }
    }
}
