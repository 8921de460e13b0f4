/*
 * Spawns and plays a splash particle effect wherever a collider enters this water trigger.
 */
using UnityEngine;

public class Water : MonoBehaviour
{
    [SerializeField]
    private GameObject splashEffect;
    private Material seaMaterial;
    private Material tmp;

    private void Awake()
    {
        // Accessing .material gives this renderer its own material instance.
        seaMaterial = GetComponent<MeshRenderer>().material;
    }

    void OnTriggerEnter(Collider other)
    {
        var spawnPosition = other.transform.position;
        // The splash is parented to the water's parent, not the water itself.
        GameObject splash = Instantiate(splashEffect, spawnPosition, Quaternion.identity, transform.parent);
        splash.GetComponent<ParticleSystem>().Play();
    }
}
