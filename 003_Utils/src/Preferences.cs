/*
 * Keeps the player's locale, sound, music, notification and vibration settings in PlayerPrefs and
 * caches them in fields. Init runs from the resource loading queue and loads the stored values,
 * writing defaults on first run. Only after that do the assertions in the sound, music, vibration
 * and notification getters pass. Every setter updates its cached value and saves all settings at
 * once, writing them to disk.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;

public class Preferences : MonoBehaviour {

    public static Preferences instance;

    //==============================================================================
    // Prefs keys
    //==============================================================================

    private const string LOCALE_KEY = "selected-locale";
    private const string SOUND_KEY = "sound";
    private const string MUSIC_KEY = "music";
    private const string NOTIFICATIONS_KEY = "notifications";
    private const string VIBRATION_KEY = "vibration";

    //==============================================================================
    // Variables
    //==============================================================================

    private bool initialized = false;

    /// <summary>
    /// Cached copies of the stored settings, valid only after Init has run; language holds a locale
    /// code.
    /// </summary>
    private string language;
    private bool sound;
    private bool music;
    private bool notifications;
    private bool vibration;

    //==============================================================================
    // Unity callbacks
    //==============================================================================

    private void Awake() {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Start() {
        ResourceManager.instance.AddToLoadingQueue(Init, GetType(), uint.MaxValue - 1);
    }

    //==============================================================================
    // Init
    //==============================================================================

    private void Init() {
        Load();
        initialized = true;
    }

    //==============================================================================
    // Public methods
    //==============================================================================

    public string GetLocale() {
        return language;
    }

    public void SetLocale(UnityEngine.Localization.Locale locale) {
        // The analytics event is sent only when the code differs from the cached one, but the
        // locale is always applied and saved.
        string newLanguage = locale.Identifier.Code;
        LocalizationSettings.SelectedLocale = locale;

        if (language != newLanguage) {
            Analytics.SendPreferenceChange("Language", newLanguage);
        }

        language = newLanguage;

        Save();
    }

    //==========================================================================

    public bool IsSoundOn() {
        DDebug.Assert(initialized, "Tried to access Sound state before preferences were initialized");
        return sound;
    }

    public void SetSound(bool on) {
        // Unlike SetLocale, the setters report to Analytics on every call, even when the value
        // does not change.
        Analytics.SendPreferenceChange("Sound", on);
        sound = on;
        Save();
    }

    public bool IsMusicOn() {
        DDebug.Assert(initialized, "Tried to access Music state before preferences were initialized");
        return music;
    }

    public void SetMusic(bool on) {
        Analytics.SendPreferenceChange("Music", on);
        music = on;
        Save();
    }

    public bool IsVibrationOn() {
        DDebug.Assert(initialized, "Tried to access Vibration state before preferences were initialized");
        return vibration;
    }

    public void SetVibration(bool on) {
        Analytics.SendPreferenceChange("Vibration", on);
        vibration = on;
        Save();
    }

    public bool AreNotificationsOn() {
        DDebug.Assert(initialized, "Tried to access Notifications state before preferences were initialized");
        return notifications;
    }

    public void SetNotifications(bool on) {
        Analytics.SendPreferenceChange("Notifications", on);
        notifications = on;
        Save();
    }

    //==========================================================================

    public bool IsInitialized() {
        // Reports whether stored preferences exist, not whether Init has run, so data saved in an
        // earlier session makes it true even before Init.
        return PreferencesExist();
    }

    public static void ResetData() {
        // Writes defaults straight to PlayerPrefs; the cached fields of a running instance are not
        // touched and keep their old values until Load runs.
        SaveString(LOCALE_KEY, LocalizationSettings.SelectedLocale.Identifier.Code);
        SaveBool(SOUND_KEY, true);
        SaveBool(MUSIC_KEY, true);
        SaveBool(NOTIFICATIONS_KEY, true);
        SaveBool(VIBRATION_KEY, true);
    }

    //==============================================================================
    // Private methods
    //==============================================================================

    private void Load() {
        // On first run the defaults are saved and then read back below, so both paths fill the
        // fields from PlayerPrefs.
        if (!PreferencesExist()) {
            SaveDefaults();
        }

        language = LoadString(LOCALE_KEY);
        sound = LoadBool(SOUND_KEY);
        music = LoadBool(MUSIC_KEY);
        notifications = LoadBool(NOTIFICATIONS_KEY);
        vibration = LoadBool(VIBRATION_KEY);
    }

    private void SaveDefaults() {
        sound = true;
        music = true;
        notifications = true;
        vibration = true;

        // If reading the selected locale throws, the locale falls back to "en".
        try {
            // Use phone language if available
            language = LocalizationSettings.SelectedLocale.Identifier.Code;
        }
        catch (System.Exception) {
            // Set English by default
            language = "en";
        }

        Save();
    }

    private void Save() {
        // All five keys are written on every save, so PreferencesExist can check just one of them.
        SaveString(LOCALE_KEY, language);
        SaveBool(SOUND_KEY, sound);
        SaveBool(MUSIC_KEY, music);
        SaveBool(NOTIFICATIONS_KEY, notifications);
        SaveBool(VIBRATION_KEY, vibration);
        Flush();
    }

    //==========================================================================
    // Utils
    //==========================================================================

    private static bool PreferencesExist() {
        // Only the vibration key is checked as the sign that settings were saved.
        return PlayerPrefs.HasKey(VIBRATION_KEY);
    }

    // Load

    private static string LoadString(string key) {
        // A missing key reads as an empty string here and as 0 in LoadInt.
        return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : "";
    }

    private static int LoadInt(string key) {
        return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : 0;
    }

    private static bool LoadBool(string key) {
        // Bools are stored as 1 or 0; a missing key or any other stored number reads as false.
        return LoadInt(key) == 1;
    }

    // Save

    private static void SaveString(string key, string value) {
        PlayerPrefs.SetString(key, value);
    }

    private static void SaveInt(string key, int value) {
        PlayerPrefs.SetInt(key, value);
    }

    private static void SaveBool(string key, bool value) {
        SaveInt(key, value ? 1 : 0);
    }

    private static void Flush() {
        PlayerPrefs.Save();
    }
}
