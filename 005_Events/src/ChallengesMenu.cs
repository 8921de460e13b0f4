/*
 * Shows the scrollable challenge list, colors each entry by difficulty band and state, and opens
 * either a details box or a video-unlock box when an entry is tapped. OnShow finds the
 * "Challenges" list and wires click listeners once, then resets the scroll, hides both boxes,
 * restyles the buttons and starts a coroutine that reveals the entries one at a time. Lock state
 * is worked out on the fly from ChallengesManager. A challenge stays locked until every earlier
 * one has been finished once, and it stays video-locked until its special unlock condition is
 * complete. Child index i of the list is used as challenge index i throughout.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengesMenu : UiElement
{
	/// <summary>
	/// Makes sure Init runs only once, so repeated OnShow calls do not add a second click listener
	/// to each button.
	/// </summary>
	private bool initialized;
	/// <summary>
	/// Assigned only in OnShow. ShowChallenge, HideChallenge, HandleBackButton and the reveal
	/// coroutine all need it to be set.
	/// </summary>
	private CanvasGroup challengeBoxGroup;
	private CanvasGroup videoBoxGroup;
	private GameObject challenges;

	private void Init()
	{
		this.challenges = this.transform.Find("ScrollRect").Find("ListParent").Find("Challenges").gameObject;
		
		InitButtonCallbacks();
		this.initialized = true;
	}

	public override void OnShow()
	{
		// Stops a reveal coroutine left running from an earlier show, so two reveals never
		// interleave.
		StopAllCoroutines();
		
		if (!this.initialized)
		{
			Init();
		}
		
		// A normalized position of (1, 1) scrolls back to the top end of the list.
		this.transform.Find("ScrollRect").GetComponent<ScrollRect>().normalizedPosition = new Vector2(1, 1);

		this.challengeBoxGroup = this.transform.Find("ChallengeBox").GetComponent<CanvasGroup>();
		this.challengeBoxGroup.gameObject.SetActive(false);
		// HandleBackButton reads blocksRaycasts on this group to tell whether the details box is
		// open, so the flag is cleared here.
		this.challengeBoxGroup.blocksRaycasts = false;
		this.videoBoxGroup = this.transform.Find("VideoBox").GetComponent<CanvasGroup>();
		this.videoBoxGroup.gameObject.SetActive(false);
		this.videoBoxGroup.blocksRaycasts = false;
		
		InitButtonsAppearance();

		StartCoroutine(MakeElementsAppearAnimated());
		
		Journey.Send("ChallengesMenu");
	}

	public void OnBackButtonPressed()
	{
		UiManagerBase.main.Invoke("HideChallengesMenu");
	}

	public void ShowChallenge(int challengeIndex)
	{
		Ui.FadeIn(this.challengeBoxGroup, 1f, false);
		Ui.PlayAppearAnimation(this.challengeBoxGroup.transform);
		this.challengeBoxGroup.GetComponent<ChallengesMenuChallengeBox>().OnOpen(challengeIndex);
	}

	public void HideChallenge()
	{
		Ui.FadeOut(this.challengeBoxGroup, 1f);
		Ui.PlayDisappearAnimation(this.challengeBoxGroup.transform);
	}

	public void OnChallengeBoxCancelPressed()
	{
		this.HideChallenge();
	}

	private void ShowVideoBox(int challengeIndex)
	{
		Ui.FadeIn(this.videoBoxGroup, 1f, false);
		Ui.PlayAppearAnimation(this.videoBoxGroup.transform);
		this.videoBoxGroup.GetComponent<ChallengesMenuVideoLockBox>().OnOpen(challengeIndex);
	}

	public void HideVideoBox()
	{
		Ui.FadeOut(this.videoBoxGroup, 1f);
		Ui.PlayDisappearAnimation(this.videoBoxGroup.transform);
	}

	public void UpdateButtons()
	{
		InitButtonsAppearance();
	}

	/// <summary>
	/// Static, so it works without an open menu. Returns false if the manager is missing or not
	/// initialized. Otherwise it returns true as soon as one reachable challenge still needs its
	/// video watched.
	/// </summary>
	public static bool IsAnyChallengeVideoLocked()
	{
		if (!ChallengesManager.instance || !ChallengesManager.instance.IsInitialized())
		{
			return false;
		}
		
		var challengeCount = ChallengesManager.GetChallengeCount();
		for (var i = 0; i < challengeCount; i++)
		{
			if (!IsChallengeLocked(i) && IsVideoLocked(i))
			{
				return true;
			}
		}

		return false;
	}
	
	private void InitButtonCallbacks()
	{
		int challengeCount = this.challenges.transform.childCount;
		for (int i = 0; i < challengeCount; i++)
		{
			Button button = this.challenges.transform.GetChild(i).GetComponent<Button>();

			// A for-loop variable is shared across iterations, so each lambda gets its own copy of
			// the index.
			int challengeIndex = i;
			button.onClick.AddListener(() => { this.OnChallengeClicked(challengeIndex); });
		}
	}
	
	/// <summary>
	/// Example with 20 entries: easy = (int)(0.4 × 20) = 8 and the border = (int)(0.6 × 20) = 12.
	/// Entries 0–7 blend blue to green with t = i/8, entries 8–11 blend green to yellow with t =
	/// (i−8)/4, and entries 12–19 blend yellow to red with t = (i−12)/8. Locked entries are skipped
	/// here and painted gray further down.
	/// </summary>
	private void InitButtonsAppearance()
	{
		Color sinceStart = new Color(0f, 0.654902f, 1f);
		Color sinceEasy = new Color(0f, 1f, 0.3f);
		Color sinceMedium = new Color(1f, 1f, 0f);
		Color sinceHard = new Color(1f, 0f, 0f);

		int challengeCount = this.challenges.transform.childCount;
		int easyChallengeCount = (int)(0.4f * challengeCount);
		int mediumHardBorder = (int)(0.6f * challengeCount);
		
		// easy
		int count = easyChallengeCount;
		for (int i = 0; i < easyChallengeCount; i++)
		{
			if (IsChallengeLocked(i))
			{
				continue;
			}
			
			var button = this.challenges.transform.GetChild(i).Find("Button").GetComponent<Image>();

			var t = (float)i / count;
			float brightness = GetChallengeBrightness(i);
			
			// Unity's Color-by-float multiply scales alpha too. A finished entry at brightness
			// 0.75 therefore also becomes 75% opaque.
			button.color = Color.Lerp(sinceStart, sinceEasy, t) * brightness;
		}

		// medium
		count = mediumHardBorder - easyChallengeCount;
		for (int i = easyChallengeCount; i < mediumHardBorder; i++)
		{
			if (IsChallengeLocked(i))
			{
				continue;
			}
			
			var button = this.challenges.transform.GetChild(i).Find("Button").GetComponent<Image>();

			var t = (float)(i - easyChallengeCount) / count;
			float brightness = GetChallengeBrightness(i);
			
			button.color = Color.Lerp(sinceEasy, sinceMedium, t) * brightness;
		}
		
		// hard
		count = challengeCount - mediumHardBorder;
		for (int i = mediumHardBorder; i < challengeCount; i++)
		{
			if (IsChallengeLocked(i))
			{
				continue;
			}
			
			var button = this.challenges.transform.GetChild(i).Find("Button").GetComponent<Image>();

			var t = (float)(i - mediumHardBorder) / count;
			float brightness = GetChallengeBrightness(i);
			
			button.color = Color.Lerp(sinceMedium, sinceHard, t) * brightness;
		}

		float minBrightness = 0.25f;
		float maxBrightness = 0.7f;
		for (int i = 0; i < challengeCount; i++)
		{
			if (!IsChallengeLocked(i))
			{
				continue;
			}
			
			var button = this.challenges.transform.GetChild(i).Find("Button").GetComponent<Image>();

			// The gray gets darker further down the list. With 20 entries, entry 1 gets 0.25 +
			// 0.45/20 × 19 = 0.6775 and entry 19 gets 0.25 + 0.0225 = 0.2725.
			float brightness = minBrightness + (maxBrightness - minBrightness) / challengeCount * (challengeCount - i);
			button.color = new Color(brightness, brightness, brightness, 1f);
		}

		for (int i = 0; i < challengeCount; i++)
		{
			GameObject lockGO = this.challenges.transform.GetChild(i).Find("Lock").gameObject;
			GameObject videoGO = this.challenges.transform.GetChild(i).Find("NumberLayout").Find("Video").gameObject;
			GameObject numberGO = this.challenges.transform.GetChild(i).Find("NumberLayout").Find("Number").gameObject;

			bool challengeLocked = IsChallengeLocked(i);
			bool videoLocked = IsVideoLocked(i);
			
			lockGO.SetActive(challengeLocked);
			numberGO.SetActive(!challengeLocked);
			// The video icon appears only on reachable entries whose unlock condition is not yet
			// met. Locked entries show the lock instead of the number.
			videoGO.SetActive(!challengeLocked && videoLocked);

			if (!challengeLocked && videoLocked)
			{
				videoGO.GetComponent<AnimatedUiElement>().Appear(false);
			}
		}
		
		for (int i = 0; i < challengeCount; i++)
		{
			GameObject checkMarkGO = this.challenges.transform.GetChild(i).Find("CheckMark").gameObject;
			
			bool success = ChallengesManager.instance.GetChallenge(i).IsFinishedOnce();
			checkMarkGO.SetActive(success);

			if (success)
			{
				checkMarkGO.GetComponent<AnimatedUiElement>().Appear(false);
			}
		}
	}

	/// <summary>
	/// Works out to: locked if any earlier challenge has not been finished once. For example, if
	/// challenge 0 is finished and challenge 1 is not, then 1 is open and 2 onward are locked.
	/// Recursion depth equals the index.
	/// </summary>
	private static bool IsChallengeLocked(int index)
	{
		if (index == 0)
		{
			return false;
		}

		if (index > 0 && IsChallengeLocked(index - 1))
		{
			return true;
		}

		if (!ChallengesManager.instance.GetChallenge(index - 1).IsFinishedOnce())
		{
			return true;
		}

		return false;
	}

	private static bool IsVideoLocked(int index)
	{
		return !ChallengesManager.instance.GetChallenge(index).IsSpecialUnlockConditionComplete();
	}

	/// <summary>
	/// Unfinished challenges keep full color. Finished ones are dimmed to 0.75.
	/// </summary>
	private static float GetChallengeBrightness(int index)
	{
		if (!ChallengesManager.instance.GetChallenge(index).IsFinishedOnce())
		{
			return 1f;
		}

		return 0.75f;
	}

	/// <summary>
	/// Taps on locked entries do nothing. Reachable entries open either the details box or the
	/// video box.
	/// </summary>
	private void OnChallengeClicked(int challengeIndex)
	{
		if (!IsChallengeLocked(challengeIndex) && !IsVideoLocked(challengeIndex))
		{
			this.ShowChallenge(challengeIndex);
		}
		else if (!IsChallengeLocked(challengeIndex) && IsVideoLocked(challengeIndex))
		{
			this.ShowVideoBox(challengeIndex);
		}
	}

	/// <summary>
	/// Every entry is hidden first and then shown one by one. The delay uses real time, so the
	/// reveal still runs when timeScale is zero.
	/// </summary>
	private IEnumerator MakeElementsAppearAnimated()
	{
		int challengeCount = this.challenges.transform.childCount;
		for (int i = 0; i < challengeCount; i++)
		{
			var aui = this.challenges.transform.GetChild(i).GetComponent<AnimatedUiElement>();
			aui.SetInvisible();
		}
		
		for (int i = 0; i < challengeCount; i++)
		{
			var aui = this.challenges.transform.GetChild(i).GetComponent<AnimatedUiElement>();
			aui.Appear(true);
			// The step is 0.03 s, halved to 0.015 s while the details box is active.
			yield return new WaitForSecondsRealtime(0.03f * (this.challengeBoxGroup.gameObject.activeSelf ? 0.5f : 1f));
		}
	}

	public override bool HandleBackButton()
	{
		// If the details box is open, back closes only that box. Otherwise it plays the click and
		// closes the whole menu. It always reports the press as handled.
		if (challengeBoxGroup.blocksRaycasts)
		{
			HideChallenge();
		}
		else
		{
			AudioManager.Sfx.Play("click");
			UiManagerBase.main.Invoke("HideChallengesMenu");
		}

		return true;
	}
}
