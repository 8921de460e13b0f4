/*
 * Counts app sessions and keeps the count in a binary save. The first Init event after loading
 * starts a new session, and resuming after a pause of at least 90 realtime seconds starts another.
 * Each start increments the count, saves it and raises SessionStart, which this class also listens
 * to in order to send session analytics. Progression Start events report the level against the
 * current session number.
 */
using System;
using UnityEngine;

public class SessionManager : MonoBehaviour
{
    public static SessionManager instance;

    private const float NEW_SESSION_PAUSE_THRESHOLD = 90;
    
    private const int SAVE_FILE_VERSION = 0;
    private const string SAVE_FILE_NAME = "session.bin";

    private bool paused;
    
    private float pauseTime;
    
    private bool firstSessionSent;

    private int sessionNum;
    
    private void Start()
    {
        ResourceManager.instance.AddToLoadingQueue(Init, GetType());
        
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);
        EventManager.instance.AddListener<Events.Core.SessionStart>(this, OnSessionStart);
        // A cloud save reloads the stored count, replacing the one in memory; with no save
        // present, it resets the count to 0.
        EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
        
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Init()
    {
        Load();
    }

    private void OnInit()
    {
        // Only the first Init for this instance counts; later Init events from scene restarts do
        // not start a session.
        if (!firstSessionSent)
        {
            firstSessionSent = true;
            
            NewSessionStarted();
        }
    }

    public int GetSession()
    {
        return sessionNum;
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

		sessionNum = gameSave.ReadInt();
	}

	private void Save()
	{
		var gameSave = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
		gameSave.WriteInt(sessionNum);

		gameSave.Save(SAVE_FILE_NAME);
	}
	
	private void InitFirstTime()
	{
		sessionNum = 0; // Will be 1 with the "NewSessionStarted()" call

		Save();
	}

	private void OnApplicationPause(bool pause)
	{
		// Pauses before the first session has been counted are ignored.
		if (!firstSessionSent)
		{
			return;
		}
		
		if (pause)
		{
			paused = true;

			pauseTime = Time.realtimeSinceStartup;
		}
		else if (paused)
		{
			paused = false;
			
			// Paused at 100 s and resumed at 200 s gives a 100 s gap, which is at least 90, so a
			// new session starts; resuming at 180 s gives 80 s and does not.
			if (Time.realtimeSinceStartup - pauseTime >= NEW_SESSION_PAUSE_THRESHOLD)
			{
				NewSessionStarted();
			}
		}
	}

	private void NewSessionStarted()
	{
		sessionNum++;
		Save();
		EventManager.instance.Call<Events.Core.SessionStart>();
	}

	private void OnSessionStart()
	{
		SessionAnalytics.OnSessionTime(DateTime.Now.Hour, AnalyticsExtensionsBase.instance.GetSessionEventValue());
		SessionAnalytics.OnSessionStart(sessionNum, AnalyticsExtensionsBase.instance.GetSessionEventValue());
	}

	private void OnStart()
	{
		SessionAnalytics.OnSessionLevel(sessionNum);
	}
}
