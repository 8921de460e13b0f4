// Stand-in for the NavMeshComponents package (NavMeshSurface, NavMeshLink): they keep their settings; no NavMesh is baked.
namespace UnityEngine.AI {
    public class NavMeshSurface : Behaviour {
        /// <summary>Bakes nothing: agents here walk straight without a NavMesh.</summary>
        public void BuildNavMesh() { }
    }

    public class NavMeshLink : Behaviour {
        public Vector3 startPoint { get; set; } = new Vector3(0f, 0f, -2.5f);
        public Vector3 endPoint { get; set; } = new Vector3(0f, 0f, 2.5f);
        public float width { get; set; }
        public bool bidirectional { get; set; } = true;

        /// <summary>Re-registers the link after a change; there is no NavMesh to update.</summary>
        public void UpdateLink() { }
    }
}
