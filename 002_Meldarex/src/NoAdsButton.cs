/*
 * Every frame, checks whether the no-ads product is bought, IAPs are disabled or the product is
 * unavailable, and if any of these holds, deactivates its own GameObject. Nothing here turns it
 * back on.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple button to remove ads.
/// </summary>
public class NoAdsButton : MonoBehaviour {

    bool purchased;

    void Update() {
        purchased = IapManager.instance.IsNoAdsPurchased();
        setActive(gameObject.activeSelf);
    }

    bool isActive = true;
    void setActive(bool state) {
        isActive = state;
        if (purchased || !App.AreIapsEnabled() || !IapManager.instance.IsNoAdsAvailable()) {
            if (isActive) {
                isActive = false;
                gameObject.SetActive(false);
            }
        }
    }
    
}
