/*
 * Creates, persists and renews the daily mission sets. After SkinsManager loads, Init registers
 * the mission types and either loads the save or builds a first set of three normal missions plus
 * a final bonus mission whose target is the number of normal missions. Each set is numbered by
 * MissionsSeries, and mission types and difficulties come from seeds derived from that number, so
 * the save stores only progress and collected flags per mission. When NextTime has passed, loading
 * starts a new series with reset progress; ResetMissions starts one on demand. Progress events and
 * reward collection each rewrite the save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Meldarex.Framework
{
    public class DailyMissionsManager : MonoBehaviour
    {
        /// <summary>
        /// Serializable pack and skin id pair, the element type of the config's skin list.
        /// </summary>
        [Serializable]
        public class SkinReward
        {
            [SerializeField] string packId;
            [SerializeField] string skinId;

            public string PackId { get { return packId; } }
            public string SkinId { get { return skinId; } }
        }

        /// <summary>
        /// Type list whose generic Add accepts only types derived from T and stores their Type
        /// objects.
        /// </summary>
        private class ListOfTypes<T> : List<Type>
        {
            public void Add<TU>() where TU : T
            {
                Add(typeof(TU));
            }
        }

        /// <summary>
        /// Bonus mission that gains one progress each time any mission raises MissionComplete; the
        /// base listener wrapper ignores events once it is complete itself.
        /// </summary>
        private class FinishMissionMission : IDailyMission
        {
            /// <summary>
            /// The difficulty is truncated to int for the base constructor, and target is set
            /// afterwards, once the base constructor has finished.
            /// </summary>
            public FinishMissionMission(int target, int progress, bool rewardCollected, float difficulty) : base((int)difficulty, progress, rewardCollected)
            {
                this.target = target;
            }

            protected override void Init()
            {
                AddEventListener<Events.Daily.Missions.MissionComplete>(OnMissionComplete);
            }
            public override string GetDescription()
            {
                return LocalizationUtils.GetLocalizedString("Meldarex.Framework.DailyMissions", "daily-missions.complete-missions", "Complete all missions to get");
            }
            private void OnMissionComplete()
            {
                AddProgress(1);
            }
        }

        private const int SAVE_FILE_VERSION = 0;
        private const string SAVE_FILE_NAME = "daily-missions.bin";
        private const string NOTIFICATION_ID = "daily-missions";
        private const int MIN_DIFFICULTY = 1;
        private const int MAX_DIFFICULTY = 4;

        [SerializeField] DailyMissionsConfig config;

        /// <summary>
        /// Number of the current set; it also seeds mission types and difficulties.
        /// </summary>
        public int MissionsSeries { get; private set; }
        public DateTime NextTime { get; private set; }

        private List<IDailyMission> missions;
        private static ListOfTypes<IDailyMission> registeredMissions;
        public DailyMissionsConfig Config { get { return config; } }
        /// <summary>
        /// Series the player last viewed; a value below MissionsSeries means an unseen new set.
        /// </summary>
        private int lastSeenSeries;

        private void Start()
        {
            // Init is queued to run only after SkinsManager has loaded.
            LoadingDependency[] dependencies = new LoadingDependency[] { new LoadingDependency(typeof(SkinsManager)) };
            ResourceManager.instance.AddToLoadingQueue(Init, GetType(), dependencies);

            // Every progress event triggers a save.
            EventManager.instance.AddListener<Events.Daily.Missions.MissionProgress>(this, OnMissionProgressed);
        }

        private void Init()
        {
            CheckConfig();
            RegisterMissions();
            Load();
        }
        /// <summary>
        /// The static list is shared and created on first use; each call appends the type, even
        /// when it is already present.
        /// </summary>
        public static void Register<T>() where T : IDailyMission
        {
            if (registeredMissions == null)
            {
                registeredMissions = new ListOfTypes<IDailyMission>();
            }
            registeredMissions.Add<T>();
        }
        public void SetMissionRewardCollected(IDailyMission mission)
        {
            mission.RewardCollected = true;
            Save();
        }
        public bool IsAllNormalRewardsCollected()
        {
            // The bonus mission, kept last, is not a normal one.
            for (int i = 0; i < missions.Count - 1; ++i)
            {
                if (!missions[i].RewardCollected) return false;
            }

            return true;
        }

        /// <summary>
        /// True once NextTime is strictly earlier than the local current time.
        /// </summary>
        public bool IsReady()
        {
            return DateTime.Compare(NextTime, DateTime.Now) < 0;
        }
        /// <summary>
        /// Sets NextTime to now, so IsReady turns true on a later check.
        /// </summary>
        public void OverrideSetReady()
        {
            NextTime = DateTime.Now;
        }
        public IDailyMission GetMissionByIndex(int index)
        {
            return missions[index];
        }
        /// <summary>
        /// The bonus mission is always kept last in the list.
        /// </summary>
        public int GetSpecialMissionIndex()
        {
            return missions.Count - 1;
        }

        /// <summary>
        /// Returns at most 1: when a new set is due, a series is unseen, or any mission is
        /// completed but not yet collected.
        /// </summary>
        public int GetNotificationCount()
        {
            if (IsReady() || lastSeenSeries < MissionsSeries)
                return 1;
            for (int i = 0; i < missions.Count; ++i)
            {
                if (missions[i].IsCompleted && !missions[i].RewardCollected)
                {
                    return 1;
                }
            }

            return 0;
        }
        public void OnSeenMissions()
        {
            lastSeenSeries = MissionsSeries;
            Save();
        }
        private void OnMissionProgressed()
        {
            Save();
        }

        private void RegisterMissions()
        {
            Register<Missions.WinMission>();
            Register<Missions.CollectGemMission>();
            Register<Missions.UnlockSkinMission>();
            Register<Missions.OpenChestsMission>();
            Register<Missions.SpinRouletteMission>();
        }

        /// <summary>
        /// Save layout: NextTime ticks, normal mission count, a flag, series, one progress and
        /// collected pair per normal mission, the bonus pair, then lastSeenSeries.
        /// </summary>
        private void Load()
        {
            if (!GameSave.Exists(SAVE_FILE_NAME))
            {
                InitFirstTime();
                return;
            }

            GameSave save = new GameSave(GameSave.Type.READ, -1);
            save.Load(SAVE_FILE_NAME);
            NextTime = new DateTime(save.ReadLong());
            bool isReady = IsReady();

            // A due set gets a new NextTime here and, below, a higher series.
            if (isReady)
            {
                NextTime = GetNextTime();
            }

            int totalMissionsCount = save.ReadInt();
            bool specialMissionCollected = save.ReadBool();
            MissionsSeries = save.ReadInt();

            if (isReady)
                MissionsSeries++;

            missions = new List<IDailyMission>();

            //randomize all available missions, than take the amount from the save
            //use same seed to limit number of possible mission sets
            List<Type> missionTypes = Utils.DRandom.Randoms(registeredMissions, totalMissionsCount, GetSeed(MissionsSeries, 0));
            // Every saved pair is read even when the set is due, keeping the read position
            // aligned; a due set then discards the progress and collected flags.
            for (int i = 0; i < missionTypes.Count; i++)
            {
                int progress = save.ReadInt();
                bool collected = save.ReadBool();

                missions.Add(GenerateMission(missionTypes[i], i, isReady ? 0 : progress, !isReady && collected));
            }

            // The bonus pair follows the normal ones, because Save writes all missions but counts
            // only the normal ones.
            int specialProgress = save.ReadInt();
            bool specialCollected = save.ReadBool();

            GenerateSpecialMission(specialCollected && !isReady, isReady ? 0 : specialProgress);

            lastSeenSeries = save.ReadInt();

            // The new series is written back at once, so a reload does not advance it again from
            // the old NextTime.
            if (isReady)
                Save();
        }
        /// <summary>
        /// Writes the layout Load reads; the count written excludes the bonus mission, while the
        /// loop still writes the bonus mission's pair last.
        /// </summary>
        private void Save()
        {
            GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
            save.WriteLong(NextTime.Ticks);
            //do not store special mission
            save.WriteInt(missions.Count - 1);
            save.WriteBool(true);
            save.WriteInt(MissionsSeries);

            for (int i = 0; i < missions.Count; ++i)
            {
                save.WriteInt(missions[i].Progress);
                save.WriteBool(missions[i].RewardCollected);
            }

            save.WriteInt(lastSeenSeries);
            save.Save(SAVE_FILE_NAME);
        }
        /// <summary>
        /// First run: series 1, types seeded 100, three normal missions with difficulties seeded
        /// 100, 101 and 102, a bonus mission, and a notification one hour from now.
        /// </summary>
        private void InitFirstTime()
        {
            MissionsSeries = 1;
            lastSeenSeries = 0;
            missions = new List<IDailyMission>();

            List<Type> missionTypes = Utils.DRandom.Randoms(registeredMissions, 3, GetSeed(MissionsSeries, 0));

            for (int i = 0; i < missionTypes.Count; i++)
            {
                missions.Add(GenerateMission(missionTypes[i], i, 0, false));
            }
            GenerateSpecialMission(false, 0);

            NextTime = GetNextTime();
            ScheduleNotification(DateTime.Now.AddHours(1));

            Save();
        }
        /// <summary>
        /// Test mode makes the next set due after five seconds instead of waitHours.
        /// </summary>
        private DateTime GetNextTime()
        {
            if (config.testMode)
            {
                return DateTime.Now.AddSeconds(5);
            }
            return DateTime.Now.AddHours(config.waitHours);
        }
        private void CheckConfig()
        {

        }

        /// <summary>
        /// Must run after the normal missions are in the list: target is their count and difficulty
        /// half their summed difficulties, e.g. 2, 3 and 4 give target 3 and 4.5, truncated to 4.
        /// </summary>
        private void GenerateSpecialMission(bool collected = false, int progress = 0)
        {
            float sum = 0;
            for (int i = 0; i < missions.Count; ++i)
            {
                sum += missions[i].Difficulty;
            }

            missions.Add(new FinishMissionMission(missions.Count, progress, collected, sum / 2.0f));
        }
        /// <summary>
        /// A quick reset renews NextTime only if the bonus reward was collected; otherwise the
        /// bonus mission and its progress are kept while the normal missions are replaced.
        /// </summary>
        public void ResetMissions(bool quick)
        {
            if (quick)
            {
                if (missions[missions.Count - 1].RewardCollected)
                {
                    NextTime = GetNextTime();
                }
            }
            else
            {
                NextTime = GetNextTime();
            }

            MissionsSeries++;
            // When the series reaches Int32.MaxValue it restarts at 1.
            if (MissionsSeries == Int32.MaxValue) MissionsSeries = 1;

            List<Type> missionTypes = Utils.DRandom.Randoms(registeredMissions, 3, GetSeed(MissionsSeries, 0));

            // Keeps the bonus mission at the end and drops the first three normal missions; the new
            // ones are inserted before it.
            if (missions != null && missions.Count > 1)
                missions.RemoveRange(0, missionTypes.Count);
            else
                missions = new List<IDailyMission>();

            for (int i = 0; i < missionTypes.Count; ++i)
            {
                IDailyMission mission = GenerateMission(missionTypes[i], i, 0, false);
                missions.Insert(i, mission);
            }

            // Replaces the bonus mission, rebuilding it from the new difficulties, unless this is
            // a quick reset with its reward uncollected.
            if (!(quick && !missions[missions.Count - 1].RewardCollected))
            {
                missions.RemoveAt(missions.Count - 1);
                GenerateSpecialMission(false, 0);
            }

            Save();
        }
        /// <summary>
        /// Each registered type needs a constructor taking difficulty, progress and collected;
        /// difficulty comes from DRandom.Range with bounds MIN_DIFFICULTY and MAX_DIFFICULTY + 1,
        /// seeded by series and index.
        /// </summary>
        private IDailyMission GenerateMission(Type type, int index, int progress = 0, bool collected = false)
        {
            int seed = GetSeed(MissionsSeries, index);

            return (IDailyMission)Activator.CreateInstance(type, new object[] { DRandom.Range(MIN_DIFFICULTY, MAX_DIFFICULTY + 1, seed), progress, collected });
        }
        private void ScheduleNotification(DateTime time)
        {
            NotificationManager.instance.Schedule(NOTIFICATION_ID,
                time,
                "New daily missions are here!",
                "Don't miss your chance!",
                NotificationConfig.Feel.ACHIEVEMENT);
        }
        /// <summary>
        /// For example, series 3 and index 2 give seed 302.
        /// </summary>
        private static int GetSeed(int missionSeries, int index)
        {
            return missionSeries * 100 + index;
        }
    }
}
