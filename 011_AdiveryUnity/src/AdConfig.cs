/*
 * Sets this build's ad defaults: no interstitial interval, interstitials from level 3, separate
 * interstitial zones, and manual banner refresh with an interval of 10.
 */
using UnityEngine;

public class AdConfig : AdConfigBase {
    public override float GetDefaultInterstitialAdInterval() {
        return 0;
    }

    public override int GetDefaultInterstitialAdStartLevel() {
        return 3;
    }

    public override bool HasSeparateInterstitialZones() {
        return true;
    }

    public override bool RequiresManualBannerRefresh() {
        return true;
    }

    public override float GetDefaultManualBannerRefreshInterval() {
        return 10;
    }
}
