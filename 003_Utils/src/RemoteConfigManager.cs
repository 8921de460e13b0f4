/*
 * Reads typed remote config values. The raw strings come from the GameAnalytics SDK or, when App
 * enables the override provider, from a function set through SetOverrideGetString. Each typed
 * getter parses with the invariant culture, and for a value it cannot parse it logs an error and
 * returns the caller's default. The list getters discard the whole list if any element is bad.
 * When configs arrive, only a flag is set; it is checked when the core Init event fires, and
 * RemoteConfigReceived is raised then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;
using Events;

public class RemoteConfigManager : MonoBehaviour
{
    public static RemoteConfigManager instance;

    /// <summary>
    /// Set by either arrival path and cleared once OnInit raises the event.
    /// </summary>
    bool shouldUpdateConfigs;

    [SerializeField]
    ConfigKeyValue[] editorDefaultValues;

    Func<string, string, string> overrideGetString;

    void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    void Start()
    {
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);

        shouldUpdateConfigs = false;

        if (!App.IsOverrideRemoteConfigProviderEnabled())
        {
            // With the override provider on, the SDK's update event is not subscribed, and arrival
            // is signalled through OnOverrideRemoteConfigReceived instead.
            GameAnalyticsSDK.GameAnalytics.OnRemoteConfigsUpdatedEvent += OnConfigReceived;
        }
    }

    public string GetString(string key, string defaultValue)
    {
        if (App.IsOverrideRemoteConfigProviderEnabled())
        {
            if (overrideGetString == null)
            {
                // This warning is logged on every call while the function is missing, and each
                // such call gets its default.
                Debug.LogWarning("Override remote config provider is enabled but override function is not provided");
                return defaultValue;
            }

            return overrideGetString(key, defaultValue);
        }
        else
        {
            return GameAnalyticsSDK.GameAnalytics.GetRemoteConfigsValueAsString(key, defaultValue);
        }
    }

    public string[] GetStringList(string key, string[] defaultValue)
    {
        string str = GetString(key, "");
        // An empty or missing value falls back to the default array, so a key set to "" cannot
        // mean an empty list.
        if (str == "")
        {
            return defaultValue;
        }

        // Commas and spaces both act as separators, and empty pieces are dropped, so "3, 5,,8"
        // gives ["3","5","8"].
        return str.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public int GetInt(string key, int defaultValue)
    {
        // The default is passed as text, so a missing key parses back to it. A value such as
        // "12.5" or "abc" fails to parse and returns the default.
        string str = GetString(key, "" + defaultValue);

        try
        {
            return int.Parse(str, CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error converting remote config \"" + key + "\" to \"int\": " + ex);
            return defaultValue;
        }
    }

    public int[] GetIntList(string key, int[] defaultValue)
    {
        // The default list is turned into strings for the missing-key case and parsed back below.
        string[] arr = GetStringList(key, ArrayToStringList(defaultValue));
        int[] ints = new int[arr.Length];

        for (int i = 0; i < arr.Length; i++)
        {
            try
            {
                ints[i] = int.Parse(arr[i], CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Debug.LogError("Error converting remote config \"" + key + "\" to \"int\" list: " + ex);
                // One bad element, as in "1,x,3", rejects the whole list.
                return defaultValue;
            }
        }

        return ints;
    }

    public float GetFloat(string key, float defaultValue)
    {
        // The round-trip format in invariant culture gives the default back exactly through Parse,
        // for example 0.5 becomes "0.5".
        string str = GetString(key, FloatToString(defaultValue));

        try
        {
            return float.Parse(str, CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error converting remote config \"" + key + "\" with value \"" + str + "\" to \"float\": " + ex);
            return defaultValue;
        }
    }

    public float[] GetFloatList(string key, float[] defaultValue)
    {
        string[] arr = GetStringList(key, FloatArrayToStringList(defaultValue));
        float[] floats = new float[arr.Length];

        for (int i = 0; i < arr.Length; i++)
        {
            try
            {
                floats[i] = float.Parse(arr[i], CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Debug.LogError("Error converting remote config \"" + key + "\" to \"float\" list: " + ex);
                return defaultValue;
            }
        }

        return floats;
    }

    public bool GetBool(string key, bool defaultValue)
    {
        // "" + true gives "True", which ConfigEquals matches regardless of case, as it does "TRUE"
        // or "false" from the server. A value such as "yes" or "1" logs an error and returns the
        // default.
        string str = GetString(key, "" + defaultValue);
        if (ConfigEquals(str, "true"))
        {
            return true;
        }
        else if (ConfigEquals(str, "false"))
        {
            return false;
        }

        Debug.LogError("Value of remote config with key \"" + key + "\" did not match \"True\" or \"False\". Received value: " + str);
        return defaultValue;
    }

    public bool[] GetBoolList(string key, bool[] defaultValue)
    {
        string[] arr = GetStringList(key, ArrayToStringList(defaultValue));
        bool[] bools = new bool[arr.Length];

        for (int i = 0; i < arr.Length; i++)
        {
            if (ConfigEquals(arr[i], "true"))
            {
                bools[i] = true;
            }
            else if (ConfigEquals(arr[i], "false"))
            {
                bools[i] = false;
            }
            else
            {
                Debug.LogError("Value of remote config with key \"" + key + "\" did not match \"True\" or \"False\". Received element value: " + arr[i]);
                return defaultValue;
            }
        }

        return bools;
    }

    public void SetOverrideGetString(Func<string, string, string> overrideGetString)
    {
        this.overrideGetString = overrideGetString;
    }

    public void OnOverrideRemoteConfigReceived()
    {
        OnConfigReceived();
    }

    void OnConfigReceived()
    {
        shouldUpdateConfigs = true;
    }

    void OnInit()
    {
        // Only configs that arrived by the time Core.Init fires raise RemoteConfigReceived here,
        // and the flag is then cleared.
        if (shouldUpdateConfigs)
        {
            EventManager.instance.Call<Events.Analytics.RemoteConfigReceived>();
            shouldUpdateConfigs = false;
        }
    }

    IEnumerator SimulateRemoteConfigReceive()
    {
        yield return new WaitForSecondsRealtime(0.01f);
        shouldUpdateConfigs = true;
    }

    static bool ConfigEquals(string value, string other)
    {
        return value.Equals(other, StringComparison.InvariantCultureIgnoreCase);
    }

    static string[] ArrayToStringList<T>(T[] array)
    {
        string[] arr = new string[array.Length];
        for (int i = 0; i < array.Length; i++)
        {
            // Plain string concatenation formats floats in the current culture, so float lists go
            // through FloatArrayToStringList instead.
            arr[i] = "" + array[i];
        }
        return arr;
    }

    static string[] FloatArrayToStringList(float[] array)
    {
        string[] arr = new string[array.Length];
        for (int i = 0; i < array.Length; i++)
        {
            arr[i] = FloatToString(array[i]);
        }
        return arr;
    }

    static string FloatToString(float value)
    {
        // In a culture with a comma decimal separator, plain formatting would give "0,5", which
        // GetStringList would split into two elements.
        return value.ToString("R", CultureInfo.InvariantCulture);
    }

    [Serializable]
    class ConfigKeyValue
    {
        public string key;
        public string value;
    }
}
