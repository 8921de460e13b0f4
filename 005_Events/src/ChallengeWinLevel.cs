/*
 * Needs one win: the target is 1, and a Win event while active jumps progress straight to it.
 */
using UnityEngine;
using Events.Core;
using Events.Progression;

public class ChallengeWinLevel : Challenge {

   	public ChallengeWinLevel() : base() {
		AddEventListener<Events.Progression.Win>(OnWin);
	}

   	private void OnWin() {
   		SetProgress(GetTargetProgress());
	}

	public override int GetTargetProgress() {
		return 1;
	}
}
