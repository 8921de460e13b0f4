using UnityEngine;

/// <summary>
/// Marks a ground collider where no brick is placed.
/// </summary>
public class NotCollectiblePlace : MonoBehaviour
{
}
