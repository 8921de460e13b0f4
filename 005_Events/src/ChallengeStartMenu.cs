using UnityEngine;

public class ChallengeStartMenu : UiElement
{
	public void OnHomeButtonPressed()
	{
		SceneTransitionManager.instance.RestartGameScene();

		// 0 means no challenge is active, so no challenge is reopened after the reload.
		int challengeNumber = ChallengesManager.instance.GetActiveChallengeNumber();

		if (challengeNumber != 0)
		{
			UiManagerBase.main.Invoke("ShowChallengeAfterSceneLoad", challengeNumber);
		}

		ChallengesManager.instance.SetTryOver();
	}
}
