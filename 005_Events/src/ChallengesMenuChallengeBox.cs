/*
 * Fills the details box for a challenge index with its description and a 1-based title, then binds
 * Start to that challenge.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengesMenuChallengeBox : MonoBehaviour
{
	public void OnOpen(int challengeIndex)
	{
		var box = transform.Find("Box");
		box.Find("Description").GetComponent<TextMeshProUGUI>().text = ChallengesManager.instance.GetChallengeDescription(challengeIndex);
		box.Find("TopBar").Find("Title").GetComponent<TextMeshProUGUI>().text = "Challenge #" + (challengeIndex + 1);

		Button startButton = box.Find("Buttons").Find("Start").GetComponent<Button>();
		// Clears listeners from earlier openings so Start never starts a previously shown
		// challenge.
		startButton.onClick.RemoveAllListeners();
		startButton.onClick.AddListener(() =>
		{
			ChallengesManager.instance.StartChallenge(challengeIndex);
		});
	}
}
