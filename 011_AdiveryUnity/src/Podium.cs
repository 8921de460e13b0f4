/*
 * Holds podium rank transforms and an offset, and on ShowConfetti activates and plays every
 * confetti particle system.
 */
using UnityEngine;

public class Podium : MonoBehaviour
{
    public float zOffset = 2.5f;
    public Transform[] ranks;

    [SerializeField] private ParticleSystem[] confettiParticles;

    public void ShowConfetti()
    {
        for (var i = 0; i < confettiParticles.Length; i++)
        {
            confettiParticles[i].gameObject.SetActive(true);
            confettiParticles[i].Play();
        }
    }
}
