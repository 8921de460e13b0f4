using System.Linq;
using UnityEngine;
using static Example.Build;
using static Example.Shapes;

namespace Example
{
    /// <summary>
    /// The skins: SkinsConfig from Data/Level/SkinsConfig.json (pack ids, skin ids, prices) with a
    /// placeholder prefab per skin. Packs: "hat" (27 skins: page 0 sold, page 1 for the chest room,
    /// page 2 the progress skins of pack 0), "character" (9; each id is a CharacterModel on the
    /// racers), "color" (18; a MeshRenderer whose material colour is the racer colour) and "block"
    /// (18; a Block that replaces the brick's block).
    /// </summary>
    public static class LevelSkins
    {
        public const string ConfigFile = "Level/SkinsConfig.json";

        /// <summary>The colour skins, in pack order; the first six are told apart by CharacterColorManager.</summary>
        public static readonly Color[] Colors =
        {
            new Color(0.16f, 0.47f, 0.95f), new Color(0.93f, 0.2f, 0.2f), new Color(0.2f, 0.78f, 0.3f),
            new Color(1f, 0.84f, 0.1f), new Color(0.75f, 0.2f, 0.85f), new Color(1f, 0.5f, 0.05f),
            new Color(1f, 0.45f, 0.75f), new Color(0.1f, 0.85f, 0.9f), new Color(0.55f, 0.33f, 0.15f),
            new Color(0.15f, 0.15f, 0.15f), new Color(0.95f, 0.95f, 0.95f), new Color(0.6f, 0.95f, 0.2f),
            new Color(0.1f, 0.15f, 0.5f), new Color(0.1f, 0.5f, 0.5f), new Color(0.5f, 0.1f, 0.15f),
            new Color(0.85f, 0.65f, 0.15f), new Color(0.75f, 0.65f, 0.95f), new Color(0.6f, 0.95f, 0.8f),
        };

        /// <summary>The config with every skin's prefab set.</summary>
        public static SkinsConfig Config()
        {
            var config = Build.Config<SkinsConfig>(ConfigFile);
            foreach (var pack in config.GetSkinPacks())
            {
                for (int i = 0; i < pack.skins.Count; i++)
                {
                    Set(pack.skins[i], "prefab", SkinPrefab(pack.id, pack.skins[i].GetId(), i));
                }
            }
            return config;
        }

        /// <summary>The ids of the character skins: each racer holds one CharacterModel per id.</summary>
        public static string[] CharacterIds()
        {
            var config = Build.Config<SkinsConfig>(ConfigFile);
            var pack = config.GetSkinPacks().First(p => p.id == "character");
            return Enumerable.Range(0, pack.skins.Count).Select(i => pack.skins[i].GetId()).ToArray();
        }

        static GameObject SkinPrefab(string pack, string id, int index)
        {
            switch (pack)
            {
                case "hat": return Hat(id, index);
                case "character": return Character(id, index);
                case "color": return ColorSkin(id, index);
                case "block": return Block(id, index);
            }
            return Prefab(id, go => { });
        }

        /// <summary>The default hat is empty, so the skins menu shows its "None" marker.</summary>
        static GameObject Hat(string id, int index) => Prefab(id, go =>
        {
            if (index == 0) return;
            var color = Color.HSVToRGB(index / 27f, 0.7f, 0.9f);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Assets.Material(id, color);
            go.transform.localScale = new Vector3(0.4f, 0.2f + 0.01f * index, 0.4f);
        });

        /// <summary>A skin figure whose CharacterModel ID names the model the racers switch to.</summary>
        static GameObject Character(string id, int index) => Prefab(id, go =>
        {
            var material = Assets.Material(id, Color.HSVToRGB(index / 9f, 0.5f, 0.8f));
            Mesh("Body", go, new Vector3(0, 0.9f, 0), new Vector3(0.6f, 1.2f, 0.4f), material);
            Mesh("Head", go, new Vector3(0, 1.75f, 0), new Vector3(0.4f, 0.4f, 0.4f), material);
            Add<CharacterModel>(go, ("id", id), ("isSkin", true), ("isSkinPreview", true));
        });

        static GameObject ColorSkin(string id, int index) => Prefab(id, go =>
        {
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Assets.Material(id, Colors[index % Colors.Length]);
        });

        static GameObject Block(string id, int index) => Prefab(id, go => BuildBlock(go, Assets.Material(id), 0.2f + 0.01f * index));

        /// <summary>
        /// A brick's block: a trigger that the collectors touch, a solid collider for fallen bricks,
        /// and the drawn model whose first material takes the brick's colour.
        /// </summary>
        public static Block BuildBlock(GameObject go, Material material, float height = 0.2f)
        {
            var trigger = Box(go, new Vector3(0, 0.25f, 0), new Vector3(1f, 0.5f, 1f), true);
            var physics = Box(go, new Vector3(0, height / 2, 0), new Vector3(0.8f, height, 0.4f));
            var model = Mesh("Model", go, new Vector3(0, height / 2, 0), new Vector3(0.8f, height, 0.4f), material);
            var block = Add<Block>(go, ("trigger", trigger), ("physicsCollider", physics));
            Set(block.colorable, "meshRenderer", model);
            Set(block.colorable, "materialIndex", 0);
            return block;
        }

        /// <summary>SkinsMaterialManager's base material for the bricks, and none special.</summary>
        public static void MaterialManager(GameObject go)
        {
            Add<SkinsMaterialManager>(go, ("defaultMaterial", Assets.Material("Brick")),
                ("specialMaterials", new SkinsMaterialManager.SpecialMaterial[0]));
        }
    }
}
