/*
 * Tracks one challenge's progress toward a target set by the subclass, together with whether it
 * was ever finished, whether it is active, and whether the current try is over. Listeners added
 * through AddEventListener fire only while the challenge is active. SetProgress clamps to the
 * target, and the first completion notifies ChallengesManager so it saves.
 */
using System;
using Events.Progression;

public abstract class Challenge {
	/* ATTRIBUTES **/
	private int progress;
	private bool finished;
	private bool active;
	private bool tryOver;
	private bool specialUnlockConditionComplete;

	/* OTHER METHODS */
	public Challenge(){
		progress = 0;
		finished = false;
		active = false;
		// No try is running until SetActive(true) starts one.
		tryOver = true;
		specialUnlockConditionComplete = false;

		AddEventListener<Fail>(OnFail);
	}



	/* ACCESSORS **/
	public bool IsFinishedOnce(){
		return finished;
	}

	public void SetFinished(bool finished){
		this.finished = finished;
	}

	public void SetActive(bool active){
		// Only an inactive-to-active change opens a new try, so activating an already active
		// challenge leaves tryOver unchanged.
		if(!this.active && active){
			tryOver = false;
		}
		this.active = active;

		if(!active){
			tryOver = true;
		}
	}

	public void SetProgress(int progress){
		this.progress = progress;

		// Complete
		if(progress >= GetTargetProgress()){
			this.progress = GetTargetProgress();
			if(!finished){
				finished = true;
				OnFinished();
			}

			tryOver = true;
		}
	}

	public bool IsTryOver(){
		return tryOver;
	}

	public void SetTryOver(){
		tryOver = true;
	}
	public abstract int GetTargetProgress();

	public void AddEventListener<T>(Action callback) where T : IGameEvent {
		EventManager.instance.AddListener<T>(this, () => {
			// Activity is checked when the event fires, so the listener from the constructor stays
			// silent until activation.
			if(!active){
				return;
			}
			callback();
		});
	}

	private void OnFinished(){
		ChallengesManager.instance.OnChallengeFinished();
	}

	private void OnFail(){
		tryOver = true;
	}

	public bool IsSpecialUnlockConditionComplete() {
		return specialUnlockConditionComplete;
	}

	public void SetSpecialUnlockConditionComplete(bool complete) {
		specialUnlockConditionComplete = complete;
	}
}
