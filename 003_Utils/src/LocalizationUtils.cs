/*
 * Looks up a localized string in the selected locale. Returns the given fallback when the lookup
 * throws, returns null, or yields a missing-translation message; that message is logged as a
 * warning.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;

public static class LocalizationUtils
{
	public static string GetLocalizedString(string tableName, string key, string fallback, params object[] arguments)
	{
		string result = null;
		try
		{
			result = LocalizationSettings.StringDatabase.GetLocalizedString(tableName, key, LocalizationSettings.SelectedLocale, fallbackBehavior: UnityEngine.Localization.Settings.FallbackBehavior.UseProjectSettings, arguments);
		}
		catch (System.Exception ex)
		{
			Debug.LogError(ex.ToString());
			result = null;
		}
		if (result == null)
            return fallback;

		// Detects the missing-translation text by its wording, so a real translation containing
		// this phrase would also be replaced.
		if (result.Contains("No translation found for"))
		{
			Debug.LogWarning(result);
			return fallback;
		}

		return result;
	}
}
