/*
 * Tracks the daily reward streak: how many rewards have been claimed and when the next one opens,
 * stored in a binary save and loaded when ResourceManager runs the queued Init. Each claim
 * increases the count, stores the next time the caller supplies, schedules a reminder notification
 * and saves. IsReady compares NextTime with the local clock, and IsReadyAgain also requires a full
 * further wait to have passed, 20 seconds in test mode.
 */
using System;
using UnityEngine;

public class DailyReward : MonoBehaviour
{
    private const int SAVE_FILE_VERSION = 0;
    private const string SAVE_FILE_NAME = "daily-reward.bin";
    private const string NOTIFICATION_ID = "daily-reward";

    [SerializeField] private DailyRewardConfig config;
    public DailyRewardConfig Config { get { return config; } }

    public DateTime NextTime { get; private set; }
    public int ClaimedRewardsCount { get; private set; }

    private void Start()
    {
        ResourceManager.instance.AddToLoadingQueue(Init, GetType());
    }

    private void Init()
    {
        CheckConfig();
        Load();
    }

    public void OnClaim(DateTime nextTime)
    {
        ClaimedRewardsCount++;
        NextTime = nextTime;

        ScheduleNotification(NextTime);

        Save();
    }

    public bool IsRewardAvailable(int index)
    {
        // Rewards are claimed in order, so index 2 is available while the count is 0, 1 or 2 and
        // taken once it reaches 3.
        return ClaimedRewardsCount <= index;
    }

    private void Load()
    {
        if (!GameSave.Exists(SAVE_FILE_NAME))
        {
            // On first run the count is 0 and NextTime is now, so the first reward is ready at
            // once, while the reminder is set an hour ahead.
            InitFirstTime();
            return;
        }

        GameSave save = new GameSave(GameSave.Type.READ, -1);
        save.Load(SAVE_FILE_NAME);

        // Fields must be read in the order Save writes them: ticks as a long, then the count as an
        // int.
        NextTime = new DateTime(save.ReadLong(0));
        ClaimedRewardsCount = save.ReadInt(0);
    }

    private void Save()
    {
        GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);

        save.WriteLong(NextTime.Ticks);
        save.WriteInt(ClaimedRewardsCount);

        save.Save(SAVE_FILE_NAME, false);
    }

    private void InitFirstTime()
    {
        ClaimedRewardsCount = 0;
        NextTime = DateTime.Now;

        ScheduleNotification(DateTime.Now.AddHours(1));

        Save();
    }

    public bool IsReady()
    {
        return DateTime.Compare(NextTime, DateTime.Now) < 0;
    }

    public bool IsReadyAgain()
    {
        if (config.testMode)
        {
            return NextTime.Subtract(DateTime.Now).TotalSeconds < -20;
        }

        // Example: waitHours 24 gives true once NextTime lies more than 86400 seconds in the past.
        return NextTime.Subtract(DateTime.Now).TotalSeconds < -(config.waitHours * 3600);
    }

    /// <summary>
    /// Ready from now on, so a reward that has waited longer than a wait stays claimable.
    /// </summary>
    public void OverrideSetReady()
    {
        NextTime = DateTime.Now;
    }

    public void ResetRewards()
    {
        Save();
    }

    [System.Serializable]
    public enum RewardType
    {
        GEM,
        SKIN
    }

    [System.Serializable]
    public class RewardData
    {
        public RewardType type;
        public int count;
    }
    [System.Serializable]
    public class SkinReward
    {
        [SerializeField] private string packId;
        [SerializeField] private string skinId;

        public string PackId { get { return packId; } }
        public string SkinId { get { return skinId; } }
    }

    private void CheckConfig()
    {
    }



    private void ScheduleNotification(DateTime time)
    {
        NotificationManager.instance.Schedule(NOTIFICATION_ID, time, "Your daily reward is ready!", "Don't miss your chance!", NotificationConfig.Feel.PRIZE);
    }
}
