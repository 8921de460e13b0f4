using UnityEngine;

/// <summary>
/// The data of each challenge, in challenge order, that ChallengesManager hands to
/// SetChallengesData.
/// </summary>
public class ChallengesConfig : ScriptableObject {
	[SerializeField] private ChallengeWinLevelData[] challengesData;

	public ChallengeData[] ChallengesData{
		get{ return challengesData; }
	}
}
