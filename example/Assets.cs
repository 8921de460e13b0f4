using UnityEngine;
using TMPro;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The project's assets: the configs that Resources.Load reads, and plain placeholder prefabs,
    /// sounds and art.
    /// </summary>
    public static class Assets
    {
        /// <summary>Registers what the code loads from Resources.</summary>
        public static void Register()
        {
            Engine.RegisterResource("Configs/MusicConfig", Music());
            Engine.RegisterResource("Configs/PaletteConfig", Config<PaletteConfig>("PaletteConfig.json"));
            LevelScene.RegisterResources();
        }

        public static Material Material(string name, Color? color = null) =>
            new Material(Shader.Find("Standard")) { name = name, color = color ?? Color.white };

        /// <summary>A silent clip, a second long.</summary>
        public static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

        /// <summary>A sound config whose effects each play one silent clip.</summary>
        public static SfxConfig Sfx(string id, params string[] sounds)
        {
            var config = ScriptableObject.CreateInstance<SfxConfig>();
            var effects = new SoundEffect[sounds.Length];
            for (int i = 0; i < sounds.Length; i++)
            {
                effects[i] = new SoundEffect { id = sounds[i], clips = new[] { new SoundEffect.Clip { audioClip = Clip(sounds[i]) } } };
            }
            Set(config, "id", id);
            Set(config, "soundEffects", effects);
            return config;
        }

        static MusicConfig Music()
        {
            var config = ScriptableObject.CreateInstance<MusicConfig>();
            Set(config, "musicTracks", new[] { new MusicTrack { id = "main", clip = Clip("main") } });
            return config;
        }

        public static GameObject DebugConsolePrefab() => Prefab("IngameDebugConsole", go => go.AddComponent<IngameDebugConsole.DebugLogManager>());

        public static GameObject ToastPrefab() => Prefab("ToastMessage", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            Add<ReusableObject>(go, ("id", "toast-message"));
            UiObj("Panel", go.transform);
            Text("Text", go.transform);
        });
    }
}
