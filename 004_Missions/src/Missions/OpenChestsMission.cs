/*
 * Daily mission that counts opened chests. The target is 6 per difficulty level, e.g. 18 at
 * difficulty 3, and each ConsumeKey event adds one.
 */
using Meldarex.Framework;
using UnityEngine.Scripting;

namespace Missions {
    public class OpenChestsMission : IDailyMission {
        /// <summary>
        /// Preserve keeps managed code stripping from removing this constructor.
        /// </summary>
        [Preserve]
        public OpenChestsMission(int difficulty, int progress, bool rewardCollected) : base(difficulty, progress, rewardCollected) { }

        protected override void Init() {
            target = difficulty * 6;
            AddEventListener<Events.ChestRoom.ConsumeKey>(OnOpenChest);
        }

        public override string GetDescription() {
            return LocalizationUtils.GetLocalizedString("Meldarex.Framework.DailyMissions", "daily-missions.open-chests", "Open chests");
        }

        private void OnOpenChest() {
            AddProgress(1);
        }
    }
}
