/*
 * Holds flag sprites with weights that LeaderboardsManager uses for weighted seeded picks.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardsFlagsConfig : ScriptableObject
{
    public List<LeaderboardsFlagData> flags;
}

[System.Serializable]
public class LeaderboardsFlagData
{
    public Sprite sprite;
    public float weight = 1;
}
