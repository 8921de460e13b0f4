/*
 * Daily mission that counts completed levels. The target is 5 per difficulty level, e.g. 10 at
 * difficulty 2, and each Win event adds one.
 */
using Meldarex.Framework;
using UnityEngine.Scripting;

namespace Missions {
    public class WinMission : IDailyMission {
        /// <summary>
        /// Preserve keeps managed code stripping from removing this constructor.
        /// </summary>
        [Preserve]
        public WinMission(int difficulty, int progress, bool rewardCollected) : base(difficulty, progress, rewardCollected) { }

        protected override void Init() {
            target = difficulty * 5;
            AddEventListener<Events.Progression.Win>(OnWin);
        }

        public override string GetDescription() {
            return LocalizationUtils.GetLocalizedString("Meldarex.Framework.DailyMissions", "daily-missions.complete-levels", "Complete levels");
        }

        private void OnWin() {
            AddProgress(1);
        }
    }
}
