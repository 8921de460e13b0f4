/*
 * Tracks ordered funnels. Each query is a list of states, and a state is reported once its own
 * condition and the conditions of every state before it all hold. Each newly reached state is sent
 * once through Analytics.SendQueryEvent. The pairs already sent are kept per query name in
 * query.bin so they are not sent again in later sessions. The coroutine waits for ResourceManager
 * to finish loading, then re-checks every query each 0.1 seconds. Load reruns when a cloud save
 * arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Query : MonoBehaviour
{
    public static Query instance;

    const int SAVE_FILE_VERSION = 0;
    const string SAVE_FILE_NAME = "query.bin";

    /// <summary>
    /// Maps each query name to the state names already sent for it.
    /// </summary>
    Dictionary<string, List<string>> sentEvents;
    List<QueryData> queries;

    class QueryData
    {
        public string name;
        public List<QueryState> states;

        public QueryData(string name, List<QueryState> states)
        {
            this.name = name;
            this.states = states;
        }
    }

    /// <summary>
    /// A name that is already registered is ignored, so repeat calls keep the first set of states.
    /// </summary>
    public static void Add(string name, params QueryState[] states)
    {
        instance.AddInternal(name, states);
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
        sentEvents = new Dictionary<string, List<string>>();
        if (queries == null)
        {
            queries = new List<QueryData>();
        }

        Load();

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

        // The file holds the number of query entries, then for each entry a name, a state count
        // and that many state names, matching Save.
        int versionCount = save.ReadInt();
        for (int i = 0; i < versionCount; i++)
        {
            string query = save.ReadString();
            int stateCount = save.ReadInt();
            for (int j = 0; j < stateCount; j++)
            {
                string state = save.ReadString();

                AddSentEvent(query, state);
            }
        }
    }

    void Save()
    {
        GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
        save.WriteInt(sentEvents.Count);
        foreach (KeyValuePair<string, List<string>> kvp in sentEvents)
        {
            save.WriteString(kvp.Key);
            save.WriteInt(kvp.Value.Count);
            for (int i = 0; i < kvp.Value.Count; i++)
            {
                save.WriteString(kvp.Value[i]);
            }
        }

        save.Save(SAVE_FILE_NAME);
    }

    void InitFirstTime()
    {
        Save();
    }

    void AddInternal(string name, params QueryState[] states)
    {
        if (queries == null)
        {
            queries = new List<QueryData>();
        }
        else
        {
            for (int i = 0; i < queries.Count; i++)
            {
                if (queries[i].name == name)
                {
                    return;
                }
            }
        }

        // Copies the params array, so later changes to the caller's array do not reach the stored
        // states.
        List<QueryState> qStates = new List<QueryState>(states);
        queries.Add(new QueryData(name, qStates));
    }

    IEnumerator UpdateEvents()
    {
        // No condition is checked until ResourceManager reports loading done; yield return 0 waits
        // one frame.
        while (!ResourceManager.instance.IsLoadingDone())
        {
            yield return 0;
        }

        while (true)
        {
            bool shouldSave = false;

            for (int i = 0; i < queries.Count; i++)
            {
                QueryData qd = queries[i];
                bool queryFulfilled = true;

                // States are checked from the first on each pass, including ones already sent. For
                // example, with states A, B and C where A and B were sent, C is sent only on a
                // pass where A, B and C all hold.
                for (int j = 0; j < qd.states.Count; j++)
                {
                    QueryState state = qd.states[j];
                    bool stateFulfilled = false;

                    try
                    {
                        // A condition that throws is logged and counts as not met, which ends this
                        // query's check for the pass.
                        stateFulfilled = state.condition();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Exception in Query state condition \"" + qd.name + "/" + state.name + "\": " + ex);
                    }

                    queryFulfilled &= stateFulfilled;

                    if (!queryFulfilled)
                    {
                        break;
                    }
                    else if (!IsAlreadySent(qd.name, state.name))
                    {
                        SendQueryEvent(qd.name, state.name);
                        AddSentEvent(qd.name, state.name);
                        shouldSave = true;

                        // Sending the last state finishes the query. It is removed, and the index
                        // steps back to the element that moved into this slot.
                        if (j == qd.states.Count - 1)
                        {
                            queries.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                }

                // Waits one frame per query, so a long list is spread over several frames.
                yield return 0;
            }

            if (shouldSave)
            {
                Save();
            }

            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    void AddSentEvent(string query, string state)
    {
        if (sentEvents == null)
        {
            sentEvents = new Dictionary<string, List<string>>();
        }

        if (!sentEvents.ContainsKey(query))
        {
            sentEvents.Add(query, new List<string>());
        }

        sentEvents[query].Add(state);
    }

    bool IsAlreadySent(string query, string state)
    {
        // With no map yet, nothing counts as sent.
        if (sentEvents == null)
        {
            return false;
        }
        else
        {
            if (sentEvents.ContainsKey(query))
            {
                return sentEvents[query].Contains(state);
            }
            else
            {
                return false;
            }
        }
    }

    static void SendQueryEvent(string query, string state)
    {
        Analytics.SendQueryEvent(ProcessEventName(query), ProcessEventName(state));
    }

    /// <summary>
    /// Joins hyphen-separated words into one capitalized name. Hyphens are dropped, the first
    /// letter and each letter after a hyphen are uppercased, and the rest are lowercased, so
    /// "first-LEVEL-won" becomes "FirstLevelWon". An empty name gives an empty string.
    /// </summary>
    static string ProcessEventName(string eventName)
    {
        List<char> chars = new List<char>();

        bool conversion = true;

        for (int i = 0; i < eventName.Length; i++)
        {
            if (eventName[i] == '-')
            {
                conversion = true;
            }
            else if (conversion)
            {
                conversion = false;
                chars.Add(Char.ToUpper(eventName[i]));
            }
            else
            {
                chars.Add(Char.ToLower(eventName[i]));
            }
        }

        return new string(chars.ToArray());
    }
}
