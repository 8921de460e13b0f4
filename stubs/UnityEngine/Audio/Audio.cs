// Stand-in for UnityEngine.AudioSource and AudioClip: sources keep their settings and play for the clip's length in unscaled time; no sound is made.
using System.Collections.Generic;

namespace UnityEngine {
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public sealed class AudioClip : Object {
        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Seconds: samples over frequency.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Unloaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };

        /// <summary>
        /// Loads nothing: the state turns Loaded at once and true is returned for any clip.
        /// </summary>
        public bool LoadAudioData() {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }
    }

    /// <summary>
    /// Plays for clip.length seconds, scaled by pitch, in unscaled simulated time, or until stopped; a looping
    /// source plays until stopped. Disabling the source stops it. PlayOneShot sounds keep isPlaying true while they last.
    /// </summary>
    public class AudioSource : Behaviour {
        static readonly List<AudioSource> active = new List<AudioSource>();

        static AudioSource() {
            Engine.Updated += AdvanceAll;
            Engine.Resetting += active.Clear;
        }

        bool playing;
        bool paused;
        float position;
        float delay;
        List<float> oneShotsLeft = new List<float>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => playing && !paused || oneShotsLeft.Count > 0;

        /// <summary>The playback position in seconds.</summary>
        public float time {
            get => position;
            set => position = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f;
        }

        internal override void EngineEnabled() {
            if (!active.Contains(this)) active.Add(this);
            if (playOnAwake && clip != null) Play();
        }

        internal override void EngineDisabled() {
            active.Remove(this);
            Stop();
            oneShotsLeft.Clear();
        }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay) {
            if (!isActiveAndEnabled) {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clip == null) return;
            playing = true;
            paused = false;
            position = 0f;
            this.delay = Mathf.Max(0f, delay);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// volumeScale is ignored here, whereas Unity scales the one-shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) {
            if (clip == null || !isActiveAndEnabled) return;
            oneShotsLeft.Add(clip.length);
        }

        public void Stop() {
            playing = false;
            paused = false;
            position = 0f;
            delay = 0f;
        }

        public void Pause() {
            if (playing) paused = true;
        }

        public void UnPause() => paused = false;

        static void AdvanceAll() {
            foreach (var source in active.ToArray()) {
                if (!source.destroyed) source.Advance(Time.unscaledDeltaTime);
            }
        }

        void Advance(float dt) {
            // A negative pitch counts as its absolute value, so playback still runs forward,
            // whereas in Unity a negative pitch plays the clip backwards.
            float rate = Mathf.Abs(pitch);
            for (int i = oneShotsLeft.Count - 1; i >= 0; --i) {
                oneShotsLeft[i] -= dt * rate;
                if (oneShotsLeft[i] <= 0f) oneShotsLeft.RemoveAt(i);
            }
            if (!playing || paused) return;
            if (delay > 0f) {
                delay -= dt;
                if (delay > 0f) return;
                dt = -delay;
                delay = 0f;
            }
            float length = clip != null ? clip.length : 0f;
            position += dt * rate;
            if (position < length) return;
            if (loop && length > 0f) position %= length;
            else Stop();
        }
    }
}
