/*
 * Popup offering the no-ads purchase. Each show fills the buy button's label with the no-ads
 * product's price and sends a "NoAdsOffer" journey event; buying starts the purchase tagged
 * "LargeOffer".
 */
using Meldarex.Framework.CommonUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldarex.Framework.CommonUI {
	public class NoAdsOffer : UiElement {

		private Transform box;
		private Button buyButton;
		private CanvasGroup closeButton;

		public override void OnShow() {
			box = transform.Find("Box");

			buyButton = box.Find("BuyButton").GetComponent<Button>();
			TextMeshProUGUI priceText = buyButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
			priceText.text = IapManager.instance.GetPrice(IapManager.instance.GetNoAdsProduct().id);

			Journey.Send("NoAdsOffer");
		}

		public void OnBuyClicked() {
			IapManager.instance.BuyNoAds("LargeOffer");
			// The popup hides as soon as BuyNoAds returns.
			OnCloseClicked();
		}

		public void OnCloseClicked() {
			UiManagerBase.main.Hide<NoAdsOffer>();
		}
	}

}
