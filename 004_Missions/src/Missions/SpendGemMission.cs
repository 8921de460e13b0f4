/*
 * Daily mission that counts gems spent. The target is 200 per difficulty level, e.g. 600 at
 * difficulty 3, and only SpendItem events for gems add progress, by their count.
 */
using Events.Progression;
using Meldarex.Framework;
using UnityEngine.Scripting;

namespace Missions {
    public class SpendGemMission : IDailyMission {
        [Preserve]
        public SpendGemMission(int difficulty, int progress, bool rewardCollected) : base(difficulty, progress, rewardCollected) { }

        protected override void Init() {
            target = difficulty * 200;
            AddEventListener<SpendItem>(OnGemsSpent);
        }

        public override string GetDescription() {
            return LocalizationUtils.GetLocalizedString("Meldarex.Framework.DailyMissions", "daily-missions.spend-gems", "Spend gems");
        }

        private void OnGemsSpent(SpendItem data) {
            // Spends of other item types are ignored.
            if (data.id != BasicItems.GEM) {
                return;
            }

            AddProgress((int)data.count);
        }
    }
}
