// Stand-in for NiceVibrations' Android vibrator bridge: a phone with amplitude control on API 33 that records and logs each pulse.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.NiceVibrations {
    /// <summary>One vibration request: durations in milliseconds paired with amplitudes (1-255; 0 is a pause).</summary>
    public class MMNVAndroidPulse {
        public long[] pattern;
        public int[] amplitudes;
        public int repeat;
        public float time;

        public long totalMilliseconds {
            get {
                long sum = 0;
                foreach (var ms in pattern) sum += ms;
                return sum;
            }
        }
    }

    public static class MMNVAndroid {
        /// <summary>Every pulse sent to the vibrator, in order.</summary>
        public static readonly List<MMNVAndroidPulse> pulses = new List<MMNVAndroidPulse>();

        static MMNVAndroid() {
            Engine.Resetting += () => pulses.Clear();
        }

        public static int AndroidSDKVersion() => 33;

        public static bool AndroidHasAmplitudeControl() => true;

        public static void AndroidVibrate(long milliseconds, int amplitude) =>
            Record(new[] { milliseconds }, new[] { amplitude }, -1);

        public static void AndroidVibrate(long[] pattern, int[] amplitudes, int repeat, bool threaded = false) =>
            Record((long[])pattern.Clone(), (int[])amplitudes.Clone(), repeat);

        static void Record(long[] pattern, int[] amplitudes, int repeat) {
            pulses.Add(new MMNVAndroidPulse { pattern = pattern, amplitudes = amplitudes, repeat = repeat, time = Time.realtimeSinceStartup });
            Debug.Log("Vibration: " + string.Join(", ", pattern) + " ms at amplitude " + string.Join(", ", amplitudes));
        }
    }
}
