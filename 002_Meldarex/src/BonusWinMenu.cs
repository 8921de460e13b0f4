/*
 * Shows the reward screen after a bonus level. On show it hides its banner, texts, gem counter and
 * buttons, then reveals them one after another using real-time waits, so the sequence runs even
 * when the time scale is zero. The current level's gem count is read once when the sequence starts
 * and kept in collectedGems, which the claim path later multiplies. Claim plays a rewarded ad and,
 * on success, grants extra gems before restarting the game scene; no thanks restarts the scene at
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class BonusWinMenu : UiElement
{
	public static BonusWinMenu instance;

	public bool Showing { get; private set; }

	/// <summary>
	/// Shown on the claim button as "x10", but the grant adds collectedGems times (CLAIM_MULTIPLIER
	/// - 1).
	/// </summary>
	const int CLAIM_MULTIPLIER = 10;

	GameObject banner;
	GameObject texts;
	GameObject collectedGroup;
	GameObject claimButton;
	GameObject noThanksButton;

	long collectedGems;

	public override void OnShow ()
	{
		if (instance == null) {
			Singleton.Singleton.SetInstance (this, ref instance);
		}

		Showing = true;

		// Stops any earlier run of the sequence so that reopening the screen starts it fresh
		// instead of running two reveals at once.
		StopAllCoroutines ();
		StartCoroutine (OnBonusComplete ());
	}

	public override void OnHide ()
	{
		Showing = false;
	}

	IEnumerator OnBonusComplete ()
	{
		banner = transform.Find ("Banner").gameObject;
		banner.SetActive (false);

		texts = transform.Find ("Banner/Texts").gameObject;
		texts.SetActive (false);

		claimButton = transform.Find ("ClaimButton").gameObject;
		claimButton.SetActive (false);

		noThanksButton = transform.Find ("NoThanksButton").gameObject;
		noThanksButton.SetActive (false);

		// Read here rather than in OnShow, so both the label and the later grant use the count
		// from the moment the sequence started.
		collectedGems = InventoryManager.instance.GetCurrentLevelCollectedGemCount ();

		collectedGroup = transform.Find ("CollectedGroup").gameObject;
		collectedGroup.transform.Find ("GemGroup").Find ("Text").GetComponent<TextMeshProUGUI> ().text = collectedGems.ToString ();
		collectedGroup.SetActive (false);

		yield return new WaitForSecondsRealtime (.5f);

		Ui.Show (banner.GetComponent<CanvasGroup> (), false);
		ShowBanner ();

		StartCoroutine (ShowBannerText ());

		yield return new WaitForSecondsRealtime (.6f);

		yield return new WaitForSecondsRealtime (.3f);

		Ui.Show (collectedGroup.GetComponent<CanvasGroup> ());

		yield return new WaitForSecondsRealtime (.5f);

        claimButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "CLAIM <size=80%>x</size>" + CLAIM_MULTIPLIER.ToString();
		Ui.Show (claimButton.GetComponent<CanvasGroup> ());

		// When an ad is ready, no thanks appears 3 seconds later, which leaves claim as the only
		// choice for that time; otherwise it appears on the next frame.
		if (AdManager.instance.IsRewardedAdReady ()) {
			yield return new WaitForSecondsRealtime (3f);
		} else {
			yield return null;
		}

		Ui.Show (noThanksButton.GetComponent<CanvasGroup> (), true, false);
	}

	void ShowBanner ()
	{
		banner.transform.localScale = new Vector3 (0f, 0f, 1f);
		banner.transform.localEulerAngles = new Vector3 (0f, 0f, 0f);

		float duration = .2f;

		// SetUpdate(true) runs the scale tween on unscaled time, matching the real-time waits.
		banner.transform.DOScale (1f, duration).SetEase (Ease.InQuad).SetUpdate (true);
	}

	IEnumerator ShowBannerText ()
	{
		yield return new WaitForSecondsRealtime (.5f);

		texts.SetActive (true);
		Ui.PlayAppearAnimation (texts.transform);
	}

	public void OnClaimPressed ()
	{
		AdManager.instance.ShowRewardedAd ("bonus-level", () => OnClaimSuccessful (), null);
	}

	void OnClaimSuccessful ()
	{
		StartCoroutine (OnClaimSuccessfulInternal ());
	}

	IEnumerator OnClaimSuccessfulInternal ()
	{
		// Cleared before the wait so that Showing is already false while the particles play.
		Showing = false;

		// Example: 20 collected gems grants 20 * 9 = 180 extra gems; the same amount is reported
		// to analytics.
		EventManager.instance.Call<Events.Progression.AddItem> (new Events.Progression.AddItem (BasicItems.GEM, collectedGems * (CLAIM_MULTIPLIER - 1)));
		Analytics.SendEarnGems (collectedGems * (CLAIM_MULTIPLIER - 1), Analytics.GemSource.BONUS_AD);
		EventManager.instance.Call<Events.UI.AddItemParticlesWorld> (new Events.UI.AddItemParticlesWorld (BasicItems.GEM, claimButton.transform.position, 75));

		// Hiding both buttons stops a second claim or a no-thanks press during the 2.2 second wait
		// before the restart.
		claimButton.SetActive (false);
		noThanksButton.SetActive (false);

		yield return new WaitForSecondsRealtime (2.2f);

		SceneTransitionManager.instance.RestartGameScene ();
	}

	public void OnNoThanksPressed ()
	{
		Showing = false;

		SceneTransitionManager.instance.RestartGameScene ();
	}
}
