/*
 * Tracks the current score and highscore, saves both to score.bin, and responds to progression
 * events. Points from AddScore are multiplied by a level-based multiplier that is set on each
 * Start. Win and fail update the highscore and save. A fail also moves the score into
 * scoreBeforeFail so that a revive can restore it. AddScore, Win, Fail and Revive are ignored
 * while any challenge is active.
 */
using UnityEngine;
using Utils;

public class ScoreManager : MonoBehaviour
{
	public static ScoreManager instance;
	
	private const int SAVE_FILE_VERSION = 0;
	private const string SAVE_FILE_NAME = "score.bin";

	private int score;
	private int highscore;
	private int scoreMultiplier = 1;
	private int scoreBeforeFail;

	private void Awake()
	{
		// Set in Awake so other components can reach it from their own Start.
		Singleton.Singleton.SetInstance(this, ref instance);
	}

	private void Start ()
	{
		ResourceManager.instance.AddToLoadingQueue(Init, GetType().ToString());
		
		EventManager.instance.AddListener<Events.Progression.AddScore>(this, OnAddScore);
		EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);

		EventManager.instance.AddListener<Events.Progression.Win>(this, OnWin);
		EventManager.instance.AddListener<Events.Progression.Fail>(this, OnFail);
		EventManager.instance.AddListener<Events.Progression.Revive>(this, OnRevive);
		EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
	}
	
	private void Init()
	{
		Load();
	}
	
	public int GetScore()
	{
		return score;
	}

	public int GetHighscore()
	{
		return highscore;
	}

	public int GetScoreMultiplier()
	{
		return scoreMultiplier;
	}

	/// <summary>
	/// Only meaningful after a fail. Failing with 120 against a highscore of 100 raises the
	/// highscore to 120, and 120 ≥ 120 returns true. Failing with 0 returns false.
	/// </summary>
	public bool IsHighscore()
	{
		return scoreBeforeFail > 0 && scoreBeforeFail >= highscore;
	}

	private void OnAddScore(Events.Progression.AddScore data)
	{
		if (ChallengesManager.instance.IsAnyChallengeActive())
		{
			return;
		}
		
		int count = data.count;
		count *= scoreMultiplier;
		score += count;

		EventManager.instance.Call<Events.Progression.ScoreChanged>(new Events.Progression.ScoreChanged(this.score));
	}

	private void OnStart()
	{
		// Only the revive buffer is cleared here. The running score carries over from level to
		// level.
		scoreBeforeFail = 0;
		scoreMultiplier = CalculateScoreMultiplier(LevelManager.instance.GetLevelNumber());
	}
	
	private void OnWin ()
	{
		if (ChallengesManager.instance.IsAnyChallengeActive())
		{
			return;
		}
		
		UpdateHighscore();
		Save();
	}

	private void OnFail ()
	{
		if (ChallengesManager.instance.IsAnyChallengeActive())
		{
			return;
		}

		// The highscore is updated before the score is zeroed, so the failed run still counts.
		UpdateHighscore();
		scoreBeforeFail = score;
		score = 0;
		Save();
	}

	private void OnRevive()
	{
		if (ChallengesManager.instance.IsAnyChallengeActive())
		{
			return;
		}
		
		score = scoreBeforeFail;
		scoreBeforeFail = 0;
		Save();
	}

	private void Load()
	{
		if (!GameSave.Exists(SAVE_FILE_NAME))
		{
			InitFirstTime();
			return;
		}
		
		var save = new GameSave(GameSave.Type.READ);
		save.Load(SAVE_FILE_NAME);

		// Reads the two ints in the order Save writes them. The file version is not checked.
		score = save.ReadInt();
		highscore = save.ReadInt();
	}

	private void InitFirstTime()
	{
		score = 0;
		highscore = 0;
		
		Save();
	}
	
	private void Save()
	{
		var save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
		save.WriteInt(score);
		save.WriteInt(highscore);
		save.Save(SAVE_FILE_NAME);
	}

	private void UpdateHighscore()
	{
		if (score > highscore)
		{
			highscore = score;
		}
	}

	/// <summary>
	/// Sums milestone counts. Every level from 1 to 10 adds one, then every 2nd level from 11 to
	/// 30, every 3rd from 31 to 60, every 4th from 61 to 100, every 5th from 101 to 200, and every
	/// 10th from 201 on. Level 35 gives 10 + 10 + 1 (for 33) = 21. Level 0 gives 0, so no points
	/// are added.
	/// </summary>
	private static int CalculateScoreMultiplier(int levelNumber)
	{
		return 0
		       + GetAddedScoreMultiplierForRange(levelNumber, 1, 10, 1)
		       + GetAddedScoreMultiplierForRange(levelNumber, 11, 30, 2)
		       + GetAddedScoreMultiplierForRange(levelNumber, 31, 60, 3)
		       + GetAddedScoreMultiplierForRange(levelNumber, 61, 100, 4)
		       + GetAddedScoreMultiplierForRange(levelNumber, 101, 200, 5)
		       + GetAddedScoreMultiplierForRange(levelNumber, 201, Mathf.Max(1000, levelNumber), 10);
	}

	/// <summary>
	/// Counts multiples of interval in the range from rangeStart to the smaller of rangeEnd and
	/// levelNumber, and returns 0 below rangeStart. The last range uses Mathf.Max(1000,
	/// levelNumber) as its end, so it never stops short of the current level.
	/// </summary>
	private static int GetAddedScoreMultiplierForRange(int levelNumber, int rangeStart, int rangeEnd, int interval)
	{
		if (levelNumber < rangeStart)
		{
			return 0;
		}
		
		rangeEnd = Mathf.Min(rangeEnd, levelNumber);

		int count = 0;
		for (int i = rangeStart; i <= rangeEnd; i++)
		{
			if (i % interval == 0)
			{
				count++;
			}
		}

		return count;
	}

}
