// Stand-in for Unity Localization: the locales that the host lists, the selected one (at startup the one PlayerPrefs saved), and string lookups that hold no tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization {
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier> {
        public string Code { get; }

        public CultureInfo CultureInfo {
            get {
                if (string.IsNullOrEmpty(Code)) return null;
                try {
                    return new CultureInfo(Code);
                }
                catch (CultureNotFoundException) {
                    return null;
                }
            }
        }

        public LocaleIdentifier(string code) {
            Code = code;
        }

        public bool Equals(LocaleIdentifier other) => string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => (Code ?? "").ToLowerInvariant().GetHashCode();
        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) => a.Equals(b);
        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) => !a.Equals(b);
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject {
        public LocaleIdentifier Identifier { get; set; }

        /// <summary>The name shown for the locale, such as "English (en)".</summary>
        public string LocaleName {
            get => name;
            set => name = value;
        }

        /// <summary>A locale for a code such as "en" or "fa", named "English (en)".</summary>
        public static Locale CreateLocale(string code) {
            var locale = CreateInstance<Locale>();
            locale.Identifier = new LocaleIdentifier(code);
            var culture = locale.Identifier.CultureInfo;
            locale.LocaleName = (culture != null ? culture.EnglishName : code) + " (" + code + ")";
            return locale;
        }

        public override string ToString() => LocaleName;
    }
}

namespace UnityEngine.Localization.Settings {
    public enum FallbackBehavior { UseProjectSettings, DontUseFallback, UseFallback }

    public class LocalesProvider {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    /// <summary>The settings load with the player here, so initialization is always done.</summary>
    public struct LocalizationInitializationOperation {
        public bool IsDone => true;
    }

    /// <summary>String lookups. The game ships no tables here, so every lookup gives null, and the game's own fallback text is used.</summary>
    public class LocalizedStringDatabase {
        public string GetLocalizedString(string tableReference, string tableEntryReference, Locale locale = null,
            FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, params object[] arguments) => null;
    }

    public static class LocalizationSettings {
        static Locale selectedLocale;

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        public static LocalizationInitializationOperation InitializationOperation => new LocalizationInitializationOperation();

        /// <summary>
        /// The chosen locale. Until something is chosen, the startup selectors pick it: the locale whose code
        /// PlayerPrefs holds under "selected-locale", else the first available one.
        /// </summary>
        public static Locale SelectedLocale {
            get {
                if (selectedLocale == null) {
                    string saved = PlayerPrefs.GetString("selected-locale", "");
                    selectedLocale = AvailableLocales.Locales.Find(l => l.Identifier.Code == saved);
                }
                if (selectedLocale == null && AvailableLocales.Locales.Count > 0) selectedLocale = AvailableLocales.Locales[0];
                return selectedLocale;
            }
            set => selectedLocale = value;
        }

        static LocalizationSettings() {
            Engine.Resetting += ResetToDefault;
            ResetToDefault();
        }

        /// <summary>Host API: the locales the game was built with, by code ("en", "fa", ...); the first is selected.</summary>
        public static void SetAvailableLocales(params string[] codes) {
            var locales = new Locale[codes.Length];
            for (int i = 0; i < codes.Length; ++i) locales[i] = Locale.CreateLocale(codes[i]);
            SetAvailableLocales(locales);
        }

        /// <summary>Host API: the locales the game was built with; the first is selected.</summary>
        public static void SetAvailableLocales(params Locale[] locales) {
            AvailableLocales.Locales.Clear();
            AvailableLocales.Locales.AddRange(locales);
            selectedLocale = null;
        }

        /// <summary>Until the host lists its own, the build holds English only.</summary>
        static void ResetToDefault() => SetAvailableLocales("en");
    }
}
