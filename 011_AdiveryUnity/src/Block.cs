/*
 * Holds a block's trigger, its physics collider and the mesh renderer material slot used for
 * coloring, all set in the Inspector.
 */
using UnityEngine;

public class Block : MonoBehaviour
{
    public Collider trigger;
    public Collider physicsCollider;
    public ColorableMeshRenderer colorable;

    [System.Serializable]
    public class ColorableMeshRenderer
    {
        [SerializeField] MeshRenderer meshRenderer;
        [SerializeField] int materialIndex;

        public MeshRenderer MeshRenderer
        {
            get => meshRenderer;
        }

        public int MaterialIndex
        {
            get => materialIndex;
        }
    }
}
