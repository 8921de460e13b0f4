/*
 * Plays the particle effects that carry gems and keys from the game world to the HUD counters, and
 * reports each arriving particle as an event. Each gem request takes a particle system and force
 * field pair from a first-in-first-out pool, emits its particles in small bursts and returns the
 * pair once it is empty; a new pair is instantiated when the pool is empty. Endless coroutines
 * kill the particles that reach their target and raise ItemParticleAbsorbed for gems, which
 * GemGroup listens for, and KeyCountChanged for keys, which KeyGroup listens for. Start builds the
 * pool and finds the key effect, so AddKey and Clear depend on it having run.
 */
using Events;
using Events.Core;
using UnityEngine;
using Events.ChestRoom;
using System;
using System.Collections;
using System.Collections.Generic;
using Events.UI;


public class InventoryEffectsManager : MonoBehaviour
{
    public static InventoryEffectsManager instance;

    private const int GEM_PARTICLE_SYSTEMS_POOL_SIZE = 3;

    private Transform gemParticleSystemsParent;

    private List<ParticleSystem> gemParticleSystems;

    private Transform gemForceFieldsParent;

    private List<ParticleSystemForceField> gemForceFields;

    private GameObject gemParticleSystemPrefab;

    private GameObject gemParticleSystemForceFieldPrefab;

    /// <summary>
    /// Idle gem pairs. Each pair's particle system has its own force field as an external
    /// influence.
    /// </summary>
    private List<KeyValuePair<ParticleSystem, ParticleSystemForceField>> availableGemEffects;

    private ParticleSystem keyEffect;

    private ParticleSystemForceField keyForceField;

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Start()
    {
        EventManager.instance.AddListener<End>(this, OnEnd);
        EventManager.instance.AddListener<AddItemParticlesWorld>(this, AddItems);
        InitGemParticleSystems();
        keyEffect = base.transform.Find("KeyParticles").GetComponent<ParticleSystem>();
        keyForceField = base.transform.Find("KeyForceField").GetComponent<ParticleSystemForceField>();
        StartCoroutine(UpdateKeyParticlesDeath(keyEffect, keyForceField.transform.position));
    }

    private void OnEnd()
    {
        Clear();
    }

    private void AddItems(AddItemParticlesWorld data)
    {
        if (data.id != BasicItems.GEM)
        {
            return;
        }
        // The pair goes back to the pool only when the gravity coroutine finishes, so overlapping
        // requests each get their own pair.
        KeyValuePair<ParticleSystem, ParticleSystemForceField> effect = GetNextAvailableGemEffect();
        StartCoroutine(EmitGems(data.position, data.particleCount, effect));
        StartCoroutine(UpdateGemParticlesGravity(effect.Key, effect.Value, delegate
        {
            availableGemEffects.Add(new KeyValuePair<ParticleSystem, ParticleSystemForceField>(effect.Key, effect.Value));
        }));
    }

    public void AddKey(Vector3 worldPosition)
    {
        // The key is emitted at the UI position of the world point, but the effect keeps its own
        // depth.
        Vector2 vector = WorldToUi(worldPosition);
        keyEffect.transform.position = new Vector3(vector.x, vector.y, keyEffect.transform.position.z);
        keyEffect.Emit(1);
        Vector3 position = keyForceField.transform.position;
        position.z = keyForceField.transform.position.z;
        keyForceField.transform.position = position;
    }

    public void Clear()
    {
        for (int i = 0; i < gemParticleSystems.Count; i++)
        {
            gemParticleSystems[i].Clear();
        }
        keyEffect.Clear();
    }

    private void InitGemParticleSystems()
    {
        gemParticleSystemsParent = base.transform.Find("GemParticleSystems");
        gemParticleSystemPrefab = gemParticleSystemsParent.GetChild(0).gameObject;
        gemForceFieldsParent = base.transform.Find("GemForceFields");
        gemParticleSystemForceFieldPrefab = gemForceFieldsParent.GetChild(0).gameObject;

        // The first child of each parent serves as the template and as a pool member, so two
        // copies make up the pool of three pairs. Systems and fields are paired by child index, so
        // both parents must hold the same number of children.
        for (int i = 0; i < Mathf.Max(0, 3 - 1); i++)
        {
            UnityEngine.Object.Instantiate(gemParticleSystemPrefab, gemParticleSystemsParent);
            UnityEngine.Object.Instantiate(gemParticleSystemForceFieldPrefab, gemForceFieldsParent);
		}
        gemParticleSystems = new List<ParticleSystem>(3);
        gemForceFields = new List<ParticleSystemForceField>(3);
        availableGemEffects = new List<KeyValuePair<ParticleSystem, ParticleSystemForceField>>();
        for (int i = 0; i < gemParticleSystemsParent.childCount; i++)
        {
            gemParticleSystems.Add(gemParticleSystemsParent.GetChild(i).GetComponent<ParticleSystem>());
            gemForceFields.Add(gemForceFieldsParent.GetChild(i).GetComponent<ParticleSystemForceField>());
            gemParticleSystems[i].externalForces.AddInfluence(gemForceFields[i]);
            // Every pair starts inactive with its death-watch coroutine already running; that
            // coroutine skips the frames in which its system is inactive.
            InitNewGemEffect(gemParticleSystems[i], gemForceFields[i]);
        }
    }

    private void InitNewGemEffect(ParticleSystem particleSystem, ParticleSystemForceField forceField)
    {
        availableGemEffects.Add(new KeyValuePair<ParticleSystem, ParticleSystemForceField>(particleSystem, forceField));
        particleSystem.gameObject.SetActive(value: false);
        forceField.gameObject.SetActive(value: false);
        StartCoroutine(UpdateGemParticlesDeath(particleSystem, gemForceFieldsParent.position));
    }

    private KeyValuePair<ParticleSystem, ParticleSystemForceField> GetNextAvailableGemEffect()
    {
        // Pairs leave from the front and return at the back, so the pair idle longest is reused
        // first.
        if (availableGemEffects.Count > 0)
        {
            KeyValuePair<ParticleSystem, ParticleSystemForceField> result = availableGemEffects[0];
            availableGemEffects.RemoveAt(0);
            result.Key.gameObject.SetActive(value: true);
            result.Value.gameObject.SetActive(value: true);
            return result;
        }
        ParticleSystem component = UnityEngine.Object.Instantiate(gemParticleSystemPrefab, gemParticleSystemsParent).GetComponent<ParticleSystem>();
		ParticleSystemForceField component2 = UnityEngine.Object.Instantiate(gemParticleSystemForceFieldPrefab, gemForceFieldsParent).GetComponent<ParticleSystemForceField>();
		// A clone copies the template's influence list, so its first entry is dropped before the
		// clone's own field is added.
		component.externalForces.RemoveInfluence(0);
        component.externalForces.AddInfluence(component2);
        StartCoroutine(UpdateGemParticlesDeath(component, gemForceFieldsParent.position));
        return new KeyValuePair<ParticleSystem, ParticleSystemForceField>(component, component2);
    }

    private static Vector2 WorldToUi(Vector3 worldPosition)
    {
        // Maps the world point to main-camera viewport coordinates (0 to 1) and spreads them over
        // the orthographic UI camera's view around its position. With viewport x 0.75,
        // orthographicSize 5, aspect 2 and the camera at x 0, the result is 0 + 0.25 * 5 * 2 * 2 =
        // 5.
        Camera component = GameObject.Find("UICamera").GetComponent<Camera>();
        Vector2 vector = Camera.main.WorldToViewportPoint(worldPosition);
        return new Vector2(component.transform.position.x + (vector.x - 0.5f) * component.orthographicSize * 2f * component.aspect, component.transform.position.y + (vector.y - 0.5f) * component.orthographicSize * 2f);
    }

    private IEnumerator EmitGems(Vector3 position, int particleCount, KeyValuePair<ParticleSystem, ParticleSystemForceField> effect)
    {
        // Particles leave two at a time every 0.03 real seconds; seven particles go out as 2, 2, 2
        // and 1 over four steps.
        int step = 2;
        while (particleCount > 0)
        {
            int num = Mathf.Min(step, particleCount);
            effect.Key.transform.position = new Vector3(position.x, position.y, effect.Key.transform.position.z);
            effect.Key.Emit(num);
            particleCount -= num;
            yield return new WaitForSecondsRealtime(0.03f);
        }
    }

    private static IEnumerator UpdateGemParticlesGravity(ParticleSystem particleSystem, ParticleSystemForceField forceField, Action callback)
    {
        forceField.gameObject.SetActive(value: true);
        // After half a second the particles are read and written back unchanged. The pair then
        // stays in use for at least two more seconds and until its last particle is gone, and the
        // callback returns it to the pool just before both objects are turned off in the same
        // frame.
        yield return new WaitForSecondsRealtime(0.5f);
        ParticleSystem.Particle[] array = new ParticleSystem.Particle[particleSystem.particleCount];
        particleSystem.GetParticles(array, particleSystem.particleCount);
        particleSystem.SetParticles(array, particleSystem.particleCount);
        yield return new WaitForSecondsRealtime(2f);
        while (particleSystem.particleCount > 0)
        {
            yield return null;
        }
        callback();
        particleSystem.gameObject.SetActive(value: false);
        forceField.gameObject.SetActive(value: false);
    }

    private static IEnumerator UpdateKeyParticlesDeath(ParticleSystem particleSystem, Vector3 targetPosition)
    {
        // Runs for the manager's lifetime and has room for ten particles. A particle within one
        // unit of the target, less than one unit below it or anywhere above it is killed, and each
        // kill raises KeyCountChanged with the current key count.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[10];
        while (true)
        {
            particleSystem.GetParticles(particles, particleSystem.particleCount);
            bool flag = false;
            for (int i = 0; i < particleSystem.particleCount; i++)
            {
                if (Vector2.Distance(targetPosition, particles[i].position) <= 1f || targetPosition.y - particles[i].position.y <= 1f)
                {
                    // A remaining lifetime of zero, written back through SetParticles, removes the
                    // particle.
                    particles[i].remainingLifetime = 0f;
                    EventManager.instance.Call(new KeyCountChanged(ChestRoomManager.instance.GetKeyCount()));
                    if (!flag)
                    {
                        flag = true;
                    }
                }
            }
            if (flag)
            {
                particleSystem.SetParticles(particles, particleSystem.particleCount);
            }
            yield return null;
        }
    }

    private static IEnumerator UpdateGemParticlesDeath(ParticleSystem particleSystem, Vector3 targetPosition)
    {
        // Room for 300 particles per system. The target is the position of the force-field parent
        // when the coroutine starts. A particle within one unit of it, or at or above its height,
        // is killed and raises one ItemParticleAbsorbed, so GemGroup's feedback runs once for each
        // arriving gem.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[300];
        while (true)
        {
            if (!Ui.IsActive(particleSystem.gameObject))
            {
                yield return null;
                continue;
            }
            particleSystem.GetParticles(particles, particleSystem.particleCount);
            bool flag = false;
            for (int i = 0; i < particleSystem.particleCount; i++)
            {
                if (Vector2.Distance(targetPosition, particles[i].position) <= 1f || targetPosition.y - particles[i].position.y <= 0f)
                {
                    particles[i].remainingLifetime = 0f;
                    EventManager.instance.Call(new ItemParticleAbsorbed(BasicItems.GEM));
                    if (!flag)
                    {
                        flag = true;
                    }
                }
            }
            if (flag)
            {
                particleSystem.SetParticles(particles, particleSystem.particleCount);
            }
            yield return null;
        }
    }
}
