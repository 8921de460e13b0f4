/*
 * Daily mission that counts skin unlocks. The target is the difficulty plus one, capped at the
 * number of locked skins, e.g. difficulty 3 with two locked skins needs two.
 */
using UnityEngine;
using Meldarex.Framework;
using UnityEngine.Scripting;
using static Utils.DRandom;

namespace Missions {
    public class UnlockSkinMission : IDailyMission {
        private readonly Domain<int> domain = new Domain<int>(1, 6);
        private readonly int domainMultiplier = 1;

        [Preserve]
        public UnlockSkinMission(int difficulty, int progress, bool rewardCollected) : base(difficulty, progress, rewardCollected) { }

        protected override void Init() {
            int lockedSkinCount = SkinsManager.instance.GetLockedSkinCount();
            // With no locked skins, unlocks can never add progress. The target is therefore set to
            // one, that one unit of progress is added at once, and the mission never subscribes to
            // unlock events.
            if (lockedSkinCount == 0) {
                Debug.LogWarning("No locked skins");
                target = 1;
                AddProgress(1);
                return;
            }

            target = Mathf.Min(difficulty + 1, lockedSkinCount);
            AddEventListener<Events.Skins.SkinUnlocked>(OnSkinUnlocked);
        }

        public override string GetDescription() {
            return LocalizationUtils.GetLocalizedString("Meldarex.Framework.DailyMissions", "daily-missions.unlock-skins", "Unlock skins");
        }

        private void OnSkinUnlocked() {
            AddProgress(1);
        }
    }
}
