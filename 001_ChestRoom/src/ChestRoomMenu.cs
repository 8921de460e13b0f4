/*
 * Runs a chest-picking screen. On every show it resets the nine chest blocks, the three keys and
 * up to two special-reward previews, then starts a ChestRoomManager session and shows the skins
 * that can be won. Each chest click spends a key and asks the manager for a reward. It waits for
 * the chest's own open animation, then shows either a special skin, whose challenge it completes,
 * or a gem amount, which it grants through events. After the third key, the keys fade and either a
 * Next button or an ad-based key refill offer appears. Exit hands control to a skin progress menu
 * or restarts the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using DG.Tweening;

public class ChestRoomMenu : UiElement {
	public static ChestRoomMenu instance;
	public bool Showing { get; private set; }

	Transform panel;
	Transform[] blocks;
	Transform[] keys;
	Transform[] specialRewards;
	Transform keyRefillButton;
	Transform noThanksButton;
	Transform nextButton;
	/// <summary>
	/// Holds the coroutine that reveals the refill and No Thanks buttons, so a successful ad can
	/// stop it before No Thanks fades in over the hidden buttons.
	/// </summary>
	Coroutine keyRefillClickedIEnumerator;

	CanvasGroup rewardEffects;
	Tweener haloTweener;
	/// <summary>
	/// Maps each skin type to the last skin id unlocked during this showing; a later unlock of the
	/// same type overwrites the earlier one.
	/// </summary>
	Dictionary<string, string> lastUnlockedSkins;

	bool initialized;
	/// <summary>
	/// Keys spent since the last refill, from 0 to 3; it also picks which key icon goes dark.
	/// </summary>
	int keyUsed;
	int keyRefilled;

	public override void OnShow() {
		Singleton.Singleton.SetInstance(this, ref instance);
		Showing = true;
		Journey.Send("ChestRoomMenu");

		// Lookups and listener wiring run once, because repeating them would add duplicate
		// listeners and make one click open several chests.
		if (!initialized) {
			panel = transform.Find("Panel");

			// blocks
			blocks = new Transform[9];
			// The array holds nine slots, and every later loop walks all nine, so the Blocks
			// parent is expected to have exactly nine children.
			Transform blocksParent = transform.Find("Panel/ChestRect").Find("Blocks");
			for (int i = 0; i < blocksParent.childCount; i++) {
				blocks[i] = blocksParent.GetChild(i);
				// Copying i gives each lambda its own index; capturing i directly would hand every
				// button the loop's final value.
				int index = i;
				blocks[i].Find("Button").GetComponent<Button>().onClick.AddListener(() => { OnChestClicked(index); });
			}

			// keys
			keys = new Transform[3];
			Transform keysParent = transform.Find("Keys");
			for (int i = 0; i < keysParent.childCount; i++) {
				keys[i] = keysParent.GetChild(i);
			}

			specialRewards = new Transform[2];
			// Passing true includes inactive objects, which matters because
			// ResetSpecialRewardGroup deactivates these slots on each show.
			var specialRewardsComponents = transform.Find("Panel/TopBar").Find("SpecialRewards").GetComponentsInChildren<ChestRoomSpecialRewardController>(true);
			for (int i = 0; i < specialRewardsComponents.Length; ++i) {
				specialRewards[i] = specialRewardsComponents[i].transform;
			}

			// key refill button
			keyRefillButton = transform.Find("KeyRefillButton");
			keyRefillButton.GetComponent<Button>().onClick.AddListener(OnKeyRefillClicked);

			noThanksButton = transform.Find("NoThanksButton");
			noThanksButton.GetComponent<Button>().onClick.AddListener(OnNoThanksClicked);

			nextButton = transform.Find("NextButton");
			nextButton.GetComponent<Button>().onClick.AddListener(OnNextClicked);

			initialized = true;
		}

		// The resets run after initialization because they use the arrays filled above.
		ResetSpecialRewardGroup();
		ResetBlockGroup();
		ResetKeyGroup();

		keyUsed = 0;
		keyRefilled = 0;
		// Clearing this lets chests opened in a previous showing be clicked again.
		clickedBlockIndexes.Clear();
		keyRefillButton.gameObject.SetActive(false);
		noThanksButton.gameObject.SetActive(false);
		nextButton.gameObject.SetActive(false);

		for (int i = 0; i < blocks.Length; i++) {
			blocks[i].GetComponent<ChestRoomChestController>().Init(i);
		}

		// The session starts before the special-reward query below and before any GetReward call
		// made by chest clicks.
		ChestRoomManager.instance.StartSession();

		// apply resources
		SkinsManager skinsManager = SkinsManager.instance;
		ChestRoomManager.SpecialReward[] specialRewardList = ChestRoomManager.instance.GetPossibleSpecialReward();

		// For example, three possible rewards and two slots gives 2; an empty list gives 0 and
		// hides the TopBar further down.
		var specialRewardCount = Math.Min(specialRewardList.Length, specialRewards.Length);

		// The scale is saved here and restored once the preview models have been placed.
		var baseScale = panel.localScale;
		panel.localScale = Vector3.one; // hack, tween doesn't like when relative parent object is scaled


		for (int i = 0; i < specialRewardCount; i++) {
			UnlockableSkin skin = skinsManager.FindSkin(specialRewardList[i].skinType, specialRewardList[i].skinId);
			var uiParent = specialRewards[i].Find("Item");
			// Children are removed back to front and detached first, because Destroy is deferred
			// to the end of the frame and would otherwise leave the old model under Item.
			for (int j = uiParent.childCount - 1; j >= 0; j--) {
				var child = uiParent.GetChild(j).gameObject;
				child.transform.parent = null;
				Destroy(child);
			}

			GameObject current = Instantiate(skin.GetPrefab(), uiParent, true);
			current.transform.localEulerAngles = skinsManager.GetSkinPackMenuRotation(specialRewardList[i].skinType);
			current.transform.localScale = current.GetFitScale(specialRewards[i].Find("ScaleSphere").gameObject);
			current.transform.position = current.GetCenteredPosition(uiParent.position);

			current.SetLayer("UI", true);

			specialRewards[i].gameObject.SetActive(true);

			var animation = ChestRoomSpecialRewardController.ItemAnimation.SWAY;

			// The item name "Item" makes Animate target Item's first child, which is the model
			// just instantiated.
			specialRewards[i].GetComponent<ChestRoomSpecialRewardController>().Animate(animation, "Item");
		}

		panel.localScale = baseScale;

		SetSpecialRewardsText(specialRewardCount);

		transform.Find("Panel/TopBar").gameObject.SetActive(specialRewardList.Length != 0);

		// fade and appear in keys
		WakeUpKeys();

		lastUnlockedSkins = new Dictionary<string, string>();
	}

	public override void OnHide() {
		Showing = false;
	}

	private void SetSpecialRewardsText(int specialRewardCount) {
		// With zero rewards the title is left unchanged; the TopBar is hidden in that case anyway.
		if (specialRewardCount == 0) return;

		var text = transform.Find("Panel/TopBar").Find("SpecialRewards").Find("Title").GetComponent<TextMeshProUGUI>();

		if (specialRewardCount == 2) {
			text.text = LocalizationUtils.GetLocalizedString("Meldarex.Framework.ChestRoom",
				"chest-room.best-prizes-plural",
				"BEST<size=46>\nPRIZES</size>");
		} else {
			text.text = LocalizationUtils.GetLocalizedString("Meldarex.Framework.ChestRoom",
				"chest-room.best-prizes-singular",
				"BEST<size=55>\nPRIZE</size>");
		}
	}

	private void WakeUpKeys() {
		StartCoroutine(WakeUpKeysInternal());
	}

	/// <summary>
	/// All keys are hidden at once, then reappear 0.1 s apart in real time, unaffected by time
	/// scale; with three keys the last one appears at 0.3 s.
	/// </summary>
	IEnumerator WakeUpKeysInternal() {
		for (int i = 0; i < keys.Length; ++i) {
			keys[i].GetComponent<CanvasGroup>().alpha = 0;
		}

		yield return new WaitForSecondsRealtime(0.1f);
		for (int i = 0; i < keys.Length; ++i) {
			keys[i].GetComponent<CanvasGroup>().alpha = 1;
			Ui.PlayAppearAnimation(keys[i]);
			yield return new WaitForSecondsRealtime(0.1f);
		}
	}

	/// <summary>
	/// Indexes of chests opened during this showing. Refills do not clear it, so an opened chest
	/// stays unclickable.
	/// </summary>
	List<int> clickedBlockIndexes = new List<int>(6);

	private void OnChestClicked(int index) {
		if (clickedBlockIndexes.Contains(index)) return;
		if (keyUsed >= 3) return;

		StartCoroutine(OnChestClickedInternal(index));
	}

	IEnumerator OnChestClickedInternal(int index) {
		// StartCoroutine runs this body up to the first yield straight away, so the guard in
		// OnChestClicked sees the updated index and key count even on fast repeat clicks.
		clickedBlockIndexes.Add(index);
		keyUsed++;
		// This snapshot keeps the third-key check tied to this click, because keyUsed can change
		// during the wait below through another click or a refill.
		int localKeyUsed = keyUsed;

		// animate
		keys[keys.Length - keyUsed].Find("Inactive").gameObject.SetActive(true);
		// Keys darken from the end: keyUsed values 1, 2 and 3 map to keys[2], keys[1] and keys[0].
		keys[keys.Length - keyUsed].Find("Active").gameObject.SetActive(false);

		for (int i = 0; i < blocks.Length; i++) {
			if (i != index) {
				blocks[i].GetComponent<ChestRoomChestController>().OnOtherClick();
			}
		}

		var rewardContainer = blocks[index].Find("Reward");
		// The reward is fetched before the open animation so OnClick can be told whether it is
		// special.
		var reward = ChestRoomManager.instance.GetReward();
		var isSpecial = reward is ChestRoomManager.SpecialReward;

		yield return new WaitForSecondsRealtime(blocks[index].GetComponent<ChestRoomChestController>().OnClick(isSpecial));

		if (isSpecial) {
			ChestRoomManager.SpecialReward specialReward = (ChestRoomManager.SpecialReward) reward;
			// Every reward child is hidden first so that only Special or Gem ends up visible.
			for (int i = 0; i < rewardContainer.childCount; ++i) {
				rewardContainer.GetChild(i).gameObject.SetActive(false);
			}

			var uiObject = rewardContainer.Find("Special");
			uiObject.gameObject.SetActive(true);

			for (int i = uiObject.childCount - 1; i >= 0; i--) {
				var child = uiObject.GetChild(i).gameObject;
				child.transform.parent = null;
				Destroy(child);
			}
			var specialSkin = Instantiate(SkinsManager.instance.FindSkin(specialReward.skinType, specialReward.skinId).GetPrefab(), uiObject, true);
			SkinsManager.instance.FindChallenge(specialReward.skinType, specialReward.skinId).SetProgress(1);

			if (lastUnlockedSkins.ContainsKey(specialReward.skinType)) {
				lastUnlockedSkins[specialReward.skinType] = specialReward.skinId;
			} else {
				lastUnlockedSkins.Add(specialReward.skinType, specialReward.skinId);
			}

			specialSkin.transform.localEulerAngles = SkinsManager.instance.GetSkinPackMenuRotation(specialReward.skinType);
			specialSkin.transform.localScale = specialSkin.GetFitScale(rewardContainer.Find("ScaleSphere").gameObject);
			specialSkin.transform.position = specialSkin.GetCenteredPosition(uiObject.position);

			specialSkin.SetLayer("UI", true);

			// A fresh controller on the model animates the model itself, since no item name is
			// given.
			var script = specialSkin.AddComponent<ChestRoomSpecialRewardController>();
			var animation = ChestRoomSpecialRewardController.ItemAnimation.SWAY;

			script.Animate(animation);
		} else {
			ChestRoomManager.CommonReward commonReward = (ChestRoomManager.CommonReward) reward;
			for (int i = 0; i < rewardContainer.childCount; ++i) {
				rewardContainer.GetChild(i).gameObject.SetActive(false);
			}

			var gemContainer = rewardContainer.Find("Gem");
			gemContainer.gameObject.SetActive(true);
			gemContainer.Find("Text").GetComponent<TextMeshProUGUI>().text = commonReward.value.ToString();

			// make rewards particles
			EventManager.instance.Call(new Events.UI.AddItemParticlesWorld(BasicItems.GEM, gemContainer.position, commonReward.value / 3));
			EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, commonReward.value));
			Analytics.SendEarnGems(commonReward.value, Analytics.GemSource.CHEST);
		}

		// The container is shown only after the right child has been chosen and filled.
		rewardContainer.gameObject.SetActive(true);

		// if no keys left
		if (localKeyUsed == 3) {
			// all chests used up, fade in next buttons

			Ui.FadeOut(transform.Find("KeysText").GetComponent<CanvasGroup>(), 1);
			Ui.FadeOut(transform.Find("Keys").GetComponent<CanvasGroup>(), 1);

			// After the second refill's three keys, keyRefilled is 2, so Next appears; the refill
			// offer therefore shows at most twice per showing.
			if (keyRefilled >= 2 || !AdManager.instance.AreAdsEnabled()) {
				ShowNextButton();
			} else {
				ShowKeyRefillButtons();
			}
		}

		// This pairs with the OnOtherClick calls above and runs only after the reveal has
		// finished.
		for (int i = 0; i < blocks.Length; i++) {
			if (i != index) {
				blocks[i].GetComponent<ChestRoomChestController>().OnOtherClickOver();
			}
		}
	}

	private void OnKeyRefillClicked() {
		AdManager.instance.ShowRewardedAd("chest-room-extra-keys", OnAdSeenSuccessfully);
	}

	private void OnNoThanksClicked() {
		Exit();
	}

	private void OnNextClicked() {
		Ui.PlayDisappearAnimation(nextButton);
		Exit();
	}

	private void OnAdSeenSuccessfully() {
		// Setting keyUsed to 0 allows three more chests; stopping the reveal coroutine keeps No
		// Thanks from fading in after both buttons are hidden.
		keyRefilled++;
		keyUsed = 0;
		ResetKeyGroup();
		if (keyRefillClickedIEnumerator != null) StopCoroutine(keyRefillClickedIEnumerator);
		noThanksButton.gameObject.SetActive(false);
		keyRefillButton.gameObject.SetActive(false);
		EventManager.instance.Call<Events.ChestRoom.RefillKey>(null);

		WakeUpKeys();
	}

	private void ShowNextButton() {
		Ui.FadeIn(nextButton.GetComponent<CanvasGroup>());
		Ui.PlayAppearAnimation(nextButton);

		// All key icons, active and inactive, are hidden once the player moves on.
		for (int i = 0; i < keys.Length; ++i) {
			keys[i].Find("Inactive").gameObject.SetActive(false);
			keys[i].Find("Active").gameObject.SetActive(false);
		}
	}

	private void ShowKeyRefillButtons() {
		keyRefillClickedIEnumerator = StartCoroutine(ShowKeyRefillButtonsInternal());
	}

	IEnumerator ShowKeyRefillButtonsInternal() {
		Ui.FadeIn(keyRefillButton.GetComponent<CanvasGroup>());
		Ui.PlayAppearAnimation(keyRefillButton);
		// If an ad is ready, No Thanks waits 3 s of real time; otherwise it appears after one
		// frame.
		if (AdManager.instance.IsRewardedAdReady()) {
			yield return new WaitForSecondsRealtime(3f);
		} else {
			yield return 0;
		}
		Ui.FadeIn(noThanksButton.GetComponent<CanvasGroup>());
	}

	private void ResetSpecialRewardGroup() {
		for (int i = 0; i < specialRewards.Length; ++i) {
			specialRewards[i].gameObject.SetActive(false);
		}
	}

	private void ResetBlockGroup() {
		for (int i = 0; i < blocks.Length; ++i) {
			blocks[i].Find("Reward").gameObject.SetActive(false);
			blocks[i].Find("Button").gameObject.SetActive(true);
		}
	}

	private void ResetKeyGroup() {
		// MakeVisible undoes the fade-out that the third key applied.
		Ui.MakeVisible(transform.Find("KeysText").GetComponent<CanvasGroup>());
		Ui.MakeVisible(transform.Find("Keys").GetComponent<CanvasGroup>());
		for (int i = 0; i < keys.Length; ++i) {
			keys[i].Find("Inactive").gameObject.SetActive(false);
			keys[i].Find("Active").gameObject.SetActive(true);
		}
	}

	private void Exit() {
		// Showing is cleared before either branch runs.
		this.Showing = false;

		LevelManager.instance.OnChestRoomJustClosed();

		// check if we should show progress and reward
		if (MessageManager.instance.AskBool("IsAnyProgressSkinAvailable")) {
			// The menu is hidden before the progress menu is opened by name.
			UiManagerBase.main.Hide<ChestRoomMenu>(false, false, 1, null);
			UiManagerBase.main.Invoke("ShowSpecialSkinProgressMenu");
		} else {
			SceneTransitionManager.instance.RestartGameScene();
		}
	}

	public override bool HandleBackButton() {
		// Returns true for every back press and does nothing else.
		return true;
	}
}

/// <summary>
/// Runs endless DOTween rotations on its own transform or a named child's first child;
/// SetUpdate(true) makes them ignore time scale.
/// </summary>
public class ChestRoomSpecialRewardController : MonoBehaviour {
	public enum ItemAnimation {
		ROTATE,
		SWAY
	}

	private Tween tween;

	public void Animate(ItemAnimation animation, string itemName = null) {
		// Killing the stored tween and any tweens on the target stops repeated Animate calls from
		// stacking rotations.
		tween?.Kill();

		var transform = itemName == null ? this.transform : this.transform.Find(itemName).GetChild(0);
		transform.DOKill();

		switch (animation) {
			case ItemAnimation.ROTATE:
				tween = transform.DOLocalRotate(new Vector3(0, 360, 0), 4, RotateMode.WorldAxisAdd).SetEase(Ease.Linear)
					.SetLoops(-1).SetUpdate(true);
				break;
			case ItemAnimation.SWAY:
				var angle = 30f;
				var endRotation = transform.transform.localEulerAngles;
				// For example, a start y of 0 is moved to -15, the tween adds 30 to reach 15, and
				// Yoyo swings it back, so the item rocks between -15 and 15.
				endRotation.y -= angle / 2;

				transform.transform.localEulerAngles = endRotation;
				tween = transform.transform.DOLocalRotate(new Vector3(0, angle, 0), 3, RotateMode.WorldAxisAdd)
					.SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad).SetUpdate(true);
				break;
			default:
				break;
		}
	}
}
