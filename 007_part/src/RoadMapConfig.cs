/*
 * Holds road-map settings in a ScriptableObject asset and exposes them through read-only getters.
 * These include the world list, separate worlds for bonus, challenge and editor play, background
 * and extra material entries, and the chunk prefab.
 */
using UnityEngine;

public class RoadMapConfig : ScriptableObject
{
    /// <summary>
    /// Returned as is by GetOverrideWorldIndex; -1 unless changed on the asset.
    /// </summary>
    [SerializeField] private int overrideWorldIndex = -1;

    [SerializeField] private RoadMapManager.WorldList worlds;
    [SerializeField] private RoadMapManager.World bonusWorld;
    [SerializeField] private RoadMapManager.World challengeWorld;
    [SerializeField] private RoadMapManager.World editorWorld;
    [SerializeField] private RoadMapManager.BackgroundMaterialInfo[] backgroundMaterials;
    [SerializeField] private RoadMapManager.ExtraMaterialInfo[] extraMaterials;
    [SerializeField] private GameObject roadMapChunkPrefab;

    public int GetOverrideWorldIndex()
    {
        return overrideWorldIndex;
    }
    
    public RoadMapManager.WorldList GetWorlds() {
        return worlds;
    }

    public RoadMapManager.World GetBonusWorld()
    {
        return bonusWorld;
    }

    public RoadMapManager.World GetChallengeWorld()
    {
        return challengeWorld;
    }

    public RoadMapManager.World GetEditorWorld()
    {
        return editorWorld;
    }

    public RoadMapManager.BackgroundMaterialInfo[] GetBackgroundMaterialInfos()
    {
        return backgroundMaterials;
    }

    public RoadMapManager.ExtraMaterialInfo[] GetExtraMaterialInfos()
    {
        return extraMaterials;
    }

    public GameObject GetRoadMapChunkPrefab()
    {
        return roadMapChunkPrefab;
    }
}
