/*
 * Shows or hides a banner-ad strip. On start and on each Core.Init event it hides the bar when ads
 * or banner ads are off, no-ads was bought, or record mode is on. Otherwise it grows the bar once
 * by the bottom safe-area inset, in canvas units, and pushes it to the front with a z offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdBar : MonoBehaviour {
    void Start() {
        EventManager.instance.AddListener<Events.Core.Init>(this, Check);
        Check();

        // Bring to front
        {
            var t = GetComponent<RectTransform>();
            var pos = t.anchoredPosition3D;
            pos.z = -300;
            t.anchoredPosition3D = pos;
        }
    }

    /// <summary>
    /// Guards the one-time height growth, so repeated Check calls never add the inset twice.
    /// </summary>
    bool safeAreaInitialized;

    void Check() {
        if (!gameObject.activeSelf) {
            return;
        }

        if (!AdManager.instance.AreAdsEnabled() || !AdManager.instance.AreBannerAdsEnabled() || IapManager.instance.IsNoAdsPurchased() || App.IsRecordMode()) {
            gameObject.SetActive(false);
            return;
        }

        var r = GetComponent<RectTransform>();
        if (!safeAreaInitialized) {
            Vector2 delta = r.sizeDelta;
            delta.y += Screen.safeArea.yMin * GetCanvasScale();
            r.sizeDelta = delta;
            safeAreaInitialized = true;
        }
    }

    float GetCanvasScale() {
        var scaler = GetComponentInParent<CanvasScaler>();
        if (scaler) {
            // Converts screen pixels to reference units, e.g. a 1920 reference height on a
            // 960-pixel screen gives 2.
            return scaler.referenceResolution.y / Screen.height;
        }
        return 1;
    }
}
