/*
 * A five-star rating popup. Each show resets every star to inactive, disables the rate button and
 * hides the close button, which fades in after three seconds. Clicking a star lights it and all
 * stars before it and enables the rate button. Rating reports acceptance, closes the popup, and
 * opens the rate page only for four or five stars.
 */
using System.Collections;
using System.Collections.Generic;
using Meldarex.Framework.CommonUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldarex.Framework.CommonUI {
	public class RateOffer : UiElement {

		private Transform box;
		private Transform starsParent;

		private Button rateButton;
		private GameObject rateButtonLight;
		private CanvasGroup closeButton;

		/// <summary>
		/// 0 until a star is clicked, then 1 to 5; the rate button stays disabled while it is 0.
		/// </summary>
		private int selectedRating;

		public override void OnShow() {
			box = transform.Find("Box");

			starsParent = box.Find("Stars");
			selectedRating = 0;
			for (int i = 0; i < 5; i++) {
				SetStarActive(i, false);
			}

			rateButton = box.Find("RateButton").GetComponent<Button>();
			rateButtonLight = box.Find("RateButton").Find("LightMask").gameObject;
			rateButton.GetComponent<AnimatedUiElement>().SetImportance(AnimatedUiElement.Importance.NORMAL);
			rateButton.interactable = false;
			rateButtonLight.SetActive(false);

			closeButton = box.Find("CloseButton").GetComponent<CanvasGroup>();
			closeButton.gameObject.SetActive(false);
			StartCoroutine(ShowCloseButton());
		}

		/// <summary>
		/// index is zero-based; for example, index 2 gives rating 3 and lights stars 0, 1 and 2.
		/// </summary>
		public void OnStarClicked(int index) {
			selectedRating = index + 1;
			for (int i = 0; i < 5; i++) {
				SetStarActive(i, index >= i);
			}

			// Importance and the light change only on the first star click after each show.
			if (!rateButton.interactable) {
				rateButton.interactable = true;
				rateButton.GetComponent<AnimatedUiElement>().SetImportance(AnimatedUiElement.Importance.HIGH);
				rateButtonLight.SetActive(true);
			}
		}

		public void OnRateClicked() {
			OfferManager.instance.OnRateOfferAccepted();
			OnCloseClicked();
			if (selectedRating >= 4) {
				Utils.OS.OpenRatePage();
			}
		}

		public void OnCloseClicked() {
			UiManagerBase.main.Hide<RateOffer>();
		}

		/// <summary>
		/// Expects the stars as the first five children of Stars, each with Active and Inactive
		/// children.
		/// </summary>
		private void SetStarActive(int index, bool active) {
			Transform starButton = starsParent.GetChild(index);
			starButton.Find("Active").gameObject.SetActive(active);
			starButton.Find("Inactive").gameObject.SetActive(!active);
		}

		/// <summary>
		/// A realtime wait, so the delay still elapses when Time.timeScale is zero.
		/// </summary>
		private IEnumerator ShowCloseButton() {
			yield return new WaitForSecondsRealtime(3f);
			Ui.FadeIn(closeButton);
		}
	}

}
