/*
 * Runs the chest room by keeping a saved key count capped at three, deciding each level whether a
 * key may appear, and building and drawing weighted chest rewards. Start defers Init to the
 * resource loading queue and subscribes to key, progression, level lifecycle and cloud save
 * events. Each level, PreInit rolls key availability from a counter, Init records whether the
 * level is bonus or challenge, and End resets or advances that counter. StartSession must run
 * before GetPossibleSpecialReward or GetReward, because it fills the parallel reward arrays they
 * read.
 */
using System;
using System.Linq;
using Events;
using UnityEngine;
using Utils;

public class ChestRoomManager : MonoBehaviour {
    /// <summary>
    /// One reward table entry: coefficient is its draw weight, commonValue is what a COMMON entry
    /// carries into CommonReward, and specialAlternatives lists fallbacks for a SPECIAL entry that
    /// cannot be given.
    /// </summary>
    [Serializable]
    public class Reward {
        public RewardType type;
        public string name;
        public float coefficient;
        public int commonValue;

        public AlternativeReward[] specialAlternatives;

        /// <summary>
        /// A SPECIAL entry is available only while some chest skin is still locked; any enum value
        /// other than the two known ones throws.
        /// </summary>
        public bool IsAvailable() {
            switch (type) {
                case RewardType.SPECIAL: return SkinsMenuPagesManager.instance.IsAnyChestSkinLocked();
                case RewardType.COMMON: return true;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public Reward() {}

        /// <summary>
        /// Keeps the replaced entry's weight and leaves specialAlternatives null. The type is
        /// always COMMON, because an alternative's readonly type is set nowhere but its
        /// initializer.
        /// </summary>
        public Reward(AlternativeReward from, float coefficient) {
            type = from.type;
            name = from.name;
            this.coefficient = coefficient;
            commonValue = from.commonValue;
        }
    }

    [Serializable]
    public class AlternativeReward {
        public string name;
        public readonly RewardType type = RewardType.COMMON;
        public int commonValue;

        public bool IsAvailable() {
            return true;
        }
    }
    
    public enum RewardType {
        SPECIAL,
        COMMON
    }

    public static ChestRoomManager instance;

    private const int SAVE_FILE_VERSION = 0;
    private const string SAVE_FILE_NAME = "chestroom.bin";

    [SerializeField] private ChestRoomConfig config;
    [SerializeField] private SfxConfig sfxConfig;

    /// <summary>
    /// Parallel arrays indexed like config.Rewards and rebuilt by StartSession: the token for each
    /// slot, its weight, and the flags passed with the weights to DRandom.Index.
    /// </summary>
    private RewardToken[] rewardTokens;
    private float[] rewardTokensProbabilities;
    private bool[] rewardTokensChosen;

    /// <summary>
    /// Counts levels since the last key pickup and indexes KeyProbabilities; it is never saved, so
    /// Init restarts it at StartProbabilityIndex.
    /// </summary>
    private int sessionsAfterLastKey;
    private int keyCount;
    private bool wasBonusLevel;
    private bool wasChallengeLevel;
    private bool keyAvailable;
    private bool keyAdded;

    private void Awake() {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Start() {
        ResourceManager.instance.AddToLoadingQueue(Init, GetType().ToString());
        EventManager.instance.AddListener<Events.ChestRoom.AddKey>(this, OnAddKey);
        EventManager.instance.AddListener<Events.ChestRoom.ConsumeKey>(this, OnConsumeKey);
        EventManager.instance.AddListener<Events.ChestRoom.RefillKey>(this, OnRefillKey);
        EventManager.instance.AddListener<Events.Progression.Win>(this, OnWin);
        EventManager.instance.AddListener<Events.Progression.Fail>(this, OnFail);
        EventManager.instance.AddListener<Events.Core.PreInit>(this, OnPreInit);
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Core.End>(this, OnEnd);
        EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);

        AudioManager.Sfx.AddConfig(sfxConfig);
    }

    private void Init() {
        InitConsoleCommands();
        Load();
        sessionsAfterLastKey = config.StartProbabilityIndex;
        MessageManager.instance.Listen("ChestRoomSkinsPageIndex", GetChestSkinsPageIndex);
        MessageManager.instance.Listen("ChestRoomSkinsPageCount", GetChestSkinsPageCount);
        MessageManager.instance.Listen("KeyCount", GetKeyCount);
    }

    /// <summary>
    /// Keys never appear while three are held, on bonus levels or during challenges; otherwise the
    /// result is the roll made at PreInit.
    /// </summary>
    public bool IsKeyAvailable() {
        if (keyCount >= 3) return false;
        if (LevelManager.instance.IsBonusLevel()) return false;
        if (ChallengesManager.instance.IsAnyChallengeActive()) return false;
        return keyAvailable;
    }

    public bool IsChestAvailable() {
        return keyCount >= 3;
    }

    public int GetKeyCount() {
        return keyCount;
    }

    /// <summary>
    /// Each call reallocates all three arrays, which also clears the chosen flags. SPECIAL entries
    /// take skin packs in order: the first gets pack 0, the next pack 1.
    /// </summary>
    public void StartSession() {
        rewardTokensProbabilities = new float[config.Rewards.Length];
        rewardTokensChosen = new bool[config.Rewards.Length];
        rewardTokens = new RewardToken[config.Rewards.Length];

        int specialSkinIndex = 0;
        for (int i = 0; i < config.Rewards.Length; i++) {
            var reward = config.Rewards[i];

            if (!reward.IsAvailable())
                reward = ReplaceSpecialReward(reward);

            // Clamped so extra special entries reuse the last pack: with 2 packs, the third
            // SPECIAL entry still gets index 1.
            var skinPackIndex = Mathf.Min(specialSkinIndex, SkinsManager.instance.GetSkinPackCount() - 1);
            var skinPackId = SkinsManager.instance.GetSkinPackId(skinPackIndex);
            
            if (reward.type == RewardType.SPECIAL) {
                specialSkinIndex++; // use the next skin pack for the next special reward
                
                // A second swap happens when skins are still locked elsewhere but none are locked
                // in this entry's pack.
                if (!SkinsMenuPagesManager.instance.IsAnyChestSkinLocked(skinPackId)) 
                    reward = ReplaceSpecialReward(reward);
            }
            
            switch (reward.type) {
                case RewardType.SPECIAL:
                    rewardTokens[i] = new SpecialReward(reward.name, skinPackId,
                        SkinsMenuPagesManager.instance.GetRandomLockedChestSkin(skinPackId));
                    break;
                case RewardType.COMMON:
                    rewardTokens[i] = new CommonReward(reward.name, reward.commonValue);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }

            // An alternative inherits the replaced entry's weight, while a fallback config entry
            // brings its own.
            rewardTokensProbabilities[i] = reward.coefficient;
        }
    }

    /// <summary>
    /// Returns the first alternative converted with the original weight; with none, it returns the
    /// first available config entry unchanged; failing that, it returns the input. Example: a
    /// SPECIAL entry of weight 1 with alternatives [value 100] becomes a COMMON entry of value 100
    /// and weight 1.
    /// </summary>
    private Reward ReplaceSpecialReward(Reward reward) {
        for(int i = 0; i < reward.specialAlternatives.Length; ++i) {
            var alternativeReward = reward.specialAlternatives[i];
            if (alternativeReward.IsAvailable())
                return new Reward(alternativeReward, reward.coefficient);
        }

        for (int i = 0; i < config.Rewards.Length; ++i) {
            if (config.Rewards[i].IsAvailable())
                return config.Rewards[i];
        }
		
        return reward;
    }

    /// <summary>
    /// Counts the special tokens to size the array, then copies them in slot order.
    /// </summary>
    public SpecialReward[] GetPossibleSpecialReward() {
        var specialRewards = new SpecialReward[rewardTokens.OfType<SpecialReward>().Count()];
	    int indx = 0;
        for (int i = 0; i < rewardTokens.Length; i++) {
            var t = rewardTokens[i];
            if (t is SpecialReward)
                specialRewards[indx++] = (SpecialReward)t;
        }

        return specialRewards;
    }

    /// <summary>
    /// ConsumeKey is handled by OnConsumeKey, which spends a key if any remain, but the draw runs
    /// even at zero keys. The chosen flags carry over between draws until the next StartSession.
    /// </summary>
    public RewardToken GetReward() {
	    EventManager.instance.Call<Events.ChestRoom.ConsumeKey>(null);
	    return rewardTokens[DRandom.Index(rewardTokensProbabilities, rewardTokensChosen)];
    }

    public abstract class RewardToken {
        public string categoryName;
        protected RewardToken(string categoryName) {
            this.categoryName = categoryName;
        }
    }

    public class SpecialReward : RewardToken {
        public readonly string skinType;
        public readonly string skinId;

        public SpecialReward(string categoryName, string skinType, string skinId) : base(categoryName) {
            this.skinType = skinType;
            this.skinId = skinId;
        }
    }

    public class CommonReward : RewardToken {
        public readonly int value;

        public CommonReward(string categoryName, int value) : base(categoryName) {
            this.value = value;
        }
    }

    public int GetChestSkinsPageIndex() {
        return config.ChestSkinsPageIndex;
    }

    public int GetChestSkinsPageCount() {
        return config.ChestSkinsPageCount;
    }

    public ChestRoomConfig GetConfig() {
        return config;
    }

    /// <summary>
    /// The count is capped at three. Unlike refill and consume, this handler raises no
    /// KeyCountChanged.
    /// </summary>
    private void OnAddKey() {
        if (keyCount >= 3) return;
        keyAdded = true;
        keyCount++;
        Save();
        AudioManager.Sfx.Play("chest-room", "key-pickup");
    }

    private void OnRefillKey() {
        keyCount = 3;
        Save();
        EventManager.instance.Call(new Events.ChestRoom.KeyCountChanged(keyCount));
    }

    private void OnConsumeKey() {
        if (keyCount <= 0) return;
        keyCount--;
        Save();
        EventManager.instance.Call(new Events.ChestRoom.KeyCountChanged(keyCount));
    }

    private void OnPreInit() {
        UpdateKeyAvailable();
    }

    private void OnInit() {
        wasBonusLevel = LevelManager.instance.IsBonusLevel();
        wasChallengeLevel = ChallengesManager.instance.IsAnyChallengeActive();
        keyAdded = false;
    }

    /// <summary>
    /// A pickup resets the counter to 0, a keyless ordinary level advances it, and bonus or
    /// challenge levels leave it unchanged. For example, three keyless ordinary levels from 0 make
    /// the next roll read KeyProbabilities[3].
    /// </summary>
    private void OnEnd() {
        if (keyAdded) {
            sessionsAfterLastKey = 0;
        } else if (!wasBonusLevel && !wasChallengeLevel) sessionsAfterLastKey++;
    }

    private void OnWin() {
        Save();
    }

    private void OnFail() {
        Save();
    }

    /// <summary>
    /// Only the key count is read, and a cloud save arrival lands here too. A missing file counts
    /// as a first run and is written with zero keys.
    /// </summary>
    private void Load() {
        if (!GameSave.Exists(SAVE_FILE_NAME)) {
            InitFirstTime();
            return;
        }

        var save = new GameSave(GameSave.Type.READ);
        save.Load(SAVE_FILE_NAME);
        keyCount = save.ReadInt();
    }

    private void InitFirstTime() {
        keyCount = 0;
        Save();
    }

    /// <summary>
    /// The file holds a single int, the key count.
    /// </summary>
    private void Save() {
        var save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
        save.WriteInt(keyCount);
        save.Save(SAVE_FILE_NAME, false);
    }

    /// <summary>
    /// Past the end of the table a key is guaranteed. For example, with KeyProbabilities [0.1, 0.5]
    /// and a counter of 1, a roll of 0.4 passes; at a counter of 2 or more the key is always
    /// available.
    /// </summary>
    private void UpdateKeyAvailable() {
        var index = sessionsAfterLastKey;
        if (index < config.KeyProbabilities.Length) {
            keyAvailable = DRandom.Range(0f, 1f) <= config.KeyProbabilities[index];
        }
        else {
            keyAvailable = true;
        }
    }

    /// <summary>
    /// The console value is stored unclamped, so a count above three keeps IsChestAvailable true
    /// and turns OnAddKey into a no-op.
    /// </summary>
    private void _SetKeyCount(int count) {
        keyCount = count;
        Save();
        EventManager.instance.Call(new Events.ChestRoom.KeyCountChanged(keyCount));
    }

    private void InitConsoleCommands() {
        DebugConsole.AddCommand<int>("setkeys", "Sets the current number of keys", ConsoleCommands.SetKeys, "chestroom");
    }

    private class ConsoleCommands {
        public static void SetKeys(int count) {
            instance._SetKeyCount(count);
        }
    }
}
