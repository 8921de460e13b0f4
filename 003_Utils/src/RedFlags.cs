/*
 * Reports two kinds of analytics event per name, each at most once. "Base" goes out when the base
 * condition first holds, and "RedFlag" when the base and red-flag conditions hold on the same
 * check. Each kind has its own queue, sent list and coroutine polling every 0.1 seconds of real
 * time, so one name can send both kinds, either or neither. Both sent lists are written to
 * red-flags.bin together, whichever coroutine triggers the save. Init runs through the
 * ResourceManager loading queue, and Load reruns when a cloud save arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RedFlags : MonoBehaviour
{
    public static RedFlags instance;

    const int SAVE_FILE_VERSION = 0;
    const string SAVE_FILE_NAME = "red-flags.bin";

    /// <summary>
    /// Null until Init. Names listed here are not queued or sent again for the base kind.
    /// </summary>
    List<string> sentBaseEvents;
    List<string> sentRedFlagEvents;

    /// <summary>
    /// Add may create these before Init, and Init keeps whatever is already there.
    /// </summary>
    List<EventData> baseQueue;
    List<EventData> redFlagQueue;

    class EventData
    {
        public string name;
        public Func<bool> baseCondition;
        public Func<bool> redFlagCondition;

        public EventData(string name, Func<bool> baseCondition, Func<bool> redFlagCondition)
        {
            // Both conditions are called every tick with no null check, so a null one would log an
            // error every tick.
            DDebug.Assert(name != null, "RedFlag name is null");
            DDebug.Assert(baseCondition != null, "RedFlag base condition is null");
            DDebug.Assert(redFlagCondition != null, "RedFlag red flag condition is null");

            this.name = name;
            this.baseCondition = baseCondition;
            this.redFlagCondition = redFlagCondition;
        }
    }

    /// <summary>
    /// Registers the name for both kinds at once; each kind skips it if it was already sent or
    /// queued.
    /// </summary>
    public static void Add(string name, Func<bool> baseCondition, Func<bool> redFlagCondition)
    {
        instance.AddInternal(name, baseCondition, redFlagCondition);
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
        sentBaseEvents = new List<string>();
        sentRedFlagEvents = new List<string>();
        if (baseQueue == null)
        {
            baseQueue = new List<EventData>();
        }
        if (redFlagQueue == null)
        {
            redFlagQueue = new List<EventData>();
        }

        Load();
        StartCoroutine(UpdateBaseEvents());
        StartCoroutine(UpdateRedFlagEvents());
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

        // The file holds the base count and names, then the red-flag count and names, in the order
        // Save writes them.
        int count = save.ReadInt();
        for (int i = 0; i < count; i++)
        {
            string evtName = save.ReadString();
            sentBaseEvents.Add(evtName);
        }
        count = save.ReadInt();
        for (int i = 0; i < count; i++)
        {
            string evtName = save.ReadString();
            sentRedFlagEvents.Add(evtName);
        }
    }

    void Save()
    {
        GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
        save.WriteInt(sentBaseEvents.Count);
        for (int i = 0; i < sentBaseEvents.Count; i++)
        {
            save.WriteString(sentBaseEvents[i]);
        }

        save.WriteInt(sentRedFlagEvents.Count);
        for (int i = 0; i < sentRedFlagEvents.Count; i++)
        {
            save.WriteString(sentRedFlagEvents[i]);
        }

        save.Save(SAVE_FILE_NAME);
    }

    void InitFirstTime()
    {
        Save();
    }

    void AddInternal(string name, Func<bool> baseCondition, Func<bool> redFlagCondition)
    {
        // Before Init the sent list is null, so only the queue is checked for a duplicate.
        if (sentBaseEvents == null || !sentBaseEvents.Contains(name))
        {
            bool add = true;
            if (baseQueue == null)
            {
                baseQueue = new List<EventData>();
            }
            else
            {
                for (int i = 0; i < baseQueue.Count; i++)
                {
                    if (baseQueue[i].name == name)
                    {
                        add = false;
                        break;
                    }
                }
            }

            if (add)
            {
                // Each queue gets its own EventData, so removing the entry from one queue leaves
                // the other in place.
                baseQueue.Add(new EventData(name, baseCondition, redFlagCondition));
            }
        }

        if (sentRedFlagEvents == null || !sentRedFlagEvents.Contains(name))
        {
            bool add = true;
            if (redFlagQueue == null)
            {
                redFlagQueue = new List<EventData>();
            }
            else
            {
                for (int i = 0; i < redFlagQueue.Count; i++)
                {
                    if (redFlagQueue[i].name == name)
                    {
                        add = false;
                        break;
                    }
                }
            }

            if (add)
            {
                redFlagQueue.Add(new EventData(name, baseCondition, redFlagCondition));
            }
        }
    }

    /// <summary>A condition that throws counts as not met this tick, so the rest of the queue is still checked.</summary>
    static bool Holds(Func<bool> condition)
    {
        try
        {
            return condition();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }

    IEnumerator UpdateBaseEvents()
    {
        while (true)
        {
            bool shouldSave = false;

            for (int i = 0; i < baseQueue.Count; i++)
            {
                EventData evt = baseQueue[i];
                // Drops names that were queued before the saved list was loaded.
                if (sentBaseEvents.Contains(evt.name))
                {
                    baseQueue.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the loop on the element that moved into
                    // this slot.
                    i--;
                }
                else if (Holds(evt.baseCondition))
                {
                    // The base kind needs only its own condition; the red-flag condition is not
                    // called here.
                    Analytics.SendRedFlagEvent(evt.name, "Base");
                    sentBaseEvents.Add(evt.name);
                    shouldSave = true;

                    baseQueue.RemoveAt(i);
                    i--;
                }
            }

            if (shouldSave)
            {
                // One save per pass writes both lists.
                Save();
            }

            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    IEnumerator UpdateRedFlagEvents()
    {
        while (true)
        {
            bool shouldSave = false;

            for (int i = 0; i < redFlagQueue.Count; i++)
            {
                EventData evt = redFlagQueue[i];
                if (sentRedFlagEvents.Contains(evt.name))
                {
                    redFlagQueue.RemoveAt(i);
                    i--;
                }
                else if (Holds(evt.baseCondition) && Holds(evt.redFlagCondition))
                {
                    // This line runs only when both conditions held on this tick. Because &&
                    // short-circuits, the red-flag condition is not called at all while the base
                    // condition is false or throws. A RedFlag event does not require the Base
                    // event to have been sent earlier.
                    Analytics.SendRedFlagEvent(evt.name, "RedFlag");
                    sentRedFlagEvents.Add(evt.name);
                    shouldSave = true;

                    redFlagQueue.RemoveAt(i);
                    i--;
                }
            }

            if (shouldSave)
            {
                Save();
            }

            yield return new WaitForSecondsRealtime(0.1f);
        }
    }
}
