/*
 * Main menu that builds a bar of bottom buttons from the configured list once, then refreshes
 * their notification badges and locks on every show. The bar is laid out by index: child i of
 * ButtonsBar matches config entry i. The notification and lock passes rely on this order. OnShow
 * receives a float delay as its data and slides the bar in after that delay. AnimateButtonsBar
 * measures the bar's resting Y and height on its first call and reuses them for every later slide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Meldarex.Framework;
using Malee.List;
using TMPro;

public class StartMenu : UiElement
{
	/// <summary>
	/// Extra distance below the bar's own height, so that the hidden bar sits fully off its resting
	/// place.
	/// </summary>
	private const float BAR_HIDE_OFFSET = 60;

	/// <summary>
	/// One configured bottom button; lockLevel is the level the button unlocks at.
	/// </summary>
	[System.Serializable]
	public class BottomButtonData
	{
		public BottomButton type;
		public int lockLevel;
	}

	/// <summary>
	/// A non-generic subclass gives the serializer a concrete type for the list.
	/// </summary>
	[System.Serializable]
	public class BottomButtonList : ReorderableArray<BottomButtonData>
	{
	}

	public enum BottomButton
	{
		RATE,
		CHALLENGE,
		SKINS,
		IDLE,
		ROULETTE,
		REWARD,
		MISSIONS,
	}

	[SerializeField]
	StartMenuConfig config;

	bool rateInProgress;
	/// <summary>
	/// A value of -1 means not measured yet; AnimateButtonsBar fills these in on its first call.
	/// </summary>
	float buttonsBarInitialY = -1;
	float buttonsBarHeight = -1;
	GameObject shopButton;

	/// <summary>
	/// Makes sure the bar is built only once per instance, even though OnShow runs many times.
	/// </summary>
	bool buttonsBarCreated;

	public override void OnShow (object data)
	{
		// The show data must be a boxed float, otherwise the cast throws; OnShowRequiresData
		// returning true signals that data is expected.
		float delay = (float)data;

		rateInProgress = false;

		if (LevelManager.instance.GetCommonLevelNumber () >= CommonUi.instance.Config.startMenuMinLevel && AdManager.instance.AreAdsEnabled ()) {
			transform.Find ("NoAdsButton").gameObject.SetActive (true);
		} else {
			transform.Find ("NoAdsButton").gameObject.SetActive (false);
		}

		// Hides the NoAds button again if ads are off, no-ads is already bought, IAPs are off, the
		// no-ads offer is unavailable, or the shop is enabled.
		if (!AdManager.instance.AreAdsEnabled() || IapManager.instance.IsNoAdsPurchased() || !App.AreIapsEnabled() || !IapManager.instance.IsNoAdsAvailable() || (App.AreIapsEnabled() && App.IsShopEnabled())) {
			transform.Find ("NoAdsButton").gameObject.SetActive (false);
		}

		shopButton = transform.Find ("ShopButton").gameObject;
		// Stays hidden until ShowButtonsOnStart reveals it after the delay.
		shopButton.SetActive (false);

		if (!buttonsBarCreated) {
			CreateButtonsBar ();

			buttonsBarCreated = true;
		}
		// Both passes index ButtonsBar children by position, so they must run after
		// CreateButtonsBar.
		InitBottomButtonsNotifications ();
		InitBottomButtonsLocks ();

		StartCoroutine (ShowButtonsOnStart (delay));

		if (CommonUi.instance.Config.hasStartOverlay) {
			transform.Find ("StartOverlay").gameObject.SetActive (true);
		}

		if (App.IsRecordMode ()) {
			transform.Find ("SettingsButton").gameObject.SetActive (false);
			transform.Find ("InstagramButton").gameObject.SetActive (false);
		}
	}

	IEnumerator ShowButtonsOnStart (float delay)
	{
		// With a positive delay, the bar is snapped to its hidden position first so that it does
		// not stay visible during the wait.
		if (delay > 0) {
			AnimateButtonsBar (false, true);

			yield return new WaitForSecondsRealtime (delay);
		}

		if (CanShowBottomButtons()) {
			AnimateButtonsBar (true);
		} else {
			AnimateButtonsBar (false, true);
		}

		// The shop button appears only together with the bottom buttons.
		if (App.IsShopEnabled () && CanShowBottomButtons()) {
			shopButton.SetActive (true);
			Ui.PlayAppearAnimation (shopButton.transform);
		}
	}

	public override bool OnShowRequiresData ()
	{
		return true;
	}

	public override void OnHide ()
	{
		// Stops a pending ShowButtonsOnStart, which could otherwise slide the bar back in after
		// the menu is hidden.
		StopAllCoroutines ();

		AnimateButtonsBar (false);
	}

	public void OnNoAdsButtonPressed ()
	{
		IapManager.instance.BuyNoAds ("StartMenu");
	}

	public void OnSettingsButtonPressed ()
	{
		UiManagerBase.main.Invoke ("ShowSettingsMenu");
	}

	public void OnSkinsButtonPressed ()
	{
		UiManagerBase.main.Invoke ("ShowSkinsMenu");
	}

	public void OnShareButtonPressed ()
	{
		SocialManager.instance.ShareSimple ();
	}

	public void OnChallengesButtonPressed ()
	{
		UiManagerBase.main.Invoke ("ShowChallengesMenu");
	}

	public void OnRateButtonPressed ()
	{
		// Ignores repeated taps while the short wait before opening the rate page is still
		// running.
		if (rateInProgress) {
			return;
		}

		StartCoroutine (GoToRatePageInMarket ());
	}

	public void OnInstagramButtonClicked()
	{
		SocialManager.instance.OpenInstagram();
		OfferManager.instance.OnInstagramOfferAccepted();
	}

	public void OnRouletteButtonPressed ()
	{
		UiManagerBase.main.Invoke ("ShowRouletteMenu");
	}

	public void OnRewardButtonPressed ()
	{
		UiManagerBase.main.Invoke ("ShowDailyRewardMenu");
	}

	public void OnMissionsButtonPressed ()
	{
		UiManagerBase.main.Invoke ("ShowDailyMissionsMenu");
	}

	bool CanShowBottomButtons ()
	{
		// Bottom buttons need the player to have reached the start menu's minimum level and at
		// least one configured button.
		return (LevelManager.instance.GetCommonLevelNumber () >= CommonUi.instance.Config.startMenuMinLevel && CommonUi.instance.Config.startMenuBottomButtons.Length > 0);
	}

	IEnumerator GoToRatePageInMarket ()
	{
		rateInProgress = true;

		yield return new WaitForSeconds(.1f);

		Utils.OS.OpenRatePage();

		rateInProgress = false;
	}

	void AnimateButtonsBar (bool show, bool force = false)
	{
		RectTransform buttonsBarRectTransform = transform.Find ("ButtonsBar").GetComponent<RectTransform>();
		// The first call measures the layout; later calls reuse the cached values.
		if (buttonsBarInitialY == -1) {
			buttonsBarInitialY = buttonsBarRectTransform.anchoredPosition.y;
			// When no banner ad can show, the bar rests at Y 15 and the BottomBar strip is hidden.
			if (!AdManager.instance.AreAdsEnabled () || !AdManager.instance.AreBannerAdsEnabled() || IapManager.instance.IsNoAdsPurchased() || App.IsRecordMode()) {
				buttonsBarInitialY = 15;
				transform.Find ("BottomBar").gameObject.SetActive (false);
			}
			// Adds the safe-area bottom inset, converted from pixels to canvas units. For example,
			// a reference height of 1920 on a 960-pixel screen gives a scale of 2, so a 30-pixel
			// inset adds 60.
			buttonsBarInitialY += Screen.safeArea.yMin * GetCanvasScale();
			buttonsBarHeight = buttonsBarRectTransform.sizeDelta.y;
		}

		float duration = .2f;

		if (force) {
			// Kills running tweens so that none of them overwrites the snapped position.
			buttonsBarRectTransform.DOKill ();

			if (show) {
				buttonsBarRectTransform.anchoredPosition = new Vector2 (buttonsBarRectTransform.anchoredPosition.x, buttonsBarInitialY);
			} else {
				// Hidden Y is the initial Y minus the height minus the offset; for example, 15 -
				// 120 - 60 = -165.
				buttonsBarRectTransform.anchoredPosition = new Vector2 (buttonsBarRectTransform.anchoredPosition.x, buttonsBarInitialY - buttonsBarHeight - BAR_HIDE_OFFSET);
			}
		} else {
			if (show) {
				// Starts from the hidden position so that the slide-up always covers the full
				// distance.
				buttonsBarRectTransform.anchoredPosition = new Vector2 (buttonsBarRectTransform.anchoredPosition.x, buttonsBarInitialY - buttonsBarHeight - BAR_HIDE_OFFSET);
				buttonsBarRectTransform.DOAnchorPosY (buttonsBarInitialY, duration).SetUpdate (true).SetEase (Ease.OutQuad);
			} else {
				buttonsBarRectTransform.DOAnchorPosY (buttonsBarInitialY - buttonsBarHeight - BAR_HIDE_OFFSET, duration).SetUpdate (true).SetEase (Ease.InQuad);
			}
		}
	}

	float GetCanvasScale ()
	{
		CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler> ();
		if (canvasScaler) {
			// Reference height divided by screen height converts pixels to canvas units; without a
			// CanvasScaler the scale is 1.
			return canvasScaler.referenceResolution.y / Screen.height;
		}

		return 1;
	}

	void CreateButtonsBar ()
	{
		Transform buttonsBar = transform.Find ("ButtonsBar");
		// Detaching comes first because Destroy is deferred until the end of the frame. Without
		// it, childCount would not drop and the loop would never end.
		while (buttonsBar.childCount > 0) {
			GameObject item = buttonsBar.GetChild (0).gameObject;

			item.transform.SetParent (null);
			Destroy (item);
		}

		for (int i = 0; i < CommonUi.instance.Config.startMenuBottomButtons.Count; i++) {
			var startMenuButton = CommonUi.instance.Config.startMenuBottomButtons [i].type;
			var button = Instantiate(GetBottomButtonPrefab(startMenuButton), buttonsBar);
			// The sibling index equals the config index, which the notification and lock passes
			// rely on.
			button.transform.SetSiblingIndex(i);

			SetButtonCallback (button, startMenuButton);
		}
	}

	GameObject GetBottomButtonPrefab (BottomButton type)
	{
		switch (type) {
			case BottomButton.RATE:
				return config.rateButtonPrefab;
			case BottomButton.CHALLENGE:
				return config.challengesButtonPrefab;
			case BottomButton.SKINS:
				return config.skinsButtonPrefab;
			case BottomButton.IDLE:
				return config.idleButtonPrefab;
			case BottomButton.ROULETTE:
				return config.rouletteButtonPrefab;
			case BottomButton.REWARD:
				return config.rewardButtonPrefab;
			case BottomButton.MISSIONS:
				return config.missionsButtonPrefab;
		}

		return null;
	}

	void SetButtonCallback (GameObject button, BottomButton type)
	{
		Button buttonComponent = button.GetComponent<Button> ();
		// Clears any listeners carried by the prefab so that only the callback set here remains.
		buttonComponent.onClick.RemoveAllListeners ();

		// IDLE has no case, so it gets no callback.
		UnityEngine.Events.UnityAction callback = null;

		switch(type) {
		case BottomButton.RATE:
			callback = () => OnRateButtonPressed ();
			break;
		case BottomButton.CHALLENGE:
			callback = () => OnChallengesButtonPressed ();
			break;
		case BottomButton.SKINS:
			callback = () => OnSkinsButtonPressed ();
			break;
		case BottomButton.ROULETTE:
			callback = () => OnRouletteButtonPressed ();
			break;
		case BottomButton.REWARD:
			callback = () => OnRewardButtonPressed ();
			break;
		case BottomButton.MISSIONS:
			callback = () => OnMissionsButtonPressed ();
			break;
		}

		if (callback != null) {
			buttonComponent.onClick.AddListener (callback);
		}
	}

	void InitBottomButtonsNotifications ()
	{
		Transform parent = transform.Find ("ButtonsBar");

		int count = CommonUi.instance.Config.startMenuBottomButtons.Count;

		for (int i = 0; i < count; i++) {
			// Each button prefab is expected to have a Notifications child.
			Transform notifications = parent.GetChild (i).Find ("Notifications");
			int notificationsNumber = GetNotificationsCount (CommonUi.instance.Config.startMenuBottomButtons [i].type);
			if (IsBottomButtonLocked (i)) {
				notificationsNumber = 0; // no notificitons for locked items
			}
			if (notificationsNumber > 0) { // always Notif.1
				notificationsNumber = 1;
			}

			// Limits the count to the number of badge objects. The loop activates them from the
			// last child backward: with 3 children and a count of 1, only child 2 is active.
			notificationsNumber = Mathf.Min (notificationsNumber, notifications.childCount);
			for (int j = 0; j < notifications.childCount; j++) {
				notifications.GetChild (notifications.childCount - j - 1).gameObject.SetActive (j < notificationsNumber);
			}
		}
	}

	/// <summary>
	/// Gives the badge count for a button type. Challenge, roulette and reward give 0 or 1, skins
	/// and missions take counts from their controllers, and rate and idle give 0.
	/// </summary>
	int GetNotificationsCount (BottomButton type)
	{
		switch (type) {
		case BottomButton.RATE:
			return 0;
		case BottomButton.CHALLENGE:
			if (!ChallengesNotificationController.ShouldShow ()) {
				return 0;
			}
			return 1;
		case BottomButton.SKINS:
			return SkinsNotificationController.GetCount ();
		case BottomButton.IDLE:
			return 0;
		case BottomButton.ROULETTE:
			if (!Roulette.instance.IsReady ()) {
				return 0;
			}
			return 1;
		case BottomButton.REWARD:
			if (!Daily.instance.DailyReward.IsReady ()) {
				return 0;
			}
			return 1;
		case BottomButton.MISSIONS:
			return Daily.instance.DailyMissions.GetNotificationCount ();
		}

		return 0;
	}

	void InitBottomButtonsLocks ()
	{
		Transform parent = transform.Find ("ButtonsBar");

		int count = CommonUi.instance.Config.startMenuBottomButtons.Count;

		for (int i = 0; i < count; i++) {
			Transform button = parent.GetChild (i);

			bool locked = IsBottomButtonLocked (i);

			// Passing true includes inactive children, so images under the lock icon also get the
			// grayscale or default material.
			foreach (var image in button.GetComponentsInChildren<Image> (true)) {
				image.material = locked ? config.GrayscaleUiMaterial : config.DefaultUiMaterial;
			}

			button.GetComponent<Button> ().interactable = !locked;

			button.transform.Find("Lock").gameObject.SetActive (locked);

			if (locked) {
					// For example, a lockLevel of 5 shows "Level 5".
					button.transform.Find ("Lock/Text").GetComponent<TextMeshProUGUI> ().text = "Level " + CommonUi.instance.Config.startMenuBottomButtons [i].lockLevel.ToString ();
			}
		}
	}

	bool IsBottomButtonLocked (int index)
	{
		// With level 3 and lockLevel 5 the button is locked; at level 5 it unlocks.
		return LevelManager.instance.GetCommonLevelNumber () < CommonUi.instance.Config.startMenuBottomButtons [index].lockLevel;
	}
}
