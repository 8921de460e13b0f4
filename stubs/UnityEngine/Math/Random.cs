// Stand-in for UnityEngine's Random: real maths, as the project calls it.
using System;

namespace UnityEngine {
    // Xorshift128 seeded like Unity's InitState. The default seed is fixed at 0 so runs repeat;
    // call InitState to choose another.
    public static class Random {
        static uint s0, s1, s2, s3;

        static Random() { InitState(0); }

        public static void InitState(int seed) {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        static uint Next() {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // 0..1, both ends included.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        // min inclusive, max exclusive; returns min when they are equal.
        public static int Range(int minInclusive, int maxExclusive) {
            if (minInclusive < maxExclusive) return (int)(minInclusive + Next() % (long)((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return (int)(minInclusive - Next() % (long)((long)minInclusive - maxExclusive));
            return minInclusive;
        }

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive) {
            float t = value;
            return minInclusive * (1f - t) + maxInclusive * t;
        }

        public static Vector3 onUnitSphere {
            get {
                float z = 2f * value - 1f;
                float angle = 2f * Mathf.PI * value;
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
            }
        }

        public static Vector2 insideUnitCircle {
            get {
                float angle = 2f * Mathf.PI * value;
                float r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
            }
        }

        public static Vector3 insideUnitSphere {
            get { return onUnitSphere * (float)Math.Cbrt(value); }
        }
    }
}
