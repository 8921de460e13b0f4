/*
 * Keeps the wheel's saved state: when the next free spin is due, how many wait cycles have
 * started, and which prize slots have been won in the current cycle. Start registers the
 * singleton, queues Init on the resource loader, and reruns Load whenever a cloud save arrives.
 * Init loads the binary save, or creates one on first run, and clears the won slots if the timer
 * is already due. OnNormalSpin, OnSelected and ResetRewards each write the whole state back in the
 * fixed order that Load reads it. OverrideSetReady is reached from the debug console and does not
 * save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

#pragma warning disable 0649, 0414

public class Roulette : MonoBehaviour
{
    [Serializable]
    public enum PrizeType
    {
        GEM,
        SKIN
    }

    [Serializable]
    public class PrizeData
    {
        public PrizeType type;
        public int chance;
        public int count;
    }

    /// <summary>
    /// Set by Singleton.SetInstance in Start; RouletteMenu, RoulettePart and the console command
    /// all reach the wheel state through it.
    /// </summary>
    public static Roulette instance;

    private const int SAVE_FILE_VERSION = 0;
    private const string SAVE_FILE_NAME = "roulette.bin";

    private const string NOTIFICATION_ID = "roulette";

    [SerializeField]
    private RouletteConfig config;

    /// <summary>
    /// Indices into the config's prize array that have been won since the last reset; null until
    /// Load or InitFirstTime runs.
    /// </summary>
    private List<int> usedIndices;

    public RouletteConfig Config
    {
        get
        {
            return this.config;
        }
    }

    /// <summary>
    /// Local time at which the next free spin is due; IsReady turns true only once this is strictly
    /// in the past.
    /// </summary>
    public DateTime NextTime { get; private set; }
    /// <summary>
    /// Goes up by one on each free spin and on each OverrideSetReady; RouletteMenu seeds the wheel
    /// angle and the skin choice with it, so it is saved with the timer.
    /// </summary>
    public int WaitCycleCount { get; private set; }

    private void Start()
    {
        Singleton.Singleton.SetInstance<Roulette>(this, ref Roulette.instance);

        // Load is also run on each cloud save, replacing the timer, cycle count and won slots with
        // the saved copy.
        ResourceManager.instance.AddToLoadingQueue(this.Init, this.GetType().ToString());
        EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, this.Load);
    }

    private void Init()
    {
        this.CheckConfig();
        this.InitConsoleCommands();

        this.Load();

        // If the timer came due while the game was closed, last cycle's wins are dropped so every
        // slot is open again; NextTime itself only moves on the next free spin.
        if (this.IsReady())
        {
            this.usedIndices = new List<int>();
            this.Save();
        }

        // Test mode pushes a pending timer to 20 seconds from now so a full cycle can be watched
        // quickly.
        if (this.config.testMode && !this.IsReady())
        {
            this.NextTime = DateTime.Now.AddSeconds(20);
        }
    }

    /// <summary>
    /// Starts a new wait cycle: count plus one, timer waitHours ahead (waitHours 24 means the same
    /// time tomorrow, or 30 seconds in test mode), notification set for that moment, then saved.
    /// </summary>
    public void OnNormalSpin()
    {
        ++this.WaitCycleCount;
        this.NextTime = DateTime.Now.AddHours(this.config.waitHours);
        if (this.config.testMode)
        {
            this.NextTime = DateTime.Now.AddSeconds(30);
        }

        this.ScheduleNotification(this.NextTime);

        this.Save();
    }

    public void OnSelected(int rewardIndex)
    {
        // Repeated indices are ignored so the list stays a set and its Count equals the number of
        // distinct slots won.
        if (this.usedIndices.Contains(rewardIndex))
        {
            return;
        }

        this.usedIndices.Add(rewardIndex);
        this.Save();
    }

    public bool IsRewardAvailable(int index)
    {
        return !this.usedIndices.Contains(index);
    }

    public int[] GetUsedRewards()
    {
        return this.usedIndices.ToArray();
    }

    public int GetUsedRewardsCount()
    {
        return this.usedIndices.Count;
    }

    public void ResetRewards()
    {
        // Only the won slots are cleared; NextTime and WaitCycleCount stay as they were.
        this.usedIndices = new List<int>();
        this.Save();
    }

    public bool IsReady()
    {
        return DateTime.Compare(this.NextTime, DateTime.Now) < 0;
    }

    public void OverrideSetReady()
    {
        // Bumping the count gives the menu a new wheel angle and skin seed; because nothing is
        // saved here, a later Load restores the stored timer.
        ++this.WaitCycleCount;
        this.NextTime = DateTime.Now;
    }


    /// <summary>
    /// Fields are read in the same order Save writes them: tick count, cycle count, slot count,
    /// then that many slot indices.
    /// </summary>
    private void Load()
    {
        if (!GameSave.Exists(SAVE_FILE_NAME))
        {
            this.InitFirstTime();
            return;
        }

        var save = new GameSave(GameSave.Type.READ, -1);
        save.Load(SAVE_FILE_NAME);

        // Only the tick count is stored, so the DateTime comes back without its Kind and is
        // compared against local time as a plain value.
        this.NextTime = new DateTime(save.ReadLong());
        this.WaitCycleCount = save.ReadInt();
        var count = save.ReadInt();

        this.usedIndices = new List<int>();
        for (int i = 0; i < count; ++i)
        {
            this.usedIndices.Add(save.ReadInt());
        }
    }

    private void Save()
    {
        var save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
        save.WriteLong(this.NextTime.Ticks);
        save.WriteInt(this.WaitCycleCount);
        save.WriteInt(this.usedIndices.Count);
        for (int i = 0; i < this.usedIndices.Count; ++i)
        {
            save.WriteInt(this.usedIndices[i]);
        }

        save.Save(SAVE_FILE_NAME, false);
    }

    private void InitFirstTime()
    {
        this.WaitCycleCount = 0;
        // A first-time player can spin at once, and a reminder is set an hour out.
        this.NextTime = DateTime.Now; // is ready

        this.usedIndices = new List<int>();

        this.ScheduleNotification(DateTime.Now.AddHours(1));

        this.Save();
    }

    private void CheckConfig()
    {
    }

    private void ScheduleNotification(DateTime time)
    {
        var body = "Your free spin is ready!";
        var tap = "Don't miss your chance!";

        NotificationManager.instance.Schedule(
            NOTIFICATION_ID,
            time,
            body,
            tap,
            NotificationConfig.Feel.PRIZE
        );
    }

    private void InitConsoleCommands()
    {
        // The console command "reset" runs ConsoleCommands.Reset, which calls OverrideSetReady on
        // the singleton.
        DebugConsole.AddCommand("reset", "Resets the timer", ConsoleCommands.Reset, NOTIFICATION_ID);
    }

    private class ConsoleCommands
    {
        public static void Reset()
        {
            Roulette.instance.OverrideSetReady();
        }
    }
}
