/*
 * Keeps the child "Text" label showing either the active challenge number or the localized level
 * label plus the current level number. It refreshes on Init events, on locale changes and once at
 * Start.
 */
using Meldarex.Framework.CommonUI;
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace Meldarex.Framework.CommonUI {
	public class LevelNumberIndicator : UiElement {

		/// <summary>
		/// The listeners are added before the direct OnInit call, which fills the label right away
		/// instead of waiting for an event.
		/// </summary>
		private void Start() {
			EventManager.instance.AddListener<Events.Core.Init>(this, () => {
				OnInit();
			});
			EventManager.instance.AddListener<Events.Localization.LocaleChanged>(this, () => {
				UpdateLevelText();
			});
			OnInit();
		}

		private void OnInit() {
			UpdateLevelText();
		}

		/// <summary>
		/// The challenge text is a fixed literal; only the level branch goes through
		/// LocalizationUtils, so a locale change alters only that wording.
		/// </summary>
		private void UpdateLevelText() {
			bool isChallengeActive = ChallengesManager.instance.IsAnyChallengeActive();
			var textField = transform.Find("Text").GetComponent<TextMeshProUGUI>();
			if (isChallengeActive) {
				textField.text = "Challenge #" + ChallengesManager.instance.GetActiveChallengeNumber();
			} else {
				textField.text = LocalizationUtils.GetLocalizedString(
					"Meldarex.Framework.CommonUI", "in-game-menu.level", "Level") + " " + LevelManager.instance.GetLevelNumber();
			}
		}
	}
}
