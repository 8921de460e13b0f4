using System.Collections.Generic;
using UnityEngine;
using Meldarex.Framework.CommonUI;

//La suite donne la succession ou le player serait sur les leaderboards, dans l'ordre.
//Un meme rank compte pour plusieurs scores, pour accelerer la premiere partie de la courbe pour les gros scores (ligue inaccessible).
//Ils sont toujours sortie avec leur meilleur score depuis la derniere ligue, donc ils ne descendent jamais.
public class LeaderboardsManager : MonoBehaviour
{
    public static LeaderboardsManager instance;

    private const int SAVE_FILE_VERSION = 0;
    private const string SAVE_FILE_NAME = "leaderboards.bin";
    #region Serialize done in Init
    private string playerName = "You";
    private int maxScore = 1000000;
    private int startingRank = 200000;
    #endregion

    [SerializeField]
    private LeaderboardsFlagsConfig flagsConfig = null;

    //Player
    private int playerPreviousRank;
    private int playerCurrentRank;

    private int playerPreviousScore;
    private int playerCurrentScore;

    //Iterated
    private int iterator;
    private int iterationScore;

    private int[] increments;
    private int incrementIndex;

    private List<int> behindList;

    private string currentIterationName;
    private int currentIterationRank;
    private int currentIterationScore;
    private Sprite currentIterationFlag;
    private float[] flagWeights;

    // Start is called before the first frame update
    private void Start()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
        ResourceManager.instance.AddToLoadingQueue(Init, GetType());
    }

    private void Init()
    {
        // Load before the listener is added, so a score added early is not overwritten by the
        // saved value.
        Load();

        EventManager.instance.AddListener<Events.Progression.AddScore>(this, OnAddScore);

        this.flagWeights = new float[this.flagsConfig.flags.Count];
        for (int i = 0; i < this.flagsConfig.flags.Count; i++)
            this.flagWeights[i] = this.flagsConfig.flags[i].weight;

        // Config values replace the field defaults only after Load.
        this.startingRank = CommonUi.instance.Config.leaderboardsStartingRank;
        this.maxScore = CommonUi.instance.Config.leaderboardsMaxScore;
    }

    //Save.
    private void Load()
    {
        if (!GameSave.Exists(SAVE_FILE_NAME))
        {
            InitFirstTime();
            return;
        }

        GameSave save = new GameSave(GameSave.Type.READ, -1);
        save.Load(SAVE_FILE_NAME);

        playerName = save.ReadString();
        playerCurrentScore = save.ReadInt();
        // Previous equals current after loading, so a fresh session shows no added score until a
        // new score arrives.
        playerPreviousScore = playerCurrentScore;
    }

    private void Save()
    {
        GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
        save.WriteString(playerName);
        save.WriteInt(playerCurrentScore);
        save.Save(SAVE_FILE_NAME, false);
    }

    //Init.
    private void InitFirstTime()
    {
        playerName = "You";
        playerCurrentScore = 0;
        playerPreviousScore = 0;
        Save();
    }

    public void ResetIteration()
    {
        // Example: max 1,000,000 over starting rank 200,000 gives 5, so increments run 0 to 10 and
        // average 5 per rank.
        int rankPerScore = Mathf.RoundToInt((float)maxScore / (float)startingRank);

        //Increment to simulate the score progression.
        if (rankPerScore > 0)
        {
            // 0, 1,1,1,1, 2,2, 3,3,3,3, 4,4, 5,5,5, 6,6, 7,7,7, 8,8, 9,9, 10,10, 11,11,11, 12,12, 13,13,13,13, 14,14, 15,15,15, 16,16
            // Rank per score 1, 16 increment array = 34

            // 0, 1, 2,2, 3,3,3, 4,4, 5,5,5, 6,6,6, 7,7, 8,8,8, 9,9, 10,10,10, 11,11, 12,12,12, 13,13, 14,14,14, 15,15, 16,16,16, 17,17
            // Rank per score 0.6 => 17 increment array = 35
            increments = new int[(rankPerScore * 2) + 1];
            for (int i = 0; i < (rankPerScore * 2) + 1; i++)
                increments[i] = i;
        }
        else //Rank plus grand que le score: un score a un progression plus graduel. Ils metront 10x plus dans certains cas.
        {
            int minimumIncrements = 10;
            float rankPerScoreInv = (float)maxScore / (float)startingRank;
            // 1/ratio rounded, at least 2; ten 1s among 10*N entries make the score rise by about
            // one every N ranks.
            int maximumHitTime = Mathf.Max(2, Mathf.RoundToInt(1 / rankPerScoreInv)); //Limit a 2 to never have all 0 increments (dividing by 0).

            increments = new int[maximumHitTime * minimumIncrements];
            for (int i = 0; i < minimumIncrements; i++)
                increments[i] = 1;

            for (int i = minimumIncrements; i < increments.Length; i++)
                increments[i] = 0;
        }

        //Mix up increments.
        Utils.DRandom.Shuffle(increments, 1342);

        //Set constants.
        behindList = new List<int>();
        bool hitPlayer = false;
        iterator = startingRank;
        iterationScore = 0;
        incrementIndex = 0;
        // Walks from the last rank upward; the first rank whose simulated score reaches the
        // player's score is taken as the player's rank. The loop stops at rank 1 even if the score
        // is never reached, which leaves the player at rank 1.
        playerPreviousRank = 1;
        playerCurrentRank = 1;
        for (int i = startingRank; i >= 1; i--)
        {
            if (iterationScore >= playerPreviousScore && !hitPlayer)
            {
                playerPreviousRank = i;
                hitPlayer = true;
            }

            if (iterationScore >= playerCurrentScore)
            {
                playerCurrentRank = i;
                break;
            }

            AdvanceIteration();
        }

        //Store behind scores.
        iterator = startingRank;
        iterationScore = 0;
        incrementIndex = 0;
        // Keeps the last three rival scores below the player's previous score, used first by
        // Iterate to fill the rows under the player.
        while (iterationScore < playerPreviousScore)
        {
            behindList.Add(iterationScore);
            if (behindList.Count > 3)
                behindList.RemoveAt(0);

            AdvanceIteration();
        }

        // Keeps at least three ranks below the player, so the rows under the player have ranks to
        // show.
        if (playerPreviousRank > startingRank - 3)
            playerPreviousRank = startingRank - 3;
    }

    // Can be called any amount of times. (every 1 with default config) 
    public void Iterate()
    {
        if (behindList.Count > 0)
        {
            // Rivals from behindList get ranks below the iterator; seeding by rank gives the same
            // name and flag for the same rank each time.
            int rank = iterator + behindList.Count;
            int seed = rank;

            int score = behindList[0];
            behindList.RemoveAt(0);

            SetCurrentIteration(seed, rank + 1, score);
            return;
        }

        SetCurrentIteration(iterator, iterator, iterationScore);
        AdvanceIteration();
    }

    private void AdvanceIteration()
    {
        // Score only starts rising past the bottom three ranks, which stay at 0.
        if (iterator <= startingRank - 3 + 1)
        {
            iterationScore += increments[incrementIndex];

            incrementIndex++;
            if (incrementIndex >= increments.Length)
                incrementIndex = 0;
        }

        iterator--;
    }

    //Name and flag Rng is reseted after each iteration
    private void SetCurrentIteration(int seed, int rank, int score)
    {
        currentIterationRank = rank;
        currentIterationScore = score;

        currentIterationName = LeaderboardsNameGenerator.Generate(seed);
        // Name and flag depend only on the seed, so a rank always gets the same rival.
        currentIterationFlag = flagsConfig.flags[Utils.DRandom.Index(flagWeights, seed)].sprite;

        // A zero-score rival is shifted one rank lower, except at the rank kept as the bottom slot
        // below the player.
        if (score == 0 && currentIterationRank != startingRank - 3)
            currentIterationRank++;
    }

    private void OnAddScore(Events.Progression.AddScore data)
    {
        playerPreviousScore = playerCurrentScore;
        // Every added score is saved at once, so a crash does not lose it.
        playerCurrentScore += data.count;

        Save();
    }

    //Getters.
    public string GetPlayerName()
    {
        return this.playerName;
    }

    public void SetPlayerName(string name)
    {
        this.playerName = name;
        Save();
    }

    public int GetPreviousRank()
    {
        return playerPreviousRank;
    }

    public int GetCurrentRank()
    {
        return playerCurrentRank;
    }

    public int GetPreviousScore()
    {
        return playerPreviousScore;
    }

    public int GetCurrentScore()
    {
        return playerCurrentScore;
    }

    public int GetCurrentIterationRank()
    {
        return currentIterationRank;
    }

    public int GetCurrentIterationScore()
    {
        return currentIterationScore;
    }

    public string GetCurrentIterationName()
    {
        return currentIterationName;
    }

    public Sprite GetCurrentIterationFlag()
    {
        return currentIterationFlag;
    }
}
