using System;
using UnityEngine;

/// <summary>
/// The data of a ChallengeWinLevel: the description shown in the challenge box.
/// </summary>
[Serializable]
public class ChallengeWinLevelData : ChallengeData {
	[SerializeField] private string description;

	public override string GetDescription() {
		return description;
	}
}
