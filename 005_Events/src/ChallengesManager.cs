/*
 * Unity singleton that owns a fixed list of 15 ChallengeWinLevel objects and persists their
 * finished and special-unlock flags, plus whether any challenge was played. Init runs from the
 * loading queue: it builds the list, loads the file, then registers the message and descriptions.
 * StartChallenge activates one challenge and restarts the game scene. The End event clears the
 * active challenge once its try is over. Saves happen on first play, on a challenge's first finish
 * and after a video.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChallengesManager : MonoBehaviour {
	/* CLASS MEMBERS */
	public static ChallengesManager instance;
	private const int CHALLENGE_COUNT = 15;

	// Saving
	private const int SAVE_FILE_VERSION = 1;
	private const string SAVE_FILE_NAME = "challenges.bin"; 

	/* ATTRIBUTES */
	private List<ChallengeWinLevel> challenges;
	private ChallengeWinLevel activeChallenge = null;
	private bool hasPlayedAnyChallenge;
	private bool wasChallengeFinishedBeforeStart;

	[SerializeField] private ChallengesConfig config;
	private ChallengeData[] challengesData;

	/* METHODS */
	void Awake () {
		Singleton.Singleton.SetInstance(this, ref instance);
	}

	void Start(){
		ResourceManager.instance.AddToLoadingQueue(Init, GetType().ToString());

		// Events
		EventManager.instance.AddListener<Events.Core.End>(this, OnGameSceneEnd);
		// Load indexes the challenges list, so it depends on InitChallenges having run.
		EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
	}

	public void Init(){
		// Build challenges
		InitChallenges();

		// Load saved data from local
		Load();

		// Messages
		MessageManager.instance.Listen("IsChallengeLevel", IsAnyChallengeActive);

		// Descriptions
		SetChallengesData(config.ChallengesData);
	}

	private void InitChallenges(){
		// Start empty
		activeChallenge = null;

		// Create ChallengeWinLevel
		challenges = new List<ChallengeWinLevel>();
		for(int i = 0; i < CHALLENGE_COUNT; ++i){
			challenges.Add(new ChallengeWinLevel());
		}
	}
 
	private void Load() {
		// First time?
		if(!GameSave.Exists(SAVE_FILE_NAME)){
			InitFirstTime();
			return;
		}

		// Load file
		GameSave save = new GameSave(GameSave.Type.READ, -1);
		save.Load(SAVE_FILE_NAME);

		// Handle first time
		if(save.GetVersion() == 0){
			InitFirstTime();
			return;
		}

		// Load data
		int count = save.ReadInt();
		for (int i = 0; i < count; i++) {
			challenges[i].SetFinished(save.ReadBool());
			challenges[i].SetSpecialUnlockConditionComplete(save.ReadBool()); 
		}

		for (int i = count; i < challenges.Count; i++) {
			challenges[i].SetFinished(false);
			challenges[i].SetSpecialUnlockConditionComplete(false); 
		}

		hasPlayedAnyChallenge = save.ReadBool();
	}

	private void InitFirstTime(){
		// Only the finished flags are reset here before the new file is written.
		hasPlayedAnyChallenge = false;
		for (int i = 0; i < challenges.Count; ++i) {
			challenges[i].SetFinished(false);
		}

		// Create file
		Save();
	}

	/// <summary>
	/// Write order must match the read order in Load.
	/// </summary>
	private void Save(){
		// Create file
		GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);

		// Save stuff
		save.WriteInt(challenges.Count);
		for( int i = 0; i < challenges.Count; ++i){
			save.WriteBool(challenges[i].IsFinishedOnce());
			save.WriteBool(challenges[i].IsSpecialUnlockConditionComplete());
		}

		save.WriteBool(hasPlayedAnyChallenge);

		// Write to local and cloud
		save.Save(SAVE_FILE_NAME, false);
	}

	public void OnChallengeFinished(){
		Save();
	}

	public void OnChallengeVideoWatched(){
		Save();
	}

	//------------------------------------------------------------------//
	// ACCESSORS														//
	//------------------------------------------------------------------//

	public void StartChallenge(int index){
		// Deactivate all
		for (int i = 0; i < challenges.Count; ++i) {
			// Deactivating everything leaves one challenge forwarding events, and SetActive(false)
			// also marks each try over.
			challenges[i].SetActive(false);
		}

		// Activate passed challenge
		challenges[index].SetActive(true);
		// Progress 0 is below target 1, so the new try is not closed.
		challenges[index].SetProgress(0);
		activeChallenge = challenges[index];

		// First time play?
		if(!hasPlayedAnyChallenge){
			hasPlayedAnyChallenge = true;
			Save();
		}

		// Begin challenge game
		wasChallengeFinishedBeforeStart = challenges[index].IsFinishedOnce();
		SceneTransitionManager.instance.RestartGameScene();
	}

	public Challenge GetChallenge(int index){
		return challenges[index];
	}

	public bool IsAnyChallengeActive(){
		return activeChallenge != null;
	}

	public Challenge GetActiveChallenge(){
		return activeChallenge;
	}

	public int GetActiveChallengeNumber(){
		// Number counted from 1; with no active challenge the index is -1, giving 0.
		return GetChallengeIndex(activeChallenge) + 1;
	}

	private void OnGameSceneEnd() {
		// The challenge stays active across scene restarts until a win, fail or SetTryOver ends
		// its try.
		if (activeChallenge != null && activeChallenge.IsTryOver()) {
			activeChallenge = null;
			for (int i = 0; i < challenges.Count; ++i) {
				challenges[i].SetActive(false);
			}
		}
	}

	private int GetChallengeIndex(Challenge challenge){
		for(int i = 0; i < challenges.Count; ++i){
			if(challenges[i] == challenge){
				return i;
			}
		}

		return -1;
	}

	public void SetTryOver(){
		if(activeChallenge != null){
			activeChallenge.SetTryOver();
		}
	}

	public bool HasAnyChallengeBeenPlayed(){
		return hasPlayedAnyChallenge;
	}

	public bool WasCurrentChallengeFinishedForFirstTime(){
		// Requires an active challenge; activeChallenge is not checked for null.
		return !wasChallengeFinishedBeforeStart && activeChallenge.IsFinishedOnce();
	}

	public static int GetChallengeCount(){
		return CHALLENGE_COUNT;
	}

	public bool IsInitialized(){
		return challenges != null;
	}

	public void SetChallengesData(ChallengeData[] data) {
		if (data.Length != CHALLENGE_COUNT) {
			// The error is only logged; the array is still stored.
			Debug.LogError("Challenge data must have 15 elements");
		} 
		challengesData = data;
	}

	public string GetChallengeDescription(int index) {
		return challengesData[index].GetDescription();
	}
}
