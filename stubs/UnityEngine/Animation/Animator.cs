// Stand-in for UnityEngine.Animator: keeps the parameters and triggers set on it, finds bones by name, and animates nothing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
    /// <summary>Unity's humanoid bone ids; GetBoneTransform looks for a transform named after the bone.</summary>
    public enum HumanBodyBones {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14,
        LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20,
        LeftEye = 21, RightEye = 22, Jaw = 23, UpperChest = 54, LastBone = 55
    }

    /// <summary>
    /// Parameters live in per-animator tables keyed by their hash. A trigger stays set until ResetTrigger, as there is
    /// no state machine to consume it; firedTriggers lists every SetTrigger by name, in order.
    /// </summary>
    public class Animator : Behaviour {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly List<Animator> playing = new List<Animator>();

        static Animator() {
            Engine.Updated += PoseAll;
            Engine.Resetting += playing.Clear;
        }

        /// <summary>
        /// The rig at rest: the local pose of every bone with a Rigidbody, taken when the animator is
        /// first enabled. Each frame an enabled animator puts its bones back in that pose, as an
        /// animation would; a disabled one (a ragdoll) leaves them to physics.
        /// </summary>
        List<(Transform bone, Vector3 position, Quaternion rotation)> restPose;

        internal override void EngineEnabled() {
            if (restPose == null) {
                restPose = new List<(Transform, Vector3, Quaternion)>();
                foreach (var body in GetComponentsInChildren<Rigidbody>(true)) {
                    restPose.Add((body.transform, body.transform.localPosition, body.transform.localRotation));
                }
            }
            if (!playing.Contains(this)) playing.Add(this);
        }

        internal override void EngineDisabled() => playing.Remove(this);

        static void PoseAll() {
            foreach (var animator in playing.ToArray()) {
                if (animator.destroyed) continue;
                foreach (var (bone, position, rotation) in animator.restPose) {
                    if (bone == null) continue;
                    bone.localPosition = position;
                    bone.localRotation = rotation;
                }
            }
        }

        Dictionary<int, bool> bools = new Dictionary<int, bool>();
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, int> ints = new Dictionary<int, int>();
        Dictionary<int, bool> triggers = new Dictionary<int, bool>();
        List<string> fired = new List<string>();

        public float speed { get; set; } = 1f;

        /// <summary>The name of every trigger set so far, oldest first (a host/test view, not Unity API).</summary>
        public IReadOnlyList<string> firedTriggers => fired;

        /// <summary>The CRC-32 of the name; the name is remembered so that hashes can be read back by name.</summary>
        public static int StringToHash(string name) {
            int hash = (int)Crc32.Compute(Encoding.UTF8.GetBytes(name ?? ""));
            names[hash] = name;
            return hash;
        }

        static string NameOf(int id) => names.TryGetValue(id, out var n) ? n : id.ToString();

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id) {
            triggers[id] = true;
            fired.Add(NameOf(id));
        }

        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));

        public void ResetTrigger(int id) => triggers.Remove(id);

        /// <summary>Whether the trigger is set and not reset (a host/test view, not Unity API).</summary>
        public bool GetTrigger(string name) => triggers.ContainsKey(StringToHash(name));

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => ints.TryGetValue(id, out var v) ? v : 0;

        /// <summary>Steps the animator by deltaTime; with no clips there is no pose to change.</summary>
        public void Update(float deltaTime) { }

        /// <summary>The first descendant (depth-first, inactive ones included) named after the bone, e.g. "Head" or "rig:Head".</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) {
            string bone = humanBoneId.ToString();
            return FindBone(transform, bone);
        }

        static Transform FindBone(Transform parent, string bone) {
            foreach (Transform child in parent) {
                if (child.name == bone || child.name.EndsWith(":" + bone)) return child;
                var found = FindBone(child, bone);
                if (found != null) return found;
            }
            return null;
        }
    }
}
