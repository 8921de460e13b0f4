/*
 * Registers two daily mission types with DailyMissionsManager when this component starts. Each
 * mission sets its target in Init and advances through AddProgress in response to game events. One
 * counts wins that LevelTimeController times at under 30 seconds; the other counts enemy
 * knockouts.
 */
using UnityEngine;
using Meldarex.Framework;
using UnityEngine.Scripting;

public class DailyMissions : MonoBehaviour
{
    void Start()
    {
        DailyMissionsManager.Register<FinishUnderMission>();
        DailyMissionsManager.Register<KnockOutMission>();
    }

    class FinishUnderMission : IDailyMission
    {
        /// <summary>
        /// Preserve keeps Unity's code stripping from removing this constructor, since none of the
        /// code shown calls it directly.
        /// </summary>
        [Preserve]
        public FinishUnderMission(int difficulty, int progress, bool rewardCollected) : base(
            difficulty,
            progress,
            rewardCollected)
        {
        }

        protected override void Init()
        {
            target = difficulty;
            AddEventListener<Events.Progression.Win>(OnWin);
        }

        public override string GetDescription()
        {
            return "Finish levels in under 30s";
        }

        void OnWin()
        {
            if(LevelTimeController.instance.GetTime() < 30)
            {
                AddProgress(1);
            }
        }
    }

    class KnockOutMission : IDailyMission
    {
        /// <summary>
        /// Knockouts scored in the current level, held back from AddProgress until a win, fail or
        /// restart, or until the target is reached.
        /// </summary>
        int progressCache;

        [Preserve]
        public KnockOutMission(int difficulty, int progress, bool rewardCollected) : base(
            difficulty,
            progress,
            rewardCollected)
        {
        }

        protected override void Init()
        {
            // The target scales with difficulty: difficulty 2 needs 20 knockouts.
            target = difficulty * 10;
            progressCache = 0;
            AddEventListener<Events.Game.PlayerKnockOutEnemy>(OnKnockout);
            AddEventListener<Events.Progression.Win>(UpdateProgress);
            AddEventListener<Events.Progression.Restart>(UpdateProgress);
            AddEventListener<Events.Progression.Fail>(UpdateProgress);
        }

        public override string GetDescription()
        {
            return "Knock out other players";
        }

        void OnKnockout()
        {
            progressCache++;
            // Flushes early once saved plus pending progress reaches the target. With target 20
            // and progress 17, the third knockout flushes 3.
            if(progress + progressCache >= target)
            {
                UpdateProgress();
            }
        }

        void UpdateProgress()
        {
            AddProgress(progressCache);
            progressCache = 0;
        }
    }
}
