/*
 * Scene component holding the daily reward and daily missions managers assigned in the inspector;
 * Awake registers it as the static instance, so other code reaches both through Daily.instance.
 */
using UnityEngine;

namespace Meldarex.Framework
{
    public class Daily : MonoBehaviour
    {
        public static Daily instance;
        [SerializeField]
        private DailyReward dailyReward;
        [SerializeField]
        private DailyMissionsManager dailyMissions;

        public DailyReward DailyReward
        {
            get
            {
                return dailyReward;
            }
        }
        public DailyMissionsManager DailyMissions
        {
            get
            {
                return dailyMissions;
            }
        }

        private void Awake()
        {
            Singleton.Singleton.SetInstance<Daily>(this, ref instance);
        }
    }
}
