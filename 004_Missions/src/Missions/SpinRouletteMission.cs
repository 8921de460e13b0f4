/*
 * Daily mission that counts lucky-wheel spins. The target equals the difficulty and each Spin
 * event adds one, so difficulty 3 needs three spins.
 */
using Meldarex.Framework;
using UnityEngine.Scripting;

namespace Missions {
    public class SpinRouletteMission : IDailyMission {
        /// <summary>
        /// Preserve keeps managed code stripping from removing this constructor.
        /// </summary>
        [Preserve]
        public SpinRouletteMission(int difficulty, int progress, bool rewardCollected) : base(difficulty, progress, rewardCollected) { }

        protected override void Init() {
            target = difficulty;
            AddEventListener<Events.Roulette.Spin>(OnSpin);
        }

        public override string GetDescription() {
            return LocalizationUtils.GetLocalizedString("Meldarex.Framework.DailyMissions", "daily-missions.roulette", "Spin lucky wheel");
        }

        private void OnSpin() {
            AddProgress(1);
        }
    }
}
