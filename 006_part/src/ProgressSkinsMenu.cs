/*
 * Shows end-of-level progress toward a special skin. The next locked skin is instantiated as a 3D
 * reward, fitted to the placeholder's size, and given clones of a UI material whose _PlaneY value
 * is animated along with the progress bar. OnShow runs InitSkin before starting ShowElements,
 * because the coroutine needs the reward's top and bottom heights and its cloned materials. When
 * the skin is ready, Claim runs a rewarded ad that unlocks and equips it, and Next or Decline
 * restarts the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Utils;

public class ProgressSkinsMenu : UiElement
{
	GameObject nextButton;
	GameObject claimButton;
	GameObject declineButton;
	GameObject newSkinTitle;
	GameObject checkMark;
	GameObject bar;
	GameObject halo;
	Image barFill;
	TextMeshProUGUI barText;
	/// <summary>
	/// Zero until the first build; x == 0 means the placeholder has not been measured yet.
	/// </summary>
	Vector3 rewardMaxDimensions = Vector3.zero;
	Vector3 rewardCenter = Vector3.zero;
	/// <summary>
	/// World-space bottom and top of the fitted reward, set by CreateRewardObject; ShowElements
	/// interpolates _PlaneY between them by progress.
	/// </summary>
	float rewardTopY = -1;
	float rewardBottomY = -1;

	public override void OnShow ()
	{
		nextButton = transform.Find("NextButton").gameObject;
		nextButton.SetActive(false);

		claimButton = transform.Find("ClaimButton").gameObject;
		claimButton.SetActive(false);

		declineButton = transform.Find("DeclineButton").gameObject;
		declineButton.SetActive(false);

		newSkinTitle = transform.Find("Title").gameObject;
		newSkinTitle.SetActive(false);

		bar = transform.Find("Bar").gameObject;
		bar.SetActive(true);
		barFill = bar.transform.Find("FillParent").Find("Fill").GetComponent<Image>();
		barText = bar.transform.Find("Text").GetComponent<TextMeshProUGUI>();

		checkMark = transform.Find("Panel").Find("CheckMark").gameObject;
		checkMark.SetActive(false);

		halo = transform.Find("Panel/Halo").gameObject;
		halo.transform.DOKill();
		// Spins the halo one full turn every 7 seconds, endlessly and on unscaled time; DOKill
		// first keeps repeat shows from stacking tweens.
		halo.transform.DOLocalRotate(new Vector3(0, 0, -360), 7, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetUpdate(true).SetLoops(-1);
		halo.SetActive(false);

		InitSkin();

		StartCoroutine(ShowElements());
	}

	UnityEngine.Material skinUiMaterial;
	float currentBarTextProgress;
	string skinId;
	GameObject rewardPrefab;
	/// <summary>
	/// Clones made by CreateRewardObject, kept so _PlaneY can be set on each and so they can be
	/// destroyed on rebuild.
	/// </summary>
	List<Material> materials;
	void InitSkin ()
	{
		skinId = ProgressSkinsManager.instance.GetCurrentSkinId();
		rewardPrefab = SkinsManager.instance.FindSkin(SkinsManager.instance.GetSkinPackId(0), skinId).GetPrefab();

		// Runtime-created materials are not freed with the objects that used them, so the previous
		// show's clones are destroyed here.
		if (materials != null)
		{
			for (int i = 0; i < materials.Count; i++)
			{
				Object.Destroy(materials[i]);
			}
		}

		materials = new List<Material>();

		CreateRewardObject();
	}

	IEnumerator ShowElements ()
	{
		// Offset -1 is the progress before this level; at level 5 with 7 per skin the bar goes
		// from 3/7 (42%) to 4/7 (57%).
		float previousProgress = ProgressSkinsManager.instance.GetSpecialSkinProgress(-1);
		float currentProgress = ProgressSkinsManager.instance.GetSpecialSkinProgress(0);
		float fillDuration = 1;

		barFill.DOKill();
		barFill.fillAmount = previousProgress;
		barText.text = ((int) (previousProgress * 100)).ToString() + "%";

		float previousPlaneY = Mathf.Lerp(rewardBottomY, rewardTopY, previousProgress);
		float currentPlaneY = Mathf.Lerp(rewardBottomY, rewardTopY, currentProgress);
		skinUiMaterial.SetFloat("_PlaneY", previousPlaneY);
		for (int i = 0; i < materials.Count; i++)
		{
			materials[i].SetFloat("_PlaneY", previousPlaneY);
		}

		// Real-time waits and SetUpdate(true) tweens keep the sequence running even with timescale
		// at zero.
		yield return new WaitForSecondsRealtime(0.75f);

		barFill.DOFillAmount(currentProgress, fillDuration).SetEase(Ease.OutQuad).SetUpdate(true);

		currentBarTextProgress = previousProgress;
		// A separate float tween drives the percentage text so it counts in step with the fill,
		// truncated to whole percent.
		DOTween.To(() => currentBarTextProgress, x => currentBarTextProgress = x, currentProgress, fillDuration).SetEase(Ease.OutQuad).SetUpdate(true).OnUpdate(() => {
			barText.text = ((int) (currentBarTextProgress * 100)).ToString() + "%";
		});

		DOTween.To(() => skinUiMaterial.GetFloat("_PlaneY"), x => {
			skinUiMaterial.SetFloat("_PlaneY", x);

			for (int i = 0; i < materials.Count; i++)
			{
				materials[i].SetFloat("_PlaneY", x);
			}
		}, currentPlaneY, fillDuration).SetEase(Ease.OutQuad).SetUpdate(true);

		yield return new WaitForSecondsRealtime(fillDuration);
		yield return new WaitForSecondsRealtime(0.1f);

		if (ProgressSkinsManager.instance.IsSpecialSkinReady())
		{
			claimButton.SetActive(true);
			claimButton.GetComponent<AnimatedUiElement>().Appear(false);

			newSkinTitle.SetActive(true);
			newSkinTitle.GetComponent<AnimatedUiElement>().Appear(false);

			halo.SetActive(true);
			halo.GetComponent<AnimatedUiElement>().Appear(false);

			// Outside the editor the decline option is held back 3 s in aggressive ad mode,
			// otherwise 1 s.
			if (!Application.isEditor)
				yield return new WaitForSecondsRealtime(AdConfigBase.instance.IsAggressive() ? 3 : 1);

			Ui.Show(declineButton.GetComponent<CanvasGroup>(), false, true);
		}
		else
		{
			nextButton.SetActive(true);
			nextButton.GetComponent<AnimatedUiElement>().Appear(false);
		}
	}

	public void OnNextPressed ()
	{
		SceneTransitionManager.instance.RestartGameScene();
	}

	public void OnClaimPressed ()
	{
		// Unlocking and equipping happen only inside the callback given to the rewarded ad; the
		// panel then swaps the bar for a check mark and offers Next.
		AdManager.instance.ShowRewardedAd("progression-gift", () => {
			SkinsManager.instance.FindChallenge(SkinsManager.instance.GetSkinPackId(0), skinId).SetProgress(1);
			SkinsManager.instance.SetCurrentSkin(SkinsManager.instance.GetSkinPackId(0), skinId);

			bar.SetActive(false);

			checkMark.SetActive(true);
			checkMark.GetComponent<AnimatedUiElement>().Appear(false);

			nextButton.SetActive(true);
			nextButton.GetComponent<AnimatedUiElement>().Appear(false);

			claimButton.SetActive(false);
			declineButton.SetActive(false);
		});
	}

	void CreateRewardObject ()
	{
		Transform parent = transform.Find("Panel").Find("ItemParent");
		Transform itemGroupTransform = parent.Find("Item");

		/* Create UI material, if needed */
		if (skinUiMaterial == null)
		{
			// Taken once from the placeholder; on later builds the children are the reward with
			// its clones, so the cached material is reused.
			MeshRenderer sharedRenderer = itemGroupTransform.GetComponentInChildren<MeshRenderer>();
			skinUiMaterial = sharedRenderer.material;
		}		

		// The parent is held at unit scale while measuring and fitting, and restored afterwards.
		Vector3 parentScale = parent.localScale;
		parent.localScale = Vector3.one;

		/* Initialize max size if needed */
		if (rewardMaxDimensions.x == 0)
		{
			// Maximum size and center come from the first placeholder child and are measured only
			// once.
			Bounds bounds = DMath.GetBounds(itemGroupTransform.GetChild(0).gameObject, true);
			rewardMaxDimensions = bounds.size;
			rewardCenter = itemGroupTransform.transform.position;
		}

		GameObject reward;
		Vector3 itemGroupRotation = Vector3.zero;

		// Destroy old element
		for (int i = itemGroupTransform.childCount - 1; i > -1; i--)
		{
			// Iterating backwards leaves the rotation of child 0, which the new reward takes on at
			// the end.
			itemGroupRotation = itemGroupTransform.GetChild(i).localEulerAngles;
			Destroy(itemGroupTransform.GetChild(i).gameObject);
		}

		// Create reward
		reward = Instantiate(rewardPrefab, itemGroupTransform);
		reward.transform.localEulerAngles = new Vector3(0, 0, 0);

		Bounds rewardBounds = DMath.GetBounds(reward, true);

		// Encapsulating bounds at eight yaw steps 45 degrees apart keeps the fit from depending on
		// which way the reward faces.
		for (int i = 0; i < 8; i++)
		{
			reward.transform.localEulerAngles = new Vector3(0, i * 360 / 8, 0);
			rewardBounds.Encapsulate(DMath.GetBounds(reward, true));
		}
		reward.transform.localEulerAngles = new Vector3(0, 0, 0);

		// Uniform scale puts the largest bound inside the smallest allowed axis: max (2,3,2) and
		// bounds (4,1,1) give 2/4 = 0.5.
		float scaleFactor = Mathf.Min(rewardMaxDimensions.x, rewardMaxDimensions.y, rewardMaxDimensions.z) / Mathf.Max(rewardBounds.size.x, rewardBounds.size.y, rewardBounds.size.z);
		reward.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);

		reward.transform.position = DMath.GetCenteredPosition(reward, rewardCenter);

		/* Initialize top and bottom of reward as world space coordinates */
		rewardBounds = DMath.GetBounds(reward, true);

		rewardTopY = rewardBounds.max.y;
		rewardBottomY = rewardBounds.min.y;

		parent.localScale = parentScale;
		reward.transform.localEulerAngles = itemGroupRotation;

		MeshRenderer[] renderers = reward.GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			// Each sub-material becomes a clone of the UI material with the original color at full
			// alpha and, if it can be read, its _MainTex; a failed texture read is ignored.
			Material[] sharedMaterials = renderers[i].sharedMaterials;

			for (int j = 0; j < sharedMaterials.Length; j++)
			{
				Color color = sharedMaterials[j].color;
				color.a = 1;

				Material material = new Material(skinUiMaterial);
				material.color = color;

				try
				{
					material.SetTexture("_MainTex", sharedMaterials[j].GetTexture("_MainTex"));
				}
				catch(System.Exception) {}

				materials.Add(material);
				sharedMaterials[j] = material;
			}

			renderers[i].sharedMaterials = sharedMaterials;
		}

		// Moved to the UI layer and given a sway animation.
		DGameObject.SetLayer(reward, "UI");

		ChestRoomSpecialRewardController rewardController = reward.AddComponent<ChestRoomSpecialRewardController>();
		ChestRoomSpecialRewardController.ItemAnimation animation = ChestRoomSpecialRewardController.ItemAnimation.SWAY;
		rewardController.Animate(animation);
	}

	public void OnDeclinePressed ()
	{
		SceneTransitionManager.instance.RestartGameScene();
	}
}
