// Stand-in for UnityEngine.Material, Shader and ShaderVariantCollection: materials keep the properties set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class Shader : Object {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<int, string> propertyNames = new Dictionary<int, string>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        Shader(string name) { this.name = name; }

        /// <summary>Every shader name resolves, as if all shaders were in the build; the same name gives the same Shader.</summary>
        public static Shader Find(string name) {
            if (name == null) return null;
            if (!shaders.TryGetValue(name, out var shader) || shader == null) shaders[name] = shader = new Shader(name);
            return shader;
        }

        /// <summary>Ids are handed out once per name and stay stable across host resets, as game code caches them in statics.</summary>
        public static int PropertyToID(string name) {
            if (!propertyIds.TryGetValue(name, out int id)) {
                id = propertyIds.Count + 1;
                propertyIds[name] = id;
                propertyNames[id] = name;
            }
            return id;
        }

        internal static string PropertyName(int id) => propertyNames.TryGetValue(id, out var n) ? n : "#" + id;

        public bool isSupported => true;
    }

    public class Material : Object {
        static readonly int ColorId = Shader.PropertyToID("_Color");
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        Dictionary<int, Color> colors = new Dictionary<int, Color>();
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public Material(Shader shader) {
            if (shader == null) throw new System.ArgumentNullException(nameof(shader), "Value cannot be null.");
            this.shader = shader;
            name = "";
        }

        /// <summary>A copy of the source's shader and every property value.</summary>
        public Material(Material source) {
            if (source == null) throw new System.ArgumentNullException(nameof(source), "Value cannot be null.");
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<int, Color>(source.colors);
            floats = new Dictionary<int, float>(source.floats);
            textures = new Dictionary<int, Texture>(source.textures);
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }

        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        /// <summary>The standard colour and main texture exist on every material; any other property exists once set.</summary>
        public bool HasProperty(int nameID) =>
            nameID == ColorId || nameID == MainTexId || colors.ContainsKey(nameID) || floats.ContainsKey(nameID) || textures.ContainsKey(nameID);

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out var c) ? c : nameID == ColorId ? Color.white : new Color(0f, 0f, 0f, 0f);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var f) ? f : 0f;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out var t) ? t : null;
    }

    public sealed class ShaderVariantCollection : Object {
        public bool isWarmedUp { get; private set; }
        public int shaderCount { get; set; }
        public int variantCount { get; set; }

        /// <summary>Compiles nothing here; the collection only remembers it was warmed up.</summary>
        public void WarmUp() => isWarmedUp = true;

        public void Clear() {
            shaderCount = 0;
            variantCount = 0;
        }
    }
}
