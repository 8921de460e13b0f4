/*
 * After a queued init step, polls the selected locale every frame. When its code changes, raises
 * LocaleChanged once localization initialization has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class LocaleChangeListener : MonoBehaviour
{
	private string lastLocaleCode;

	private void Start()
	{
		ResourceManager.instance.AddToLoadingQueue(Init, "LocaleChangeListener", uint.MaxValue - 1);
	}

	private void Init()
	{
		lastLocaleCode = GetCurrentLocaleCode();
		StartCoroutine(MonitorSelectedLocale());
	}

	private IEnumerator MonitorSelectedLocale()
	{
		while (true)
		{
			string systemLocaleCode = GetCurrentLocaleCode();

			// Check if locale has changed
			if (lastLocaleCode != systemLocaleCode)
			{
				// Stored before the wait, so later polls compare against the new code and report
				// only further changes.
				lastLocaleCode = systemLocaleCode;

				// Wait for Unity to finish initializing everything
				while (!LocalizationSettings.InitializationOperation.IsDone)
					yield return 0;

				EventManager.instance.Call<Events.Localization.LocaleChanged>();
			}

			yield return 0;
		}
	}

	private static string GetCurrentLocaleCode()
	{
		return LocalizationSettings.SelectedLocale.Identifier.Code;
	}
}
