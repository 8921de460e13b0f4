// Stand-in for UnityEngine.Light and RenderSettings: lights and the scene's ambient and fog settings keep their values.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering {
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine {
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }

    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public class Light : Behaviour {
        public LightType type { get; set; } = LightType.Point;
        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings {
        static RenderSettings() {
            Reset();
            // These defaults come back on every engine reset; in Unity these settings are loaded
            // with each scene instead.
            Engine.Resetting += Reset;
        }

        public static AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; }
        public static Color fogColor { get; set; }

        static void Reset() {
            ambientMode = AmbientMode.Skybox;
            ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        }
    }
}
