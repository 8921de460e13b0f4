// Stand-in for UnityEngine.Video.VideoPlayer: keeps its source, URL and target and plays until stopped (or for the clip's length); no frames are decoded.
namespace UnityEngine.Video {
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public sealed class VideoClip : Object {
        /// <summary>The host makes clips; in Unity they are imported assets.</summary>
        public VideoClip(string name, double length) {
            this.name = name;
            this.length = length;
        }

        public double length { get; }
    }

    /// <summary>
    /// Play starts playback at once (preparing takes no time). A URL's video has no known length, so it plays until
    /// stopped; a clip that is not looping ends after clip.length seconds of unscaled simulated time.
    /// </summary>
    public sealed class VideoPlayer : Behaviour {
        bool playing;
        bool prepared;
        double startedAt;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get; set; } = "";
        public VideoClip clip { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPrepared => prepared;

        public bool isPlaying {
            get {
                if (playing && source == VideoSource.VideoClip && clip != null && !isLooping && time >= clip.length) playing = false;
                return playing;
            }
        }

        public double time => playing ? Time.unscaledTimeAsDouble - startedAt : 0d;

        bool HasContent => source == VideoSource.Url ? !string.IsNullOrEmpty(url) : clip != null;

        internal override void EngineEnabled() {
            if (playOnAwake) Play();
        }

        internal override void EngineDisabled() => Stop();

        public void Prepare() {
            if (HasContent) prepared = true;
        }

        public void Play() {
            if (!isActiveAndEnabled || !HasContent) return;
            prepared = true;
            if (!playing) startedAt = Time.unscaledTimeAsDouble;
            playing = true;
        }

        public void Pause() => playing = false;

        public void Stop() {
            playing = false;
            prepared = false;
        }
    }
}
