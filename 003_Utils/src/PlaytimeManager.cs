#nullable disable
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Events.DataStorage;

/// <summary>
/// Tracks total play time across sessions, saves it every few seconds and sends an analytics event
/// as each milestone is passed.
/// </summary>
public class PlaytimeManager : MonoBehaviour
{
	public static PlaytimeManager instance;

	private const int SAVE_FILE_VERSION = 0;

	private const string SAVE_FILE_NAME = "playtime.bin";

	private const float SAVE_INTERVAL = 10;
	/// <summary>
	/// Caps the time credited for app startup, in seconds, so a slow launch adds at most one
	/// minute.
	/// </summary>
	private const float MAX_STARTUP_Time = 60;

	private double playtime;

	private TimeSpan lastSentPlaytimeEvent;

	private bool initialized = false;

	private List<TimeSpan> eventThresholds;

	private void Start()
	{
		// Priority 1000 makes this run ahead of lower-priority loading steps.
		ResourceManager.instance.AddToLoadingQueue(Init, GetType(), 1000);
		// A cloud save reload replaces the local counter and last sent milestone, and after Init
		// drops the pending milestones that it already reported.
		EventManager.instance.AddListener<CloudSaveLoaded>(this, () =>
		{
			Load();
			if (initialized)
			{
				RemoveSentEvents();
			}
		});
		Singleton.Singleton.SetInstance(this, ref instance);
	}

	private void Init()
	{
		InitEventThresholds();
		Load();

		// Must run after Load so milestones already reported in earlier sessions are not sent
		// again.
		RemoveSentEvents();

		double offset = Time.realtimeSinceStartupAsDouble;
		if (offset > MAX_STARTUP_Time)
		{
			offset = MAX_STARTUP_Time;
		}
		playtime += offset;

		StartCoroutine(SavePeriodically());
		StartCoroutine(SendEvents());

		initialized = true;
	}

	public double GetPlaytimeSeconds()
    {
		return playtime;
    }

	private void Load()
	{
		if (!GameSave.Exists(SAVE_FILE_NAME))
		{
			InitFirstTime();
			return;
		}

		// -1 is passed as the version when reading; the file holds a double playtime followed by
		// the last sent milestone in ticks.
		GameSave gameSave = new GameSave(GameSave.Type.READ, -1);
		gameSave.Load(SAVE_FILE_NAME);
		playtime = gameSave.ReadDouble();
		lastSentPlaytimeEvent = TimeSpan.FromTicks(gameSave.ReadLong());
	}

	private void Save()
	{
		GameSave gameSave = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
		gameSave.WriteDouble(playtime);
		gameSave.WriteLong(lastSentPlaytimeEvent.Ticks);
		gameSave.Save(SAVE_FILE_NAME);
	}

	private void InitFirstTime()
    {
		playtime = 0;
		// -1 second sits below the 0 second milestone, so the first milestone is still sent.
		lastSentPlaytimeEvent = TimeSpan.FromSeconds(-1);
		Save();
	}

	private void Update()
	{
		if (!initialized)
		{
			return;
		}

		// Each frame adds at most one second, so a pause or hitch does not inflate play time.
		playtime += Mathf.Min(Time.unscaledDeltaTime, 1.0f);
	}

	private IEnumerator SavePeriodically()
	{
		while (true)
		{
			try
			{
				Save();
			}
			catch (Exception)
			{
				// prevent the loop from breaking
			}

			// caution: don't use GameTime stuff here because it will make this coroutine stop running
			// when time scale is 0
			yield return new WaitForSecondsRealtime(SAVE_INTERVAL);
		}
	}

	private IEnumerator SendEvents()
	{
		// Wait a bit to give the GameAnalytics SDK a chance to initialize.
		// Caution: don't use GameTime stuff here because it will make this coroutine stop running
		// when time scale is 0
		yield return new WaitForSecondsRealtime(1);

		while (true)
		{
			try
			{
				// a lot of this plays a role in game balancing, so it must be changed with caution

				TimeSpan twt = eventThresholds[0];
				// Only one milestone is sent per check; if several were passed they are sent one
				// per 0.1 second tick.
				if (TimeSpan.FromSeconds(playtime) > twt)
				{
					eventThresholds.RemoveAt(0);

					lastSentPlaytimeEvent = twt;

					SendPlaytimeEvent(twt);
					Save();
				}
			}
			catch (Exception)
			{
				// prevent the loop from breaking
			}

			// caution: don't use GameTime stuff here because it will make this coroutine stop running
			yield return new WaitForSecondsRealtime(0.1f);
		}
	}

	private static string FormatPlaytime(TimeSpan playtime)
	{
		// Days are folded into hours, so 26h5m3s formats as "0026_05_03".
		int hours = playtime.Days * 24 + playtime.Hours;
		return hours.ToString("D4") + "_" + playtime.Minutes.ToString("D2") + "_" + playtime.Seconds.ToString("D2");
	}

	// a lot of this plays a role in game balancing, so it must be changed with caution
	private void InitEventThresholds()
    {
		// Must stay in ascending order; sending and RemoveSentEvents both compare only the first
		// entry.
		eventThresholds = new List<TimeSpan>();

		eventThresholds.Add(TimeSpan.FromSeconds(0));
		eventThresholds.Add(TimeSpan.FromSeconds(10));
		eventThresholds.Add(TimeSpan.FromSeconds(30));

		for (int i = 1; i <= 9; i++)
		{
			eventThresholds.Add(TimeSpan.FromMinutes(i));
		}

		for (int i = 10; i <= 20; i += 2)
		{
			eventThresholds.Add(TimeSpan.FromMinutes(i));
		}

		for (int i = 25; i <= 30; i += 5)
		{
			eventThresholds.Add(TimeSpan.FromMinutes(i));
		}

		for (int i = 40; i <= 50; i += 10)
		{
			eventThresholds.Add(TimeSpan.FromMinutes(i));
		}

		for (int i = 2; i <= 10; i++)
		{
			eventThresholds.Add(TimeSpan.FromMinutes(i * 30));
		}

		for (int i = 6; i <= 10; i++)
		{
			eventThresholds.Add(TimeSpan.FromHours(i));
		}

		for (int i = 1; i <= 8; i++)
		{
			// Adds 15h through 50h in steps of 5.
			eventThresholds.Add(TimeSpan.FromHours(10 + i * 5));
		}

		for (int i = 1; i <= 5; i++)
		{
			eventThresholds.Add(TimeSpan.FromHours(50 + i * 10));
		}

		for (int i = 1; i <= 8; i++)
		{
			// Adds 150h through 500h in steps of 50.
			eventThresholds.Add(TimeSpan.FromHours(100 + i * 50));
		}

		for (int i = 1; i <= 9; i++)
		{
			// Adds 1000h through 5000h in steps of 500.
			eventThresholds.Add(TimeSpan.FromHours(500 + i * 500));
		}
	}

	private void RemoveSentEvents()
    {
		while (eventThresholds.Count > 0 &&
			eventThresholds[0] <= lastSentPlaytimeEvent)
        {
			eventThresholds.RemoveAt(0);
        }
    }

	private void SendPlaytimeEvent(TimeSpan playtime)
	{
		// Falls back to 1 if the analytics extension is missing or throws.
		int val = 1;
		try
		{
			val = AnalyticsExtensionsBase.instance.GetPlaytimeEventValue();
		}
		catch (Exception)
		{
			// no custom analytics, keep the default value
		}

		string formattedPlaytime = FormatPlaytime(playtime);

		Analytics.SendCustomEvent(
			"Engagement",
			"Playtime",
			formattedPlaytime,
			val);
	}
}
