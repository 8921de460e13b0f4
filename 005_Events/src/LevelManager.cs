using UnityEngine;
using System.Linq;
using Events.Progression;


// Handles the progression of the player from level to level.
public class LevelManager : MonoBehaviour {
	/* CONSTANTS DECLARATION */
	public enum LevelType{
		COMMON,
		BONUS,
		CHALLENGE
	}

	/* CLASS ATTRIBUTES */
	public static LevelManager instance;

	/* OTHER ATTRIBUTES */
	private const int SAVE_FILE_VERSION = 0;
	private const string SAVE_FILE_NAME = "progress.bin"; 

	private int commonLevelNumber;
	private int bonusLevelNumber; 
	private int currentLevelMaxProgressPercent;
	private int currentLevelPerBonusCount;
	private bool bonusActivated;
	private bool wasBonusLevel;
	private bool isChallengeActivated;
	private bool hasFailedLastLevel;

	private Level[] levels;
	private int[] shuffledLevelNumbers;
	private int commonLevelsPlayedInSequence;

	private int loadedLevelNumber;
	private int loadedRetargetedLevelNumber;
	private LevelType loadedLevelType;

	/* CLASSES */
	private class Level{
		public bool isUnique;
		public Level(bool isUnique){
			this.isUnique = isUnique;
		}
	}

	/* METHODS */
	void Awake () {
		Singleton.Singleton.SetInstance(this, ref instance);
	}

	// Use this for initialization
	void Start () {
		ResourceManager.instance.AddToLoadingQueue(Init, GetType().ToString());

		// Events
		EventManager.instance.AddListener<Events.Core.PreInit>(this, OnPreInit);
		EventManager.instance.AddListener<Events.Progression.Win>(this, OnWin);
		EventManager.instance.AddListener<Events.Progression.Fail>(this, OnFail);
		EventManager.instance.AddListener<Events.Progression.Restart>(this, OnRestart);
		EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
	}

	private void Init(){
		// Create levels
		levels = new Level[Progression.instance.config.CommonLevelCount];
		for(int i = 0; i < Progression.instance.config.CommonLevelCount; ++i){
			// Config unique levels are 1-based, while the array index is 0-based.
			levels[i] = new Level(Progression.instance.config.UniqueLevels.Contains(i + 1));
		}

		// Init levels variable
		currentLevelPerBonusCount = Utils.DRandom.Range(Progression.instance.config.MinLevelsPerBonus, Progression.instance.config.MaxLevelsPerBonus + 1);
		commonLevelsPlayedInSequence = 0;
		loadedLevelNumber = -1;
		loadedRetargetedLevelNumber = -1;
		hasFailedLastLevel = false;
		// Far below any init count, so the chest-room check in UpdateLevelStatus never matches
		// before a chest room has closed.
		chestRoomLastCloseInitCount = -1000;
		initCount = 0;
		
		// Initialize debug commands
		InitConsoleCommands();

		// Load level from memory
		Load();

		// Messages
		MessageManager.instance.Listen("CommonLevel", GetCommonLevelNumber);
		MessageManager.instance.Listen("IsBonusLevel", IsBonusLevel);
	}

	//------------------------------------------------------------------//
	// SAVE METHODS														//
	//------------------------------------------------------------------//
	private void Load() {
		// First time?
		if(!GameSave.Exists(SAVE_FILE_NAME)){
			InitFirstTime();
			return;
		}

		// Load file
		GameSave save = new GameSave(GameSave.Type.READ, -1);
		save.Load(SAVE_FILE_NAME);

		// Load variables
		commonLevelNumber = save.ReadInt(1);
		currentLevelMaxProgressPercent = save.ReadInt(1);
		bonusLevelNumber = save.ReadInt(1);
	}

	private void InitFirstTime(){
		// Load variables
		commonLevelNumber = 1;
		bonusLevelNumber = 1;

		Save();
	}

	private void Save(){
		// Create file
		GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);

		// Save stuff
		save.WriteInt(commonLevelNumber);
		save.WriteInt(currentLevelMaxProgressPercent);
		save.WriteInt(bonusLevelNumber);

		// Write to local and cloud
		save.Save(SAVE_FILE_NAME, false);
	}

	// EVENTS
	private void OnWin(){
		// Special case: challenge activated
		if(isChallengeActivated){
			isChallengeActivated = false;
		}else{
			if(bonusActivated){
				// Increase bonus number
				bonusLevelNumber++;
				bonusActivated = false;

				// Reset counter for next bonus
				commonLevelsPlayedInSequence = 0;
				currentLevelPerBonusCount = Utils.DRandom.Range(Progression.instance.config.MinLevelsPerBonus, Progression.instance.config.MaxLevelsPerBonus + 1);
			}else{
				// Increase common level number
				commonLevelNumber++;
				currentLevelMaxProgressPercent = 0;
				commonLevelsPlayedInSequence++;
			}
		}

		// Save
		Save();

		// Update variable
		hasFailedLastLevel = false;
	}

	private void OnFail(Events.Progression.Fail data){
		// Keep track of bigger progress
		if(!bonusActivated && data.progressPercent > currentLevelMaxProgressPercent){
			currentLevelMaxProgressPercent = data.progressPercent;
		}

		// Save
		Save();

		// Update variable
		hasFailedLastLevel = true;
	}

	// The level is played again from its start
	private void OnRestart(){
		SceneTransitionManager.instance.RestartGameScene();
	}

	private void OnPreInit(){
		initCount++;
		LoadCurrentLevel();
	}

	/// <summary>
	/// The retargeted number is recomputed only when the type or number changes, so repeated loads
	/// of the same level reuse it.
	/// </summary>
	private void LoadCurrentLevel(){
		UpdateLevelStatus();

		// Check is any of the level variables changed
		LevelType type = isChallengeActivated ? LevelType.CHALLENGE : bonusActivated ? LevelType.BONUS : LevelType.COMMON;
		int numberToCheck = isChallengeActivated ? ChallengesManager.instance.GetActiveChallengeNumber() : bonusActivated ? bonusLevelNumber : commonLevelNumber;

		if(loadedLevelType != type || loadedLevelNumber != numberToCheck){
			// Variables changed
			loadedLevelType = type;
			loadedLevelNumber = numberToCheck;
			loadedRetargetedLevelNumber = GetRetargetedLevelNumber(type, numberToCheck);
		}

		// Send load level event
		LoadLevel loadEvent = new LoadLevel(loadedLevelType, loadedRetargetedLevelNumber);
		EventManager.instance.Call<LoadLevel>(loadEvent);
	}

	// Called when a level has been selected and the scene is about to load (Scene change not guaranteed until OnPreInit)
	private void UpdateLevelStatus(){
		// A bonus needs configured bonus levels, a won previous level and enough common wins in a
		// row, and must not come on the scene load right after a chest room closed.
		if(	Progression.instance.config.BonusLevelCount > 0 && 
			!hasFailedLastLevel &&
			commonLevelsPlayedInSequence >= currentLevelPerBonusCount &&
			chestRoomLastCloseInitCount != initCount - 1
		){
			bonusActivated = true;
			commonLevelsPlayedInSequence = 0;
		}
		// A challenge has priority over bonus for the level type, but bonusActivated stays set for
		// after it.
		isChallengeActivated = ChallengesManager.instance.IsAnyChallengeActive();

		wasBonusLevel = bonusActivated;
	}

	private int GetRetargetedLevelNumber(LevelType levelType, int levelNumber){
		switch(levelType){
			case LevelType.COMMON:
				return GetRetargetedCommonLevelNumber(levelNumber);

			case LevelType.BONUS:
				return GetRetargetedBonusLevelNumber(levelNumber);

			case LevelType.CHALLENGE:
				return levelNumber;
		}

		return levelNumber;
	}

	/// <summary>
	/// Numbers above the common count loop through the shuffled repeatable levels. Example: 10
	/// levels with 8 repeatable, level 19 gives level 19-8=11, then 11-8=3, so
	/// shuffledLevelNumbers[2].
	/// </summary>
	private int GetRetargetedCommonLevelNumber(int commonLevelNumber){
		// Initialize shuffled levels if needed
		if(shuffledLevelNumbers == null){
			InitShuffledLevelNumbers();
		}

		if(commonLevelNumber <= GetCommonLevelCount()){
			// Level has no retargeting
			return commonLevelNumber;
		}else{
			int level = commonLevelNumber;

			while(level > shuffledLevelNumbers.Length){
				level -= shuffledLevelNumbers.Length;

				// Note: LevelNumber 0 never would be picked because the level number always starts at 1
				// If we have some special levels like start and end, the levelNumber index would be (shuffledLevelNumbers.Length + 1)
			}

			return shuffledLevelNumbers[level - 1];
		}	
	}

	/// <summary>
	/// Bonus levels repeat in order, without shuffling. Example: 5 bonus levels, bonus 12 plays 2.
	/// </summary>
	private int GetRetargetedBonusLevelNumber(int bonusLevelNumber){
		if(bonusLevelNumber <= GetBonusLevelCount()){
			// Level has no retargeting
			return bonusLevelNumber;
		}else{
			int level = bonusLevelNumber;

			while(level > GetBonusLevelCount()){
				level -= GetBonusLevelCount();
			}

			return level;
		}	
	}

	/// <summary>
	/// Unique levels are left out, so they are never replayed.
	/// </summary>
	private void InitShuffledLevelNumbers(){
		// First count how many repeatable common levels there are
		int commonLevelCount = levels.Where(t => !t.isUnique).Count();

		// Create array
		shuffledLevelNumbers = new int[commonLevelCount];

		// For each level in config, check if it's unique or not
		int commonLevelNumber = 0;
		for(int i = 0; i < Progression.instance.config.CommonLevelCount; ++i){
			if(!levels[i].isUnique){
				shuffledLevelNumbers[commonLevelNumber++] = (i + 1);
			}
		}

		// Shuffle repeatable levels
		int shuffleSeed = 1997;
		do{
			Utils.DRandom.Shuffle(shuffledLevelNumbers, shuffleSeed--);
		}while(shuffledLevelNumbers[0] == Progression.instance.config.CommonLevelCount && Progression.instance.config.CommonLevelCount > 2); // Makes sure that the first level is not the last one
	}

	//------------------------------------------------------------------//
	// ACCESSORS														//
	//------------------------------------------------------------------//
	
	// Check if we are going to load a bonus level
	public bool IsBonusLevel(){
		return bonusActivated;
	}

	public int GetLevelNumber(){
		return commonLevelNumber;
	}
	public int GetCommonLevelNumber(){
		return commonLevelNumber;
	}

	public int GetCommonLevelCount(){
		return Progression.instance.config.CommonLevelCount;
	}	
	public int GetRepeatableCommonLevelCount(){
		return GetCommonLevelCount() - Progression.instance.config.UniqueLevels.Length;
	}

	public int GetBonusLevelNumber(){
		return bonusLevelNumber;
	}

	public int GetBonusLevelCount(){
		return Progression.instance.config.BonusLevelCount;
	}

	// Get times the player has got to the end of common levels since the game was installed
	// Saved during playtime
	public int GetPlaythroughIndex(){

		// Initialize shuffled levels if needed
		if(shuffledLevelNumbers == null){
			InitShuffledLevelNumbers();
		}

		int levelNumber = commonLevelNumber;
		int commonLevels = Progression.instance.config.CommonLevelCount;
		int repeatableLevels = shuffledLevelNumbers.Length;

		// Not a start level
		if(levelNumber <= commonLevels){
			return 0;
		}

		// It's a repeatable level!
		return (levelNumber - commonLevels - 1) / repeatableLevels + 1;

	}	

	// CHEST ROOM SAVING/LOADING/CALCULATION
	// There's something off when the chest room changes the level progression, and this fix it
	// It saves the load id when the chest room closes, and makes sure that the next level
	// DO NOT change the current level accumulated progress
	private int chestRoomLastCloseInitCount;
	private int initCount;
	/// <summary>
	/// Stores the current init count. UpdateLevelStatus compares it with initCount - 1, so the
	/// bonus is blocked for the one load right after the chest room.
	/// </summary>
	public void OnChestRoomJustClosed(){
		chestRoomLastCloseInitCount = initCount;
	}

	// Actions
	public int GetCurrentLevelMaxProgressPercent(){
		return currentLevelMaxProgressPercent;
	}

	// Console commands
	private void _OverrideLevel(LevelType type, int level){
		// Special case: wait until the last level is loaded
		if(SceneTransitionManager.instance.GetSceneLoadProgress() < 1.0f){
			return;
		}

		// If it's a bonus level, overwrite the bonus level count
		switch(type){
			case LevelType.COMMON:
				commonLevelNumber = level;
				break;

			case LevelType.BONUS:
				bonusLevelNumber = level;
				break;
		}
		// Any non-bonus override also drops a pending bonus.
		bonusActivated = (type == LevelType.BONUS);

		if(type == LevelType.CHALLENGE){
			// The challenge argument is its number, counted from 1 as shown elsewhere, while
			// StartChallenge takes a 0-based index.
			ChallengesManager.instance.StartChallenge(level - 1);
		}else{
			// Just load same scene
			// Only for testing, as we'll have to modify the scene to leave the game scene and go back to it
			SceneTransitionManager.instance.RestartGameScene();
		}
	}

	private void InitConsoleCommands(){
		// Register commands
		DebugConsole.AddCommand<int>("level", "Loads the desired level", ConsoleCommands.SetLevel, "progression");
		DebugConsole.AddCommand<int>("bonus", "Loads the desired bonus level", ConsoleCommands.SetBonus, "progression");
		DebugConsole.AddCommand<int>("challenge", "Loads the desired challenge level", ConsoleCommands.SetChallenge, "progression");

		DebugConsole.AddCommand("win", "Wins the current level", ConsoleCommands.Win, "progression");
		DebugConsole.AddCommand("fail", "Fails the current level", ConsoleCommands.Fail, "progression");
		DebugConsole.AddCommand("restart", "Restarts the current level", ConsoleCommands.Restart, "progression");

		DebugConsole.AddCommand("previouslevel", "Loads previous level", ConsoleCommands.PreviousLevel, "progression");
		DebugConsole.AddCommand("nextlevel", "Loads next level", ConsoleCommands.NextLevel, "progression");

		// Shortcuts
		if(App.GetShortcutsConfig().levels){
			DebugShortcuts.Add(KeyCode.LeftBracket, "previouslevel");
			DebugShortcuts.Add(KeyCode.RightBracket, "nextlevel");
		}
	}

	private class ConsoleCommands{
		public static void SetLevel(int level){
			LevelManager.instance._OverrideLevel(LevelType.COMMON, level);
		}

		public static void SetBonus(int level){
			LevelManager.instance._OverrideLevel(LevelType.BONUS, level);
		}

		public static void SetChallenge(int level){
			LevelManager.instance._OverrideLevel(LevelType.CHALLENGE, level);
		}

		public static void Win(){
			// Win
			EventManager.instance.Call(new Events.Progression.SkipLevel());
		}

		public static void Fail(){
			EventManager.instance.Call(new Events.Progression.Fail(0, true));
		}

		public static void Restart(){
			EventManager.instance.Call<Events.Progression.Restart>(null);
		}

		public static void PreviousLevel(){
			LevelManager.instance._PreviousLevelShortcut();
		}

		public static void NextLevel(){
			LevelManager.instance._NextLevelShortcut();
		}
	}

	// Shortcuts
	private void _PreviousLevelShortcut(){
		// Don't remove if on challenges
		if(isChallengeActivated){
			return;
		}

		// Exit bonus level
		if(bonusActivated){
			bonusActivated = false;

			// Reset counter for next bonus
			currentLevelPerBonusCount = Utils.DRandom.Range(Progression.instance.config.MinLevelsPerBonus, Progression.instance.config.MaxLevelsPerBonus + 1);
		}

		// Don't remove if first level
		if(commonLevelNumber == 1){
			return;
		}

		// Decrease common level number
		commonLevelNumber--;
		currentLevelMaxProgressPercent = 0;
		commonLevelsPlayedInSequence = 0;

		// Save
		Save();

		// Update variable
		hasFailedLastLevel = false;

		// Reload scene
		SceneTransitionManager.instance.RestartGameScene();
	}

	/// <summary>
	/// Acts as a real win, so the bonus countdown and the saved progress move forward as in play.
	/// </summary>
	private void _NextLevelShortcut(){
		OnWin();

		// Reload scene
		SceneTransitionManager.instance.RestartGameScene();
	}
}
