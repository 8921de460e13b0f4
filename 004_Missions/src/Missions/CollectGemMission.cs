/*
 * Daily mission that counts gems gained. Its target is 500 per difficulty level, e.g. 1000 at
 * difficulty 2, and each AddItem event for gems adds its count, including the gems DailyRewardMenu
 * pays out.
 */
using Events.Progression;
using Meldarex.Framework;
using UnityEngine.Scripting;

namespace Missions {
    public class CollectGemMission : IDailyMission {
        [Preserve]
        public CollectGemMission(int difficulty, int progress, bool rewardCollected) : base(difficulty, progress, rewardCollected) { }

        protected override void Init() {
            target = difficulty * 500;
            AddEventListener<AddItem>(OnGemsCollected);
        }

        public override string GetDescription() {
            return LocalizationUtils.GetLocalizedString("Meldarex.Framework.DailyMissions", "daily-missions.collect-gems", "Collect gems");
        }

        private void OnGemsCollected(AddItem data) {
            // AddItem events for other items are ignored.
            if (data.id != BasicItems.GEM) {
                return;
            }

            AddProgress((int)data.count);
        }
    }
}
