/*
 * Sends named one-off milestone events through Analytics.SendJourneyEvent, each name at most once.
 * Sent names are recorded in journey.bin so they are skipped in later sessions. Send queues an
 * event to go out on the next poll, and Add queues one that waits for its condition. A coroutine
 * started in Init checks the queue every 0.1 seconds of real time. Init runs through the
 * ResourceManager loading queue, and Load runs again when a cloud save arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System;

public class Journey : MonoBehaviour
{
    public static Journey instance;

    const int SAVE_FILE_VERSION = 0;
    const string SAVE_FILE_NAME = "journey.bin";

    /// <summary>
    /// Names already sent. It is null until Init, so Send and Add calls made earlier skip this
    /// check.
    /// </summary>
    List<string> sentEvents;
    /// <summary>
    /// Pending events. Send or Add may create it before Init, and Init keeps whatever is already
    /// there.
    /// </summary>
    List<EventData> queue; 

    class EventData
    {
        public string name;
        public Func<bool> condition;

        public EventData(string name, Func<bool> condition = null)
        {
            this.name = name;
            this.condition = condition;
        }
    }

    /// <summary>
    /// Goes through the static instance set in Awake.
    /// </summary>
    public static void Send(string name)
    {
        instance.SendInternal(name);
    }

    public static void Add(string name, Func<bool> condition)
    {
        instance.AddInternal(name, condition);
    }

    void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    void Start()
    {
        ResourceManager.instance.AddToLoadingQueue(Init, this.GetType());
        EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
    }

    void Init()
    {
        sentEvents = new List<string>();
        if (queue == null)
        {
            queue = new List<EventData>();
        }

        Load();
        // Runs after Load, so an AppStart recorded in a previous session is not sent again.
        Send("AppStart");

        StartCoroutine(UpdateEvents());
    }

    void Load()
    {
        if (!GameSave.Exists(SAVE_FILE_NAME))
        {
            InitFirstTime();
            return;
        }

        GameSave save = new GameSave(GameSave.Type.READ, -1);
        save.Load(SAVE_FILE_NAME);

        // The file holds a count followed by that many names, as Save writes them.
        int count = save.ReadInt();
        for (int i = 0; i < count; i++)
        {
            string evtName = save.ReadString();
            sentEvents.Add(evtName);
        }
    }

    void Save()
    {
        GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
        save.WriteInt(sentEvents.Count);

        for (int i = 0; i < sentEvents.Count; i++)
        {
            save.WriteString(sentEvents[i]);
        }

        save.Save(SAVE_FILE_NAME);
    }

    void InitFirstTime()
    {
        // With no file yet, this writes the current list so later loads find one.
        Save();
    }

    void SendInternal(string name)
    {
        if (sentEvents != null)
        {
            if (sentEvents.Contains(name))
            {
                return;
            }
        }

        if (queue == null)
        {
            queue = new List<EventData>();
            queue.Add(new EventData(name));
        }
        else
        {
            // A name already waiting is not queued twice, even with a different condition; the
            // first entry queued wins.
            bool shouldAdd = true;
            for (int i = 0; i < queue.Count; i++)
            {
                if (queue[i].name == name)
                {
                    shouldAdd = false;
                    break;
                }
            }

            if (shouldAdd)
            {
                queue.Add(new EventData(name));
            }
        }
    }

    void AddInternal(string name, Func<bool> condition)
    {
        if (sentEvents != null)
        {
            if (sentEvents.Contains(name))
            {
                return;
            }
        }

        if (queue == null)
        {
            queue = new List<EventData>();
            queue.Add(new EventData(name, condition));
        }
        else
        {
            bool shouldAdd = true;
            for (int i = 0; i < queue.Count; i++)
            {
                if (queue[i].name == name)
                {
                    shouldAdd = false;
                    break;
                }
            }

            if (shouldAdd)
            {
                queue.Add(new EventData(name, condition));
            }
        }
    }

    IEnumerator UpdateEvents()
    {
        while (true)
        {
            bool sentAnEvent = false;
            for (int i = 0; i < queue.Count; i++)
            {
                EventData evt = queue[i];
                // Names queued before the saved list was loaded are dropped here rather than sent
                // again.
                if (sentEvents.Contains(evt.name))
                {
                    queue.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the loop on the element that moved into
                    // this slot.
                    i--;
                }
                else if (evt.condition == null || evt.condition())
                {
                    Analytics.SendJourneyEvent(evt.name);
                    sentEvents.Add(evt.name);
                    sentAnEvent = true;

                    queue.RemoveAt(i);
                    i--;
                }
            }

            if (sentAnEvent)
            {
                // Saves once per pass, however many events went out in it.
                Save();
            }

            yield return new WaitForSecondsRealtime(0.1f);
        }
    }
}
