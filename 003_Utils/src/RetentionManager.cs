/*
 * Counts how many calendar days in a row the game has been running and keeps that count in a
 * binary save. Start queues Init with the resource loader and also reloads whenever a cloud save
 * arrives. Init loads or creates the record, then starts a loop that compares today's date with
 * the streak every 5 seconds. The save holds the first-play ticks, the streak start ticks and the
 * day count, written and read in that order.
 */
using System;
using System.Collections;
using UnityEngine;

public class RetentionManager : MonoBehaviour
{
    public static RetentionManager instance;

    private const int SAVE_FILE_VERSION = 0;
    private const string SAVE_FILE_NAME = "retention.bin";

    private DateTime firstTime;
    private DateTime consecutiveStartTime;
    private int consecutiveDayCount;

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Start()
    {
        ResourceManager.instance.AddToLoadingQueue(Init, GetType());
        EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
    }

    private void Init()
    {
        Load();
        StartCoroutine(UpdateConsecutiveDays());
    }

    public int GetConsecutiveDayCount()
    {
        return consecutiveDayCount;
    }
	
    private void Load()
	{
		if (!GameSave.Exists(SAVE_FILE_NAME))
		{
			InitFirstTime();

			return;
		}

		var gameSave = new GameSave(GameSave.Type.READ);
		gameSave.Load(SAVE_FILE_NAME);

        // Reads in the same order Save writes, so a change to one of the two methods needs the
        // same change in the other.
        firstTime = new DateTime(gameSave.ReadLong());
        consecutiveStartTime = new DateTime(gameSave.ReadLong());
        consecutiveDayCount = gameSave.ReadInt();
	}

	private void Save()
	{
		var gameSave = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
        gameSave.WriteLong(firstTime.Ticks);
        gameSave.WriteLong(consecutiveStartTime.Ticks);
        gameSave.WriteInt(consecutiveDayCount);

		gameSave.Save(SAVE_FILE_NAME);
	}
	
	private void InitFirstTime()
	{
        firstTime = DateTime.Now;
        consecutiveStartTime = DateTime.Now;
        consecutiveDayCount = 1;

        Save();
	}

    private IEnumerator UpdateConsecutiveDays()
    {
        var wait = new WaitForSeconds(5);

        while (true)
        {
            // The last day already counted: with start on the 10th and a count of 3, this is the
            // 12th and the next day is the 13th.
            var consecutiveStartDay = consecutiveStartTime.AddDays(consecutiveDayCount - 1).Date;
            var consecutiveCurrentDay = consecutiveStartTime.AddDays(consecutiveDayCount).Date;
            
            var now = DateTime.Now;
            // Whole dates are compared, so a gap of a month is a break too.
            if (now.Date != consecutiveStartDay && now.Date != consecutiveCurrentDay)
            {
                // A missed day, or a clock set backwards, restarts the streak at today with a
                // count of 1.
                consecutiveDayCount = 1;
                consecutiveStartTime = now;
                Save();
            }
            else if (now.Date == consecutiveCurrentDay)
            {
                // With a start on the 10th and a count of 3, a check on the 13th raises the count
                // to 4; later checks that same day match the last counted day and change nothing.
                consecutiveDayCount++;
                Save();
            }
            
            yield return wait;
        }
    }
}
