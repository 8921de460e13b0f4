using TMPro;
using UnityEngine;
using static Example.Build;

namespace Example
{
    public static partial class FeatureUi
    {
        /// <summary>Half the height the road map camera sees, in world units (a chunk of ten levels is 1 deep).</summary>
        const float RoadMapViewSize = 0.2f;

        /// <summary>
        /// RoadMap: a scene root with its own camera over the y = 0 plane, the Chunks that
        /// RoadMapManager's pooled chunks are put under, the player marker and its own "_Canvas"
        /// with the lost-level markers and the bottom ad bar. It hides itself on levels that don't
        /// show it.
        /// </summary>
        static void BuildRoadMap()
        {
            var map = Obj("RoadMap", (Transform)null);
            var t = map.transform;
            Obj("Chunks", t);

            // Tilted so that the ray through the middle of the screen meets the plane at
            // z + orthographicSize, where RoadMap.FocusOnLevel puts the current level: a tap in the
            // middle of the screen lands on it.
            var camera = Obj("Camera", t).AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = RoadMapViewSize;
            camera.nearClipPlane = 0.01f;
            camera.transform.localPosition = new Vector3(0f, 1f, 0f);
            camera.transform.localEulerAngles = new Vector3(Mathf.Atan2(1f, RoadMapViewSize) * Mathf.Rad2Deg, 0f, 0f);

            Obj("Sphere0", t);
            Obj("Sphere1", t);
            // Its ColoredElement colours its material from PaletteConfig.json's "default" palette.
            var marker = Obj("PlayerMarker", t);
            marker.AddComponent<MeshRenderer>().sharedMaterial = Assets.Material("PlayerMarker");
            Add<ColoredElement>(marker, ("config", Resources.Load<PaletteConfig>("Configs/PaletteConfig")), ("palette", "default"), ("colorIndex", 2));

            var ui = Obj("_Canvas", t, typeof(RectTransform), typeof(Canvas)).transform;
            UiObj("BottomBar", ui);
            var markers = UiObj("LostMarkers", ui).transform;
            Button("Button", Group("Top", markers).transform);
            Button("Button", Group("Bottom", markers).transform);

            map.AddComponent<RoadMap>();
        }

        /// <summary>
        /// RoadMapConfig.json with the prefabs: the chunk, and the worlds' decoration, whose material
        /// PaletteConfig.json's "decorations" group colours. Its background material is the camera
        /// background material of PaletteManager (StartupScene builds it first), which PaletteManager
        /// copies onto the camera.
        /// </summary>
        static RoadMapConfig RoadMapConfig()
        {
            var config = Config<RoadMapConfig>("Features/RoadMapConfig.json");
            var decoration = DecorationPrefab();
            var worlds = (RoadMapManager.WorldList)Get(config, "worlds");
            foreach (var world in worlds) world.decorationPrefab = decoration;
            ((RoadMapManager.World)Get(config, "bonusWorld")).decorationPrefab = decoration;
            ((RoadMapManager.World)Get(config, "challengeWorld")).decorationPrefab = decoration;
            Set(config, "roadMapChunkPrefab", RoadMapChunkPrefab());
            var cameraBackground = (Material)Get(Object.FindObjectOfType<PaletteManager>(), "cameraBackgroundMaterial");
            foreach (var background in config.GetBackgroundMaterialInfos()) background.material = cameraBackground;
            var paletteMaterials = (PaletteConfig.ReorderableMaterialList)Get(Resources.Load<PaletteConfig>("Configs/PaletteConfig"), "paletteMaterials");
            Set(paletteMaterials[0], "target", decoration.GetComponent<MeshRenderer>().sharedMaterial);
            return config;
        }

        static GameObject DecorationPrefab() => Prefab("Decoration", go =>
        {
            go.AddComponent<ReusableObject>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Assets.Material("Decoration");
        });

        /// <summary>
        /// Ten levels, one unit deep: a button every 0.1 along z from -0.5, the path guides that
        /// decorations keep off, the ground and the four-vertex gradient toward the next chunk.
        /// </summary>
        static GameObject RoadMapChunkPrefab() => Prefab("RoadMapChunk", go =>
        {
            go.AddComponent<RoadMapChunk>();
            var t = go.transform;
            var buttons = Obj("Buttons", t).transform;
            var guides = Obj("DecorationGuides", t).transform;
            for (int i = 0; i < RoadMapChunk.LEVEL_COUNT; i++)
            {
                var position = new Vector3(0f, 0f, -0.5f + i * 0.1f);
                var button = Obj("Button" + (i + 1), buttons, typeof(RoadMapLevelButton)).transform;
                button.localPosition = position;
                var top = Obj("Top", button).transform;
                Obj("Text", Obj("Current", top).transform, typeof(TextMeshPro));
                Obj("Text", Obj("Unlocked", top).transform, typeof(TextMeshPro));
                Obj("Locked", top);
                var bottom = Obj("Bottom", button).transform;
                Obj("Finished", bottom);
                Obj("Unfinished", bottom);
                Obj("Current", bottom);
                Obj("Circle", button).AddComponent<SpriteRenderer>().sprite = BlankSprite();
                Obj("Guide" + (i + 1), guides).transform.localPosition = position;
            }
            Obj("Decorations", t);
            Obj("Ground", t).AddComponent<MeshRenderer>().sharedMaterial = Assets.Material("RoadMapGround");
            var mesh = new Mesh { name = "RoadMapGradient" };
            mesh.vertices = new[] { new Vector3(-1f, 0f, -0.5f), new Vector3(1f, 0f, -0.5f), new Vector3(-1f, 0f, 0.5f), new Vector3(1f, 0f, 0.5f) };
            var gradient = Obj("Gradient", t);
            gradient.AddComponent<MeshFilter>().sharedMesh = mesh;
            gradient.AddComponent<MeshRenderer>();
        });
    }
}
