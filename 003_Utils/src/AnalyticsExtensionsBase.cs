/*
 * Abstract singleton through which each game supplies the values analytics needs: the current
 * level id, event values and whether analytics is active. Subclasses must implement
 * GetCurrentLevelId and may override the virtual defaults.
 */
using UnityEngine;
using Utils;

public abstract class AnalyticsExtensionsBase : MonoBehaviour
{
    public static AnalyticsExtensionsBase instance;


    public abstract string GetCurrentLevelId();

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    public virtual int GetPlaytimeEventValue()
    {
        try
        {
            // Falls back to 1 when asking MessageManager throws.
            return MessageManager.instance.AskInt("CommonLevel");
        }
        catch (System.Exception)
        {
        }
        return 1;
    }

    public virtual int GetSessionEventValue()
    {
        return (int)PlaytimeManager.instance.GetPlaytimeSeconds();
    }

    public virtual int GetIapEventValue()
    {
        return (int)PlaytimeManager.instance.GetPlaytimeSeconds();
    }

    public virtual bool IsAnalyticsActive()
    {
        return true;
    }
}
