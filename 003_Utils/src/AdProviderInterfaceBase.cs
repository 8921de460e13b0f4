/*
 * Base class for an ad provider: the one instance registered in Awake is what AdManager reaches
 * through instance to initialize, load, show and hide ads, with results coming back through
 * callbacks that carry the zone name.
 */
using System;

using UnityEngine;

public abstract class AdProviderInterfaceBase : MonoBehaviour {
    public static AdProviderInterfaceBase instance;
    void Awake() { Singleton.Singleton.SetInstance(this, ref instance); }

    // Virtual.
    public virtual void Init(Action successCallback, Action<string> failureCallback) {
        // Succeeds at once by default, so AdManager's init wait ends immediately; failureCallback
        // is never called here.
        successCallback();
    }

    // Abstract (mandatory).
    public abstract void LoadRewardedAd(string zoneName, Action<string, object> successCallback, Action<string, AdManager.AdError> failureCallback);
    /// <summary>
    /// data is the handle that the load success callback handed back for that zone.
    /// </summary>
    public abstract void ShowRewardedAd(string zoneName , string internalZoneName, Action<string> rewardCallback, Action<string> failureCallback, Action<string> incompleteCallback, object data);
    public abstract void LoadInterstitialAd(string zoneName, Action<string, object> successCallback, Action<string, AdManager.AdError> failureCallback);
    public abstract void ShowInterstitialAd(string zoneName, object data);
    public abstract void ShowBannerAd(string zoneName, Action<string> successCallback, Action<string, AdManager.AdError> failureCallback);
    public abstract void HideBannerAd(string zoneName);
    public abstract string GetZoneId(string zoneName);

}
