// Stand-in for UnityEngine's renderers, meshes and mesh filters: they keep materials, colours and positions, report bounds, and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine {
    public class Renderer : Component {
        Material[] materialSlots = new Material[0];
        // Per-renderer copies made by `material`/`materials`; readonly, so a cloned renderer makes its own copies again.
        readonly HashSet<Material> ownCopies = new HashSet<Material>();

        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public int sortingOrder { get; set; }

        public Material sharedMaterial {
            get => materialSlots.Length > 0 ? materialSlots[0] : null;
            set {
                if (materialSlots.Length == 0) materialSlots = new Material[1];
                materialSlots[0] = value;
            }
        }

        /// <summary>A copy of the slots; change them through the setter.</summary>
        public Material[] sharedMaterials {
            get => (Material[])materialSlots.Clone();
            set => materialSlots = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>The first material, copied for this renderer on first access, as Unity does.</summary>
        public Material material {
            get {
                if (materialSlots.Length == 0 || materialSlots[0] == null) return null;
                return OwnCopy(0);
            }
            set {
                sharedMaterial = value;
                if (value != null) ownCopies.Add(value);
            }
        }

        public Material[] materials {
            get {
                for (int i = 0; i < materialSlots.Length; ++i) {
                    if (materialSlots[i] != null) OwnCopy(i);
                }
                return (Material[])materialSlots.Clone();
            }
            set {
                sharedMaterials = value;
                foreach (var m in materialSlots) {
                    if (m != null) ownCopies.Add(m);
                }
            }
        }

        Material OwnCopy(int slot) {
            var m = materialSlots[slot];
            if (ownCopies.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            materialSlots[slot] = copy;
            ownCopies.Add(copy);
            return copy;
        }

        /// <summary>The world-space box around the renderer: its local box (a unit cube unless the mesh or sprite says otherwise) through the transform.</summary>
        public Bounds bounds {
            get {
                var local = LocalBounds();
                var t = transform;
                var min = local.min;
                var max = local.max;
                Bounds result = default;
                for (int i = 0; i < 8; ++i) {
                    var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    var world = t.TransformPoint(corner);
                    if (i == 0) result = new Bounds(world, Vector3.zero);
                    else result.Encapsulate(world);
                }
                return result;
            }
        }

        internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.one);

        internal static Bounds MeshOrCube(Mesh mesh) =>
            mesh != null && mesh.vertexCount > 0 ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
    }

    public class MeshRenderer : Renderer {
        internal override Bounds LocalBounds() {
            var filter = GetComponent<MeshFilter>();
            return MeshOrCube(filter != null ? filter.sharedMesh : null);
        }
    }

    public class SkinnedMeshRenderer : Renderer {
        public Mesh sharedMesh { get; set; }

        internal override Bounds LocalBounds() => MeshOrCube(sharedMesh);
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }

        internal override Bounds LocalBounds() => sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public class LineRenderer : Renderer {
        Vector3[] points = new Vector3[0];

        public int positionCount {
            get => points.Length;
            set {
                var resized = new Vector3[Mathf.Max(0, value)];
                System.Array.Copy(points, resized, Mathf.Min(points.Length, resized.Length));
                points = resized;
            }
        }

        public bool useWorldSpace { get; set; } = true;

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position) => points[index] = position;

        public Vector3 GetPosition(int index) => points[index];

        public void SetPositions(Vector3[] positions) {
            int n = Mathf.Min(positions.Length, points.Length);
            System.Array.Copy(positions, points, n);
        }

        /// <summary>
        /// Line widths are ignored, so a straight line gives a box with no thickness, unlike Unity,
        /// whose line bounds include the width.
        /// </summary>
        internal override Bounds LocalBounds() {
            if (points.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var t = transform;
            var b = new Bounds(Local(points[0], t), Vector3.zero);
            for (int i = 1; i < points.Length; ++i) b.Encapsulate(Local(points[i], t));
            return b;
        }

        Vector3 Local(Vector3 p, Transform t) => useWorldSpace ? t.InverseTransformPoint(p) : p;
    }

    /// <summary>Emitting trails keep no points here; Clear and the values set on them are kept.</summary>
    public class TrailRenderer : Renderer {
        public float time { get; set; } = 5f;

        public bool emitting { get; set; } = true;

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public int positionCount { get; private set; }

        public void Clear() => positionCount = 0;
    }

    public class MeshFilter : Component {
        // readonly, so a cloned filter copies the mesh again on its first `mesh` access.
        readonly List<Mesh> ownCopy = new List<Mesh>();

        public Mesh sharedMesh { get; set; }

        /// <summary>The mesh, copied for this filter on first access, as Unity does.</summary>
        public Mesh mesh {
            get {
                if (sharedMesh == null) {
                    sharedMesh = new Mesh();
                    ownCopy.Add(sharedMesh);
                }
                else if (!ownCopy.Contains(sharedMesh)) {
                    sharedMesh = new Mesh(sharedMesh) { name = sharedMesh.name + " Instance" };
                    ownCopy.Add(sharedMesh);
                }
                return sharedMesh;
            }
            set {
                sharedMesh = value;
                if (value != null) ownCopy.Add(value);
            }
        }
    }

    public sealed class Mesh : Object {
        Vector3[] vertexArray = new Vector3[0];
        Color[] colorArray = new Color[0];
        int[] triangleArray = new int[0];

        public Mesh() { name = ""; }

        internal Mesh(Mesh source) {
            vertexArray = (Vector3[])source.vertexArray.Clone();
            colorArray = (Color[])source.colorArray.Clone();
            triangleArray = (int[])source.triangleArray.Clone();
            bounds = source.bounds;
        }

        public int vertexCount => vertexArray.Length;

        /// <summary>Setting the vertices recalculates the bounds, as in Unity.</summary>
        public Vector3[] vertices {
            get => (Vector3[])vertexArray.Clone();
            set {
                vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Color[] colors {
            get => (Color[])colorArray.Clone();
            set {
                if (value != null && value.Length != 0 && value.Length != vertexArray.Length) {
                    Debug.LogError("Mesh.colors is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                    return;
                }
                colorArray = value == null ? new Color[0] : (Color[])value.Clone();
            }
        }

        public int[] triangles {
            get => (int[])triangleArray.Clone();
            // There is no index check and no bounds recalculation here, unlike Unity, which logs
            // an error when an index lies outside the vertices and recalculates the bounds when
            // triangles are assigned.
            set => triangleArray = value == null ? new int[0] : (int[])value.Clone();
        }

        public Bounds bounds { get; set; }

        public void RecalculateBounds() {
            if (vertexArray.Length == 0) {
                bounds = default;
                return;
            }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            for (int i = 1; i < vertexArray.Length; ++i) b.Encapsulate(vertexArray[i]);
            bounds = b;
        }
    }
}
