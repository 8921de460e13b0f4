using System.Collections;
using IngameDebugConsole;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

// First settings menu screen
public class SettingsMenu : UiElement {

    GameObject soundButton;
    GameObject vibrationButton;
    GameObject notificationsButton;
    GameObject languageButton;

    /// <summary>
    /// Counts logo presses for the hidden console; never reset, so after five presses every further
    /// press opens the console again if it is hidden.
    /// </summary>
    int consoleButtonPressCount;
    
    // Called when the element is shown
    public override void OnShow() {
        // Set toggle buttons according to preferences
        soundButton = transform.Find("Panel").Find("Sound").Find("SoundButton").gameObject;
        soundButton.GetComponent<ToggleButton>().SetState(Preferences.instance.IsSoundOn());
        vibrationButton = transform.Find("Panel").Find("Vibration").Find("VibrationButton").gameObject;
        vibrationButton.GetComponent<ToggleButton>().SetState(Preferences.instance.IsVibrationOn());
        notificationsButton = transform.Find("Panel").Find("Notifications").Find("NotificationsButton").gameObject;
        notificationsButton.GetComponent<ToggleButton>().SetState(Preferences.instance.AreNotificationsOn());
        languageButton = transform.Find("Panel/Language/Button").gameObject;
        UpdateLanguageButton();
        
        // If ads are disabled, remove options on disabled => no ad removal + no restore purchases
        if (!AdManager.instance.AreAdsEnabled() || !App.AreIapsEnabled() || !IapManager.instance.IsNoAdsAvailable()) {
            transform.Find("Panel").Find("RestorePurchasesButton").gameObject.SetActive(false);
            transform.Find("Panel").Find("NoAdsButton").gameObject.SetActive(false);
            // Enable layout fitter
            transform.Find("Panel").GetComponent<VerticalLayoutGroup>().enabled = true;
            transform.Find("Panel").GetComponent<ContentSizeFitter>().enabled = true;
        }
        
        Journey.Send("SettingsMenu");
    }
    
    // Called when sound toggle button is pressed
    public void OnSoundButtonPressed() {
        // The click plays only after sound is switched on, so turning sound off is silent.
        Preferences.instance.SetSound(!Preferences.instance.IsSoundOn());
        if (Preferences.instance.IsSoundOn()) {
            AudioManager.Sfx.Play("click");
        }
    }
    
    // Called when vibration button is pressed
    public void OnVibrationButtonPressed() {
        Preferences.instance.SetVibration(!Preferences.instance.IsVibrationOn());
        if (Preferences.instance.IsVibrationOn()) {
            // Delayed so the vibration follows the toggle animation; the coroutine checks the
            // preference again in case it was switched back off meanwhile.
            StartCoroutine(VibrateAfterDelay());
        }
    }

    const float VIBRATION_DELAY = 0.1f;

    public void OnLanguageButtonPressed() {
        var locales = App.GetEnabledLocales();
        // With one or no enabled locale there is nothing to cycle to.
        if (locales.Count <= 1) {
            return;
        }

        // Holds the index after the current locale; stays 0 when the stored locale is not in the
        // list, so the first locale is picked. Example: three locales, current at index 2, gives
        // 3, which wraps to 0.
        var currentLanguageIndex = 0;
        for (var i = 0; i < locales.Count; i++) {
            if (locales[i].Identifier.Code == Preferences.instance.GetLocale()) {
                currentLanguageIndex = i + 1;
                break;
            }
        }

        if (currentLanguageIndex == locales.Count) {
            currentLanguageIndex = 0;
        }
        
        Preferences.instance.SetLocale(locales[currentLanguageIndex]);
        
        UpdateLanguageButton();
    }

    void UpdateLanguageButton() {
        var languageString = "";
        // Reads the selected locale rather than the stored preference, so the label shows the
        // language actually applied.
        languageString = LocalizationSettings.SelectedLocale.Identifier.CultureInfo.NativeName;
        languageButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = languageString;
    }
    
    IEnumerator VibrateAfterDelay() {
        yield return new WaitForSeconds(VIBRATION_DELAY);
        if (!Preferences.instance.IsVibrationOn()) {
            yield break;
        }
        VibrationManager.Medium();
    }

    // Called when notifications button is pressed
    public void OnNotificationsButtonPressed() {
        Preferences.instance.SetNotifications(!Preferences.instance.AreNotificationsOn());
        // Stops any pending reschedule so quick repeated taps trigger only one, after the last
        // change. This also stops a pending vibration coroutine.
        StopAllCoroutines();
        StartCoroutine(RescheduleNotifications(Preferences.instance.AreNotificationsOn()));
    }

    // Sleeps to avoid glitches in toggle button
    IEnumerator RescheduleNotifications(bool on) {
        // Realtime wait, so it still fires when time scale is zero.
        yield return new WaitForSecondsRealtime(0.2f);
        NotificationManager.instance.OnPreferenceChanged();
    }

    // Called when restore purchases button is pressed
    public void OnRestorePurchasesPressed() {
        IapManager.instance.RestorePurchases(false);
    }

    // Called when close button is pressed
    public void OnCloseClicked() {
        UiManagerBase.main.Invoke("HideSettingsMenu");
    }
    
    // Called when background is pressed
    public void OnBackgroundPressed() {
        UiManagerBase.main.Invoke("HideSettingsMenu");
    }
    
    // Called when back button is pressed
    public override bool HandleBackButton() {
        UiManagerBase.main.Invoke("HideSettingsMenu");
        return true;
    }

    /// <summary>
    /// When logo is pressed, increases a counter.
    /// When counter reaches 5, opens debug console.
    /// </summary>
    public void OnConsoleButtonPressed() {
        consoleButtonPressCount++;
        // Only five or more presses open the console, and only while it is not already visible.
        if (consoleButtonPressCount >= 5 && !DebugConsole.IsVisible()) {
            DebugLogManager.instance.ShowLogWindow();
        }
    }

}
