/*
 * Asset of daily mission settings: hours between sets, a base gem reward scaled by difficulty,
 * skin rewards, and a test mode shortening the wait.
 */
using UnityEngine;

namespace Meldarex.Framework
{
    public class DailyMissionsConfig : ScriptableObject
    {
        public int waitHours;
        [SerializeField] int gemCountBase;
        [SerializeField] DailyMissionsManager.SkinReward[] prioritizedSkins;
        public bool testMode;

        public DailyMissionsManager.SkinReward[] PrioritizedSkins { get { return prioritizedSkins; } }
        public int GemCountBase { get { return gemCountBase; } }
    }
}
