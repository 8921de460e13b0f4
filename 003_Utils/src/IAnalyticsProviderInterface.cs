/*
 * Base component for analytics back ends. GetName is the one member a provider must implement;
 * every other call is a virtual no-op. A provider therefore overrides only the events it supports,
 * and the rest are dropped without error. Being a MonoBehaviour, each provider lives on a
 * GameObject.
 */
using UnityEngine;

public abstract class IAnalyticsProviderInterface : MonoBehaviour
{
    public abstract string GetName();

    /// <summary>
    /// Empty by default. A provider that needs start-up work, such as binding an SDK, overrides
    /// this.
    /// </summary>
    public virtual void Init() { }

    /// <summary>
    /// Each overload's int value defaults to 1, so callers that only count occurrences can leave it
    /// out.
    /// </summary>
    public virtual void SendCustomEvent(string param1, int value = 1) { }

    public virtual void SendCustomEvent(string param1, string param2, int value = 1) { }

    public virtual void SendCustomEvent(string param1, string param2, string param3, int value = 1) { }

    public virtual void SendCustomEvent(string param1, string param2, string param3, string param4, int value = 1) { }

    public virtual void SendCustomEvent(string param1, string param2, string param3, string param4, string param5, int value = 1) { }

    public virtual void SendProgressionEvent(Analytics.ProgressionStatus status, string param1, int value = 1) { }

    public virtual void SendProgressionEvent(Analytics.ProgressionStatus status, string param1, string param2, int value = 1) { }

    public virtual void SendProgressionEvent(Analytics.ProgressionStatus status, string param1, string param2, string param3, int value = 1) { }

    public virtual void SendRewardedAdRequest(string zoneName) { }

    public virtual void SendRewardedAdStart(string zoneName) { }

    public virtual void SendRewardedAdFinish(string zoneName) { }

    public virtual void SendInterstitialAdStart() { }

    public virtual void SendCustomAdImpressionEvent(string zoneName, Analytics.AdZoneType adZoneType, string currency, decimal revenue) { }

    public virtual void SendIap(string currency, decimal price, string itemType, string itemId, string cartType) { }

    public virtual void SendError(string message) { }

    public virtual void SendResourceEvent(Analytics.ResourceFlowType flowType, string currency, float amount, string itemType, string itemId) { }

    public virtual void SendJourneyEvent(string name) { }

    public virtual void SendQueryEvent(string queryName, string stateName) { }

    public virtual void SendRedFlagEvent(string name, string type) { }
}
