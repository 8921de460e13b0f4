using UnityEngine;

/// <summary>
/// Marks a bone subtree that the ragdoll leaves out of its pose store and blend.
/// </summary>
public class NotBodyPart : MonoBehaviour
{
}
