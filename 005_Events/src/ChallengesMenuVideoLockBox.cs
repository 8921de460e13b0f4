/*
 * Fills the video-unlock box for a challenge and binds Start to a rewarded ad. When the ad
 * callback runs, the challenge is marked unlocked, and the parent ChallengesMenu closes this box,
 * restyles its buttons and opens the details box.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengesMenuVideoLockBox : MonoBehaviour {

	public void OnOpen(int challengeIndex)
	{
		// The challenge object is fetched now, so the ad callback updates this exact challenge.
		var challenge = ChallengesManager.instance.GetChallenge(challengeIndex);
		
		var box = transform.Find("Box");
		box.Find("TopBar").Find("Title").GetComponent<TextMeshProUGUI>().text = "Challenge #" + (challengeIndex + 1);

		Button startButton = box.Find("Buttons").Find("Start").GetComponent<Button>();
		startButton.onClick.RemoveAllListeners();
		startButton.onClick.AddListener(() =>
		{
			AdManager.instance.ShowRewardedAd("unlock-challenge", () =>
			{
				challenge.SetSpecialUnlockConditionComplete(true);
				
				// The box must be a direct child of the ChallengesMenu object.
				var chm = transform.parent.GetComponent<ChallengesMenu>();
				chm.HideVideoBox();
				chm.UpdateButtons();

				chm.ShowChallenge(challengeIndex);

				ChallengesManager.instance.OnChallengeVideoWatched();
			});
		});
	}

	public void OnClosePressed()
	{
		transform.parent.GetComponent<ChallengesMenu>().HideVideoBox();
	}

}
