/*
 * Base for daily missions: holds difficulty, progress, target and the collected flag, clamps
 * progress at the target, raises MissionProgress on each set, and raises MissionComplete once per
 * instance when the target is reached. Subclasses set target and register their event listeners in
 * Init.
 */
using System;

namespace Meldarex.Framework
{
    public abstract class IDailyMission
    {
        public int Progress { get { return progress; } }
        public int Target { get { return target; } }
        public bool RewardCollected { get { return rewardCollected; } set { rewardCollected = value; } }
        public int Difficulty { get { return difficulty; } }
        public bool IsCompleted { get { return progress >= target; } }

        protected int progress;
        protected int target;
        protected bool rewardCollected;
        protected int difficulty;

        private bool finished;

        /// <summary>
        /// Calls Init before any subclass constructor body runs, so Init cannot rely on fields the
        /// subclass sets, such as target.
        /// </summary>
        public IDailyMission(int difficulty, int progress, bool rewardCollected)
        {
            this.difficulty = difficulty;
            this.progress = progress;
            this.rewardCollected = rewardCollected;

            Init();
        }

        protected abstract void Init();
        /// <summary>
        /// Clamps at target, e.g. target 5 and SetProgress(7) stores 5; MissionProgress is raised
        /// on every call, even without a change.
        /// </summary>
        public void SetProgress(int progress)
        {
            this.progress = progress;
            if (progress >= target)
            {
                this.progress = target;

                if (!finished)
                {
                    finished = true;
                    OnFinished();
                }
            }

            EventManager.instance.Call<Events.Daily.Missions.MissionProgress>(null);
        }
        public void AddProgress(int count = 1)
        {
            SetProgress(progress + count);
        }
        /// <summary>
        /// E.g. base 10 and difficulty 3 give 30.
        /// </summary>
        public int GetReward(int rewardBase)
        {
            return rewardBase * difficulty;
        }
        public abstract string GetDescription();

        protected void OnFinished()
        {
            EventManager.instance.Call<Events.Daily.Missions.MissionComplete>(null);
        }
        /// <summary>
        /// Wrapped callbacks stop running once the mission is completed.
        /// </summary>
        protected void AddEventListener<T>(Action<T> callback) where T : IGameEvent
        {
            EventManager.instance.AddListener<T>(this, (data) =>
            {
                if (IsCompleted) return;
                callback(data);
            });
        }
        protected void AddEventListener<T>(Action callback) where T : IGameEvent
        {
            EventManager.instance.AddListener<T>(this, () =>
            {
                if (IsCompleted) return;
                callback();
            });
        }
    }
}
