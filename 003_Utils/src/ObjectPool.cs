/*
 * Keeps free instances of prefabs for reuse instead of instantiating and destroying them. Start
 * builds the lookup tables and an inactive holder object, then queues InitPool with
 * ResourceManager, which runs the subclass's Init and pre-creates each configured pool. The
 * Core.Init event trims pools back to their configured size and starts refill coroutines for
 * auto-expanding entries. Callers take objects by prefab or by ReusableObject id and return them
 * with Recycle, either at once or after a timer ticked in Update. The by-id table stores the same
 * list instances as the by-prefab table, so both lookups draw from one set of free objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ObjectPool : MonoBehaviour
{
    /// <summary>
    /// A pending recycle. Its timer counts down in seconds, on unscaled time when realtime is set
    /// and on scaled game time otherwise.
    /// </summary>
    private class DelayedRecycle
    {
        public GameObject target;
        public float timer;
        public bool realtime;
    }

    private class PoolInitTime
    {
        public PooledPrefab prefab;
        public double time;
    }

    /// <summary>
    /// With poolSize 20, refilling starts when fewer than 10 are free (0.5). Each refill raises the
    /// target by 20 (1.0), up to a cap of 200 (10).
    /// </summary>
    private const float POOL_SIZE_INCREMENT_RATIO = 1f;
    private const float MAX_INCREASED_POOL_SIZE_RATIO = 10f;
    private const float EXPAND_THRESHOLD_RATIO = 0.5f;
    private const bool DEBUG = false;

    [SerializeField] private PooledPrefab[] pooledPrefabs;
    /// <summary>
    /// When set, objects handed out are switched active. Otherwise they keep their own active flag
    /// and callers must activate them.
    /// </summary>
    [SerializeField] private bool activateObjectsOnGet;

    /// <summary>
    /// Holds only free instances, keyed by the prefab asset. Taking an object removes it from its
    /// list.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> poolByObject;
    /// <summary>
    /// Filled only for non-empty ids. The first prefab seen with a given id keeps it.
    /// </summary>
    private Dictionary<string, List<GameObject>> poolById;
    private Dictionary<string, GameObject> idToPrefab;
    private List<DelayedRecycle> delayedRecycles;
    /// <summary>
    /// Because this holder is inactive, anything parented under it is inactive in the hierarchy
    /// whatever its own flag.
    /// </summary>
    private Transform objectsParent;
    private List<Coroutine> coroutines;
    private List<PoolInitTime> poolInitTimes;

    protected abstract void Init();

    protected virtual void Start()
    {
        poolByObject = new Dictionary<GameObject, List<GameObject>>();
        poolById = new Dictionary<string, List<GameObject>>();
        idToPrefab = new Dictionary<string, GameObject>();
        delayedRecycles = new List<DelayedRecycle>();

        GameObject goObj = new GameObject(GetType() + "Objects");
        goObj.transform.SetParent(transform);
        goObj.SetActive(false);
        objectsParent = goObj.transform;

        // Pools are filled only when the loading queue runs InitPool. A by-prefab request before
        // then finds no pool and instantiates a fresh object.
        ResourceManager.instance.AddToLoadingQueue(InitPool, GetType() + "-ObjectPool");

        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
    }

    protected virtual void Update()
    {
        UpdateDelayedRecycles();
    }

    /// <summary>
    /// Returns a free instance or a new one, moved under parent and given OnStart.
    /// </summary>
    public GameObject GetObject(GameObject prefab, Transform parent = null)
    {
        return GetFromPool(prefab, parent);
    }

    public GameObject GetObject(string id, Transform parent = null)
    {
        return GetFromPool(id, parent);
    }

    /// <summary>
    /// The result stays under the hidden holder with no OnStart call. Activate must be called
    /// before use.
    /// </summary>
    public GameObject GetObjectInactive(GameObject prefab)
    {
        return GetFromPool(prefab, null, false);
    }

    public GameObject GetObjectInactive(string id)
    {
        return GetFromPool(id, null, false);
    }

    /// <summary>
    /// Objects without ReusableObject are logged and left untouched.
    /// </summary>
    public void Recycle(GameObject usedObject)
    {
        var reusable = usedObject.GetComponent<ReusableObject>();
        if (reusable == null)
        {
            Debug.LogError("The object \"" + usedObject.name + "\" can't be recycled as it is not reusable");
            return;
        }

        // Clear any transform changes
        usedObject.transform.rotation = Quaternion.identity;

        // OnRecycle runs while the object is still under its current parent, before it is hidden
        // under the holder.
        reusable.OnRecycle();

        usedObject.transform.SetParent(objectsParent, false);

        // Objects whose recorded prefab is null are moved under the holder but not added to any
        // pool.
        AddToPools(reusable);
    }

    /// <summary>
    /// The object stays in use until UpdateDelayedRecycles sees the timer reach zero. A delay of 0
    /// recycles it on the next Update.
    /// </summary>
    public void Recycle(GameObject target, float delay, bool realtime = false)
    {
        DelayedRecycle delayedRecycle = new DelayedRecycle()
        {
            target = target,
            timer = delay,
            realtime = realtime
        };
        delayedRecycles.Add(delayedRecycle);
    }

    /// <summary>
    /// Local values are kept on reparenting. OnStart runs after any activation, so the hook sees
    /// the object already active.
    /// </summary>
    public void Activate(GameObject target, Transform newParent)
    {
        target.transform.SetParent(newParent, false);

        if (activateObjectsOnGet && !target.activeSelf)
        {
            target.SetActive(true);
        }

        target.GetComponent<ReusableObject>().OnStart();
    }

    private void InitPool()
    {
        // The subclass Init runs first, so it can set up pools for extra prefabs with
        // InitPoolForPrefab before the configured ones.
        Init();

        if (pooledPrefabs == null)
        {
            return;
        }

        for (int i = 0; i < pooledPrefabs.Length; i++)
        {
            double start = Time.realtimeSinceStartupAsDouble;

            if (pooledPrefabs[i].prefab == null)
            {
                Debug.LogError("Prefab " + i + " in " + GetType() + " is missing");
                continue;
            }

            // Entries with a missing prefab or a pool size of 0 are logged and skipped. This also
            // keeps InitPoolForPrefab from receiving a count of 0.
            if (pooledPrefabs[i].poolSize == 0)
            {
                Debug.LogError("Pool size for \"" + pooledPrefabs[i].prefab.name + "\" is 0.");
                continue;
            }

            InitPoolForPrefab(pooledPrefabs[i].prefab, pooledPrefabs[i].poolSize);
        }
    }

    /// <summary>
    /// Returns null for an out-of-range index instead of throwing.
    /// </summary>
    protected PooledPrefab GetPooledPrefab(int index)
    {
        if (index < 0 || index >= pooledPrefabs.Length)
        {
            return null;
        }

        return pooledPrefabs[index];
    }

    protected GameObject GetPrefab(string id)
    {
        if (!idToPrefab.ContainsKey(id))
        {
            // After this log, the indexer below still throws KeyNotFoundException.
            Debug.LogError("Prefab with id \"" + id + "\" not found.");
        }

        return idToPrefab[id];
    }

    /// <summary>
    /// The prefab must carry a ReusableObject and count must be at least 1. AddToPoolsBatched reads
    /// targets[0]. Calling it again for the same prefab adds more instances to the same list.
    /// </summary>
    protected void InitPoolForPrefab(GameObject prefab, int count)
    {
        if (prefab == null)
        {
            return;
        }

        if (!poolByObject.ContainsKey(prefab))
        {
            poolByObject.Add(prefab, new List<GameObject>());
        }

        string id = prefab.GetComponent<ReusableObject>().Id;
        if (id != "" && !poolById.ContainsKey(id))
        {
            poolById.Add(id, poolByObject[prefab]);
            idToPrefab.Add(id, prefab);
        }

        var gameObjectsArray = new GameObject[count];
        var reusableArray = new ReusableObject[count];
        for (int n = 0; n < count; n++)
        {
            // Created inactive under the holder: only OnCreate runs, not OnStart.
            gameObjectsArray[n] = CreateObject(prefab, objectsParent, false);
            reusableArray[n] = gameObjectsArray[n].GetComponent<ReusableObject>();
        }
        AddToPoolsBatched(reusableArray);
    }

    /// <summary>
    /// A pooled hit goes through Activate. A miss creates a new object, which also gets OnStart
    /// when activate is true. With activate false, either result stays under the holder.
    /// </summary>
    protected GameObject GetFromPool(GameObject prefab, Transform parent, bool activate = true)
    {
        GameObject result = FindInPool(prefab);

        if (result)
        {
            if (activate)
            {
                // Activate immediately if not already active
                Activate(result, parent);
            }

            return result;
        }

        return CreateObject(prefab, parent, activate);
    }

    protected GameObject GetFromPool(string id, Transform parent, bool activate = true)
    {
        GameObject result = FindInPool(id);

        if (result)
        {
            if (activate)
            {
                // Activate immediately if not already active
                Activate(result, parent);
            }

            return result;
        }

        // A miss builds from idToPrefab, so the id must already be registered by a pool setup or a
        // recycle.
        return CreateObject(idToPrefab[id], parent, activate);
    }

    /// <summary>
    /// The instance is created under the holder first and is moved to parent only when activating,
    /// so inactive requests stay hidden. Returns null if instantiation throws or the component is
    /// missing. In that second case the instance remains under the holder.
    /// </summary>
    private GameObject CreateObject(GameObject prefab, Transform parent, bool activate)
    {
        GameObject result;

        try
        {
            result = Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.identity, objectsParent);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Exception while trying to create instance of \"" + prefab.name + "\": " + e.ToString());
            return null;
        }

        if (activate)
        {
            result.transform.SetParent(parent, false);
        }

        ReusableObject reusableComponent = result.GetComponent<ReusableObject>();
        if (!reusableComponent)
        {
            Debug.LogError("Object \"" + prefab.name + "\" doesn't have a ReusableObject component.");
            return null;
        }

        // Recording the source prefab lets Recycle return the object to the right pool.
        reusableComponent.SetPrefab(prefab);
        reusableComponent.OnCreate();

        if (activate)
        {
            // Here OnStart runs before the object is switched active, the reverse of Activate.
            reusableComponent.OnStart();

            if (activateObjectsOnGet && !reusableComponent.gameObject.activeSelf)
            {
                reusableComponent.gameObject.SetActive(true);
            }
        }

        return result;
    }

    private GameObject FindInPool(GameObject prefab)
    {
        if (!poolByObject.ContainsKey(prefab))
        {
            return null;
        }

        return FindInList(poolByObject[prefab]);
    }

    private GameObject FindInPool(string id)
    {
        if (!poolById.ContainsKey(id))
        {
            return null;
        }

        return FindInList(poolById[id]);
    }

    private GameObject FindInList(List<GameObject> list)
    {
        if (list.Count == 0)
        {
            return null;
        }

        // Hands out the oldest free entry first.
        GameObject result = list[0];
        list.RemoveAt(0);

        return result;
    }

    private void UpdateDelayedRecycles()
    {
        for (int i = 0; i < delayedRecycles.Count; i++)
        {
            delayedRecycles[i].timer -= delayedRecycles[i].realtime ? GameTime.UnscaledDeltaTime : GameTime.DeltaTime;
            if (delayedRecycles[i].timer <= 0)
            {
                // A target destroyed meanwhile, e.g. by a scene unload, is only dropped.
                if (delayedRecycles[i].target != null)
                {
                    Recycle(delayedRecycles[i].target);
                }
                // Stepping i back after the removal keeps the next entry from being skipped.
                delayedRecycles.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Keeps a pool topped up. With poolSize 20, nothing happens while 10 or more are free. When
    /// the count drops below 10, the target rises to 40, then 60 on the next drop, up to 200, and
    /// it never falls back. One object is made per pass: one per frame below 20, one every two
    /// frames from 20 up to the target. Refilling stops when the target is reached.
    /// </summary>
    private IEnumerator UpdateRefill(PooledPrefab prefab)
    {
        int refillThreshold = (int)(prefab.poolSize * EXPAND_THRESHOLD_RATIO);
        int maxRefill = prefab.poolSize;
        List<GameObject> pool = poolByObject[prefab.prefab];
        bool refilling = false;

        // Spread checks among frames
        if (Random.value > 0.5f)
        {
            yield return 0;
        }

        while (true)
        {
            yield return 0;

            if ((!refilling && pool.Count >= refillThreshold) || (refilling && pool.Count >= maxRefill))
            {
                if (refilling)
                {
                    refilling = false;
                }
                continue;
            }

            if (!refilling && pool.Count < refillThreshold)
            {
                refilling = true;
                maxRefill += (int)(prefab.poolSize * POOL_SIZE_INCREMENT_RATIO);
                maxRefill = Mathf.Min((int)(prefab.poolSize * MAX_INCREASED_POOL_SIZE_RATIO), maxRefill);
            }

            GameObject result = CreateObject(prefab.prefab, null, false);
            if (result == null)
            {
                Debug.LogError("Cancelling refill for \"" + prefab.prefab.name + "\" since instantiation was unsuccessful");
                // A failed instantiation ends this pool's refilling until the next Init event
                // restarts it.
                yield break;
            }
            result.transform.SetParent(objectsParent, false);
            pool.Add(result);

            if (pool.Count >= prefab.poolSize)
            {
                if (pool.Count < maxRefill)
                {
                    yield return 0;
                }
            }
        }
    }

    private void OnInit()
    {
        // Stopping earlier refills first keeps repeated Init events from stacking refill
        // coroutines.
        StopInternalCoroutines();

        coroutines = new List<Coroutine>();

        for (int i = 0; i < pooledPrefabs.Length; i++)
        {
            // A missing prefab was already reported by InitPool.
            if (pooledPrefabs[i].prefab == null)
            {
                continue;
            }

            if (!poolByObject.ContainsKey(pooledPrefabs[i].prefab))
            {
                Debug.LogError("Pool for prefab \"" + pooledPrefabs[i].prefab.name + "\" not found.");
                continue;
            }

            List<GameObject> pool = poolByObject[pooledPrefabs[i].prefab];

            // Trims objects added by refills or recycles back to the configured size, destroying
            // the oldest free ones first.
            while (pool.Count > pooledPrefabs[i].poolSize)
            {
                Destroy(pool[0]);
                pool.RemoveAt(0);
            }

            if (pooledPrefabs[i].autoExpand)
            {
                Coroutine coroutine = StartCoroutine(UpdateRefill(pooledPrefabs[i]));
                coroutines.Add(coroutine);
            }
        }
    }

    private void StopInternalCoroutines()
    {
        if (coroutines == null)
        {
            return;
        }

        for (int i = 0; i < coroutines.Count; i++)
        {
            if (coroutines[i] != null)
            {
                try
                {
                    StopCoroutine(coroutines[i]);
                }
                catch { }
            }
        }
    }

    private void AddToPools(ReusableObject target)
    {
        GameObject prefab = target.GetPrefab();

        if (prefab == null)
        {
            return;
        }

        if (!poolByObject.ContainsKey(prefab))
        {
            poolByObject.Add(prefab, new List<GameObject>());
        }

        poolByObject[prefab].Add(target.gameObject);

        // The first recycled object carrying an id registers it when pool setup did not.
        if (target.Id != "" && !poolById.ContainsKey(target.Id))
        {
            poolById.Add(target.Id, poolByObject[prefab]);
            idToPrefab.Add(target.Id, prefab);
        }
    }

    private void AddToPoolsBatched(ReusableObject[] targets)
    {
        // Every target is taken to share the prefab and id of the first element.
        GameObject prefab = targets[0].GetPrefab();

        if (prefab == null)
        {
            return;
        }

        if (!poolByObject.ContainsKey(prefab))
        {
            poolByObject.Add(prefab, new List<GameObject>());
        }

        if (targets[0].Id != "" && !poolById.ContainsKey(targets[0].Id))
        {
            poolById.Add(targets[0].Id, poolByObject[prefab]);
            idToPrefab.Add(targets[0].Id, prefab);
        }

        int amount = targets.Length;
        for (int i = 0; i < amount; i++)
        {
            poolByObject[prefab].Add(targets[i].gameObject);
        }
    }
}

/// <summary>
/// One Inspector entry: which prefab to pool, how many to pre-create, and whether refill coroutines
/// keep it topped up.
/// </summary>
[System.Serializable]
public class PooledPrefab
{
#pragma warning disable 0414
    [SerializeField] private string name;
#pragma warning restore 0414

    public GameObject prefab;
    public int poolSize;
    public bool autoExpand;
}
