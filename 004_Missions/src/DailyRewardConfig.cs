/*
 * Asset holding the reward wait in hours, the rewards list, preferred skins and a test-mode
 * switch.
 */
using UnityEngine;

public class DailyRewardConfig : ScriptableObject
{
    public int waitHours;

    public DailyReward.RewardData[] Rewards { get { return rewards; } }
    [SerializeField] private DailyReward.RewardData[] rewards;

    public DailyReward.SkinReward[] PrioritizedSkins { get { return prioritizedSkins; } }
    [SerializeField] private DailyReward.SkinReward[] prioritizedSkins;

    public bool testMode;
}
