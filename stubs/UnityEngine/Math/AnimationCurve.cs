// Stand-in for UnityEngine's AnimationCurve and Keyframe: real maths, as the project calls it.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    [Serializable]
    public struct Keyframe {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    // Cubic Hermite segments between keys sorted by time; held flat before the first and after the last key.
    [Serializable]
    public class AnimationCurve {
        Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys {
            get { return (Keyframe[])m_Curve.Clone(); }
            set {
                var sorted = new List<Keyframe>(value ?? new Keyframe[0]);
                // Stable sort by time.
                for (int i = 1; i < sorted.Count; i++) {
                    Keyframe k = sorted[i];
                    int j = i - 1;
                    while (j >= 0 && sorted[j].time > k.time) { sorted[j + 1] = sorted[j]; j--; }
                    sorted[j + 1] = k;
                }
                m_Curve = sorted.ToArray();
            }
        }

        // Returns the new key's index, or -1 when a key already sits at that time.
        public int AddKey(Keyframe key) {
            var list = new List<Keyframe>(m_Curve);
            int i = 0;
            while (i < list.Count && list[i].time < key.time) i++;
            if (i < list.Count && list[i].time == key.time) return -1;
            list.Insert(i, key);
            m_Curve = list.ToArray();
            return i;
        }

        // The new key gets a smooth tangent: the slope between its neighbours (or to its one neighbour).
        public int AddKey(float time, float value) {
            int i = AddKey(new Keyframe(time, value));
            if (i < 0) return -1;
            Keyframe prev = i > 0 ? m_Curve[i - 1] : m_Curve[i];
            Keyframe next = i < m_Curve.Length - 1 ? m_Curve[i + 1] : m_Curve[i];
            float dt = next.time - prev.time;
            float slope = dt > 0f ? (next.value - prev.value) / dt : 0f;
            m_Curve[i].inTangent = slope;
            m_Curve[i].outTangent = slope;
            return i;
        }

        public float Evaluate(float time) {
            Keyframe[] k = m_Curve;
            int n = k.Length;
            if (n == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[n - 1].time) return k[n - 1].value;
            int i = 0;
            while (k[i + 1].time < time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            // An infinite tangent makes the segment a step holding the left key's value.
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }
}
