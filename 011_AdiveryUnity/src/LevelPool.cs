/*
 * Singleton that gives typed access to the prefabs registered under Pool.Objects indexes. Gems,
 * keys, power-ups and reusable bricks go through the base GetObject, while players, non-players,
 * collectible bricks, islands, buildings and dummies are freshly instantiated on each call.
 */
using UnityEngine;

public class LevelPool : ObjectPool
{
    public static LevelPool instance;

    void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    /// <summary>
    /// Left empty: this pool needs no setup of its own.
    /// </summary>
    protected override void Init()
    {
        
    }

    public GameObject GetGem(Transform parent = null)
    {
        return GetObject(GetPooledPrefab((int)Pool.Objects.GEM).prefab, parent);
    }

    public GameObject GetKey(Transform parent = null)
    {
        return GetObject(GetPooledPrefab((int)Pool.Objects.KEY).prefab, parent);
    }

    public GameObject GetPlayer(Transform parent = null)
    {
        return Instantiate(GetPooledPrefab((int)Pool.Objects.PLAYER).prefab, parent);
    }

    public GameObject GetNonPlayer(Transform parent = null)
    {
        return Instantiate(GetPooledPrefab((int)Pool.Objects.NON_PLAYER).prefab, parent);
    }

    /// <summary>
    /// Creates a new brick on every call and picks the bonus prefab on bonus levels.
    /// GetCollectibleBrickReusable instead goes through GetObject and always uses the regular
    /// prefab.
    /// </summary>
    public GameObject GetCollectibleBrick(Transform parent = null)
    {
        return Instantiate(
            LevelManager.instance.IsBonusLevel() ?
            GetPooledPrefab((int)Pool.Objects.BONUS_COLLECTIBLE_BRICK).prefab :
            GetPooledPrefab((int)Pool.Objects.COLLECTIBLE_BRICK).prefab,
            parent);
    }

    public GameObject GetCollectibleBrickReusable(Transform parent = null)
    {
        return GetObject(GetPooledPrefab((int)Pool.Objects.COLLECTIBLE_BRICK).prefab, parent);
    }

    public GameObject GetIsland(Transform parent = null)
    {
        return Instantiate(GetPooledPrefab((int)Pool.Objects.ISLAND).prefab, parent);
    }

    public GameObject GetBuilding(Transform parent = null)
    {
        return Instantiate(GetPooledPrefab((int)Pool.Objects.BUILDING).prefab, parent);
    }

    public GameObject GetDummy(Transform parent = null)
    {
        return Instantiate(GetPooledPrefab((int)Pool.Objects.DUMMY).prefab, parent);
    }

    public GameObject GetPowerUp(Transform parent = null)
    {
        return GetObject(GetPooledPrefab((int)Pool.Objects.POWER_UP).prefab, parent);
    }
}
