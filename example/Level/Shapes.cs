using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// Plain placeholder shapes for the level's prefabs and maps: boxes that are colliders, boxes that
    /// are drawn, and the project's layers.
    /// </summary>
    public static class Shapes
    {
        public const int Ground = 8;
        public const int Bone = 9;
        public const int Craft = 10;

        public static LayerMask Mask(int layer) => new LayerMask { value = 1 << layer };

        /// <summary>A child at a local position.</summary>
        public static GameObject At(string name, Transform parent, Vector3 position, int layer = 0)
        {
            var go = Obj(name, parent);
            go.transform.localPosition = position;
            go.layer = layer;
            return go;
        }

        public static GameObject At(string name, GameObject parent, Vector3 position, int layer = 0) => At(name, parent.transform, position, layer);

        /// <summary>A box collider on go, in go's own space.</summary>
        public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        /// <summary>A drawn unit cube, scaled to size, with one material.</summary>
        public static MeshRenderer Mesh(string name, Transform parent, Vector3 position, Vector3 size, Material material, int layer = 0)
        {
            var go = At(name, parent, position, layer);
            go.transform.localScale = size;
            go.AddComponent<MeshFilter>();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            return renderer;
        }

        public static MeshRenderer Mesh(string name, GameObject parent, Vector3 position, Vector3 size, Material material, int layer = 0) =>
            Mesh(name, parent.transform, position, size, material, layer);

        /// <summary>A particle system that only emits when the code asks it to.</summary>
        public static ParticleSystem Particles(string name, Transform parent, Vector3 position)
        {
            var particles = At(name, parent, position).AddComponent<ParticleSystem>();
            var main = particles.main;
            main.playOnAwake = false;
            main.loop = false;
            var emission = particles.emission;
            emission.rateOverTime = 0f;
            return particles;
        }

        public static ParticleSystem Particles(string name, GameObject parent, Vector3 position) => Particles(name, parent.transform, position);
    }
}
