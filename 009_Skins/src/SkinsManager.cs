/*
 * Keeps the runtime skin state: the selected skin per pack, each skin's locked and seen flags, and
 * one purchase challenge per skin. Start queues Init on the resource loading queue. Init resets
 * skins to defaults, builds challenges, registers console commands and then calls Load, which
 * applies legacy and modular save data on top. Selecting, unlocking and the console lock commands
 * save when they change a skin. The core End event saves again, and a loaded cloud save reruns
 * Load.
 */
using DG.Tweening;
using Malee.List;
using System;
using System.Collections.Generic;
using UnityEngine;
using static SkinsManager;

public class SkinsManager : MonoBehaviour {
    public static SkinsManager instance;

    // Save file stuff
    private const int SAVE_FILE_VERSION_MODULAR_START = 100;
    private const int SAVE_FILE_VERSION = 100;
    private const string SAVE_FILE_NAME = "skins.bin";

    // Editor
    [SerializeField]
    private SkinsConfig config;

    // Code vars
    private SkinPack[] skinPacks;
    /// <summary>
    /// Selected skin per pack id; InitSkins seeds one entry per pack with its first skin, and the
    /// getters add a null entry for unknown types.
    /// </summary>
    private Dictionary<string, UnlockableSkin> currentSkin;
    /// <summary>
    /// One buy challenge per skin, looked up by pack id plus skin id; its progress is saved with
    /// each skin record.
    /// </summary>
    private List<SampleSkinChallenge> challenges;

    // Core

    private void Awake() {
        Singleton.Singleton.SetInstance(this, ref instance);

        // A separate array, but SkinPack is a class, so its elements are the same objects the
        // config asset holds and flag changes land on them.
        this.skinPacks = new SkinPack[this.config.GetSkinPacks().Length];
        Array.Copy(this.config.GetSkinPacks(), this.skinPacks, this.config.GetSkinPacks().Length);
    }

    private void Start() {
        ResourceManager.instance.AddToLoadingQueue(Init, this.GetType().ToString());
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Core.End>(this, OnEnd);
        // A cloud save arriving runs Load again without InitSkins, so skins it has no record for
        // keep their current state.
        EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
    }

    /// <summary>
    /// Order matters: InitSkins creates currentSkin and the default flags, InitChallenges walks the
    /// same skin lists, and Load must come last so saved data overwrites those defaults.
    /// </summary>
    private void Init() {
        InitSkins();
        InitChallenges();
        InitConsoleCommands();
        Load();
    }

    // Skins

    public UnlockableSkin GetCurrentSkin(string type) {
        if (!this.currentSkin.ContainsKey(type)) {
            this.currentSkin.Add(type, null);
        }

        return this.currentSkin[type];
    }

    public void SetCurrentSkin(string type, string id) {
        if (!this.currentSkin.ContainsKey(type)) {
            this.currentSkin.Add(type, null);
        }

        // Set as current skin
        var skin = FindSkin(type, id);
        // Nothing happens, not even a save, when the id is unknown in that pack or names the skin
        // already current.
        if (skin != null && skin != this.currentSkin[type]) {
            this.currentSkin[type] = skin;

            // Track if skin has been selected at least once
            if (!skin.HasBeenSelectedOnce()) {
                skin.SetSelectedOnce(true);
            }

            // Broadcast event
            Save();
            EventManager.instance.Call(new Events.Skins.SkinChanged(type, skin));
        }
    }

    public int GetSkinCount(string type) {
        // The type must name a configured pack; GetSkinPack returns null for any other id.
        return GetSkinPack(type).skins.Length;
    }

    public int GetSkinCount() {
        var count = 0;
        for (var i = 0; i < this.skinPacks.Length; i++) {
            count += this.skinPacks[i].skins.Length;
        }

        return count;
    }

    public UnlockableSkin GetSkin(string type, int index) {
        // Index runs over the pack's skins in configured order; SkinsMenu passes page times nine
        // plus slot.
        return GetSkinPack(type).skins[index];
    }

    /// <summary>
    /// Linear search by id; null for an unknown pack or id, which lets save loading skip records
    /// for skins no longer configured.
    /// </summary>
    public UnlockableSkin FindSkin(string type, string id) {
        SkinPack skinPack = GetSkinPack(type);
        if (skinPack == null) {
            return null;
        }
        for (int i = 0; i < skinPack.skins.Count; i++) {
            if (skinPack.skins[i].GetId().Equals(id)) {
                return skinPack.skins[i];
            }
        }
        return null;
    }

    public SkinChallenge FindChallenge(string skinType, string skinId) {
        for (int i = 0; i < this.challenges.Count; i++) {
            // Ordinal equality on both keys; the first match wins, so a duplicate skin id only
            // ever reaches the first challenge.
            if ((this.challenges[i].GetSkinType() == skinType) && (this.challenges[i].GetId() == skinId)) {
                return this.challenges[i];
            }
        }
        return null;
    }

    public void UnlockSkin(string type, string id) {
        var skin = FindSkin(type, id);
        if (skin == null) {
            return;
        }
        // Only a locked skin changes: it becomes unlocked but unseen, so it counts as new until
        // selected. Finished challenges arrive here too, even while Load restores progress.
        if (skin.IsLocked()) {
            skin.SetLocked(false);
            skin.SetSelectedOnce(false);

            EventManager.instance.Call(new Events.Skins.SkinUnlocked(id));

            Save();
        }
    }

    /// <summary>
    /// A null packId counts across all packs. Example: a pack whose default is selected plus two
    /// skins unlocked and never chosen gives 2.
    /// </summary>
    public int GetNewUnplayedSkinCount(string packId = null) {
        var newUnlocked = 0;
        for (var i = 0; i < this.skinPacks.Length; i++) {
            if ((packId == null) || (this.skinPacks[i].id == packId)) {
                for (var j = 0; j < this.skinPacks[i].skins.Length; j++) {
                    UnlockableSkin skin = this.skinPacks[i].skins[j];
                    if (!skin.IsLocked() && !skin.HasBeenSelectedOnce()) {
                        newUnlocked++;
                    }
                }
            }
        }

        return newUnlocked;
    }

    public int GetSkinPackCount() {
        return this.skinPacks.Length;
    }

    public string GetSkinPackId(int index) {
        return this.skinPacks[index].id;
    }

    public int GetSkinPackIndex(string id) {
        for (var i = 0; i < this.skinPacks.Length; i++) {
            if (this.skinPacks[i].id == id) {
                return i;
            }
        }

        return -1;
    }

    public Vector3 GetSkinPackMenuRotation(string id) {
        return GetSkinPack(id).menuRotation;
    }

    public SkinsMenuPageElement.SkinAnimation GetSkinPackMenuElementAnimation(string id) {
        return GetSkinPack(id).menuElementAnimation;
    }

    public bool SkinsMenuHasAppearAnimation() {
        return this.config.skinsMenuAppearAnimation;
    }

    // Events

    private void OnInit() {
        MessageManager.instance.AskGameObject("SkinsMenu").GetComponent<SkinsMenu>().Populate();
    }

    private void OnEnd() {
        // SetProgress alone does not save unless it unlocks a skin, so this write on the core End
        // event also captures challenge progress.
        Save();
    }

    // Init

    private void InitSkins() {
        // Resets to defaults: each pack's first skin is current, unlocked and seen, all others
        // locked and unseen. Every pack needs a skin, and pack ids must be unique because
        // Dictionary.Add throws on duplicates.
        this.currentSkin = new Dictionary<string, UnlockableSkin>();
        for (var i = 0; i < this.skinPacks.Length; i++) {
            this.currentSkin.Add(this.skinPacks[i].id, this.skinPacks[i].skins[0]);

            // Unlock default skin
            this.skinPacks[i].skins[0].SetLocked(false);
            this.skinPacks[i].skins[0].SetSelectedOnce(true);

            // Lock all other skins
            for (var j = 1; j < this.skinPacks[i].skins.Length; j++) {
                this.skinPacks[i].skins[j].SetLocked(true);
                this.skinPacks[i].skins[j].SetSelectedOnce(false);
            }
        }
    }

    private void InitChallenges() {
        this.challenges = new List<SampleSkinChallenge>();
        for (var i = 0; i < this.skinPacks.Length; i++) {
            for (var j = 0; j < this.skinPacks[i].skins.Length; j++) {
                // Every skin, each pack's first skin included, gets a one-purchase challenge.
                this.challenges.Add(new SampleSkinChallengeBuy(this.skinPacks[i].id, this.skinPacks[i].skins[j].GetId()));
            }
        }
    }

    // Load & save

    private void Load() {
        // Legacy stuff
        LoadLegacyFiles();

        // Legacy files are applied first, so when a modular file also exists its records win; with
        // neither, InitFirstTime writes the defaults out.
        if (!GameSave.Exists(SAVE_FILE_NAME)) {
            InitFirstTime();
        } else {
            // Load
            var save = new GameSave(GameSave.Type.READ, -1);
            save.Load(SAVE_FILE_NAME);

            // Read order mirrors Save exactly: pack count, then per pack its id, current skin id
            // and skin count, then per skin id, locked, seen flag and progress.
            var packCount = save.ReadInt();
            for (var i = 0; i < packCount; i++) {
                var packId = save.ReadString();
                var skinId = save.ReadString();
                // Unconfigured packs are still read so the stream stays aligned; a stale current
                // skin id falls back to the pack's first skin.
                if (this.currentSkin.ContainsKey(packId)) {
                    this.currentSkin[packId] = FindSkin(packId, skinId) ?? GetSkinPack(packId).skins[0];
                }
                var skinCount = save.ReadInt();
                for (var j = 0; j < skinCount; j++) {
                    var id = save.ReadString();
                    var locked = save.ReadBool();
                    var selectedOnce = save.ReadBool();
                    var challengeProgress = save.ReadInt();
                    OnSkinDataRead(packId, id, locked, selectedOnce, challengeProgress);
                }
            }
        }
    }

    private void Save() {
        // The version stamped is 100, the value LoadLegacy compares against to tell this format
        // from older per-pack files.
        var save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION_MODULAR_START);

        save.WriteInt(this.skinPacks.Length);
        for (var i = 0; i < this.skinPacks.Length; i++) {
            SkinPack skinPack = this.skinPacks[i];

            save.WriteString(skinPack.id);
            save.WriteString(this.currentSkin[skinPack.id].GetId());

            var skinCount = skinPack.skins.Count;
            save.WriteInt(skinCount);
            SkinList skins = skinPack.skins;
            for (var j = 0; j < skinCount; j++) {
                // Save skin state
                save.WriteString(skins[j].GetId());
                save.WriteBool(skins[j].IsLocked());
                save.WriteBool(skins[j].HasBeenSelectedOnce());

                // Save challenge state (if any)
                SkinChallenge challenge = FindChallenge(skinPack.id, skins[j].GetId());
                // Skins without a challenge still write 0, so every skin record has the same four
                // fields Load expects.
                save.WriteInt(challenge?.GetProgress() ?? 0);
            }
        }

        save.Save(SAVE_FILE_NAME, false);
    }

    private void InitFirstTime() {
        Save();
    }

    // Getters

    public int GetUnlockedSkinCount() {
        var count = 0;
        for (var i = 0; i < this.skinPacks.Length; i++) {
            for (var j = 0; j < this.skinPacks[i].skins.Count; j++) {
                if (!this.skinPacks[i].skins[j].IsLocked()) {
                    count++;
                }
            }
        }

        return count;
    }

    public int GetLockedSkinCount() {
        var count = 0;
        for (var i = 0; i < this.skinPacks.Length; i++) {
            for (var j = 0; j < this.skinPacks[i].skins.Count; j++) {
                if (this.skinPacks[i].skins[j].IsLocked()) {
                    count++;
                }
            }
        }

        return count;
    }

    // Other

    public void OnSkinAdWatched() {
        Save();
    }

    /// <summary>
    /// Searches only the customSkins array of the pack whose id equals type, never its regular
    /// skins; null when pack or id is missing.
    /// </summary>
    public UnlockableSkin GetCustomSkin(string type, string id) {
        // Search in skin packs
        for (var i = 0; i < this.skinPacks.Length; i++) {
            if (this.skinPacks[i].id == type) {
                // Search in this skin pack
                for (var j = 0; j < this.skinPacks[i].customSkins.Length; j++) {
                    if (this.skinPacks[i].customSkins[j].GetId() == id) {
                        return this.skinPacks[i].customSkins[j];
                    }
                }
            }
        }

        return null;
    }

    public int GetSkinPrice(string pack, int pageIndex) {
        SkinPack skinPack = GetSkinPack(pack);
        // Pages past the price table reuse the last price. Example: prices {100, 200} and page 3
        // give Min(3, 1) = 1, so 200. prices needs an entry.
        var index = Mathf.Min(pageIndex, skinPack.prices.Length - 1);
        return skinPack.prices[index];
    }

    private SkinPack GetSkinPack(string id) {
        for (var i = 0; i < this.skinPacks.Length; i++) {
            if (this.skinPacks[i].id == id) {
                return this.skinPacks[i];
            }
        }
        return null;
    }

    private void LoadLegacyFiles() {
        for (var i = 0; i < this.skinPacks.Length; i++) {
            LoadLegacy(this.skinPacks[i]);
        }
    }

    private void LoadLegacy(SkinPack pack) {
        // Check if legacy save exists
        var legacySaveFile = pack.legacySaveFile;
        // Each pack may name its own legacy file; packs without one on disk are skipped.
        if (!GameSave.Exists(legacySaveFile)) {
            return;
        }

        // Load legacy save file
        var save = new GameSave(GameSave.Type.READ, -1);
        save.Load(legacySaveFile);
        // Only files stamped below 100 are migrated; a file at 100 or more is left untouched and
        // unread.
        if (save.GetVersion() < SAVE_FILE_VERSION_MODULAR_START) {
            Debug.Log("Legacy skin save file found. Version: " + save.GetVersion());
        } else {
            // Not a legacy file
            return;
        }

        // Read legacy save file and migrate format
        if (!this.currentSkin.ContainsKey(pack.id)) {
            this.currentSkin.Add(pack.id, null);
        }

        // Read current skin
        string id = save.ReadString();
        // Legacy layout has no pack header: current skin id, then skin count and the same four
        // fields per skin as the modular format.
        this.currentSkin[pack.id] = FindSkin(pack.id, id) ?? pack.skins[0];

        // Read skins
        var count = save.ReadInt();
        for (var i = 0; i < count; i++) {
            var skinId = save.ReadString();
            var locked = save.ReadBool();
            var selectedOnce = save.ReadBool();
            var challengeProgress = save.ReadInt();

            OnSkinDataRead(pack.id, skinId, locked, selectedOnce, challengeProgress);
        }

        // Deleting the file makes migration run once; the merged state stays in memory until the
        // next Save, which InitFirstTime runs at once when no modular file exists.
        GameSave.Delete(legacySaveFile);
    }

    /// <summary>
    /// Applies one saved record, ignoring unknown ids. Flags are set before progress, so progress 1
    /// on a skin saved locked can unlock it and save through UnlockSkin.
    /// </summary>
    private void OnSkinDataRead(string packId, string skinId, bool locked, bool selectedOnce, int challengeProgress) {
        var skin = FindSkin(packId, skinId);
        if (skin != null) {
            skin.SetLocked(locked);
            skin.SetSelectedOnce(selectedOnce);

            var challenge = FindChallenge(packId, skinId);
            if (challenge != null) {
                challenge.SetProgress(challengeProgress);
            }
        }
    }

    /// <summary>
    /// Skips skins by the id "default", not by position; unlocking also marks skins seen so they do
    /// not count as new, and locking marks them unseen.
    /// </summary>
    private void _SetLockAll(bool locked) {
        for (var i = 0; i < this.skinPacks.Length; i++) {
            foreach (UnlockableSkin skin in this.skinPacks[i].skins) {
                if (skin.GetId() != "default") {
                    skin.SetLocked(locked);
                    skin.SetSelectedOnce(!locked);
                }
            }
        }

        Save();
    }

    /// <summary>
    /// An unknown pack id logs a warning and changes nothing, with no save.
    /// </summary>
    private void _SetLockPack(string packId, bool locked) {
        SkinPack pack = null;
        for (var i = 0; i < this.skinPacks.Length; i++) {
            SkinPack p = this.skinPacks[i];
            if (p.id == packId) {
                pack = p;
                break;
            }
        }

        if (pack == null) {
            Debug.LogWarning($"Skin pack \"{packId}\" not found");
            return;
        }

        foreach (UnlockableSkin skin in pack.skins) {
            if (skin.GetId() != "default") {
                skin.SetLocked(locked);
                skin.SetSelectedOnce(!locked);
            }
        }

        Save();
    }

    /// <summary>
    /// Unlike the pack helpers, this also applies to a skin whose id is "default"; an unknown skin
    /// is ignored silently.
    /// </summary>
    private void _SetLock(string packId, string id, bool locked) {
        UnlockableSkin skin = FindSkin(packId, id);
        if (skin == null) {
            return;
        }

        skin.SetLocked(locked);
        skin.SetSelectedOnce(!locked);

        Save();
    }

    private void InitConsoleCommands() {
        DebugConsole.AddCommand("unlockall", "Unlocks every skin", ConsoleCommands.UnlockAll, "skins");
        DebugConsole.AddCommand<string>("unlockpack", "Unlocks every skin in pack", ConsoleCommands.UnlockPack, "skins");
        DebugConsole.AddCommand<string, string>("unlock", "Unlocks a skin", ConsoleCommands.UnlockSkin, "skins");

        DebugConsole.AddCommand("lockall", "Locks every skin", ConsoleCommands.LockAll, "skins");
        DebugConsole.AddCommand<string>("lockpack", "Locks every skin in pack", ConsoleCommands.LockPack, "skins");
        DebugConsole.AddCommand<string, string>("lock", "Locks a skin", ConsoleCommands.LockSkin, "skins");
    }

    #region headers
    /// <summary>
    /// Internal group of skins
    /// </summary>
    [Serializable]
    public class SkinPack {
        public string id;
        [SerializeField]
        public SkinList skins;
        [SerializeField]
        public UnlockableSkin[] customSkins;
        public int[] prices;
        public Vector3 menuRotation;
        public SkinsMenuPageElement.SkinAnimation menuElementAnimation;

        // Legacy save file
        public string legacySaveFile;
    }

    [Serializable]
    public class SkinList : ReorderableArray<UnlockableSkin> {
    }

    private class ConsoleCommands {

        public static void UnlockAll() {
            instance._SetLockAll(false);
        }

        public static void UnlockPack(string id) {
            instance._SetLockPack(id, false);
        }

        public static void UnlockSkin(string packId, string id) {
            instance._SetLock(packId, id, false);
        }

        public static void LockAll() {
            instance._SetLockAll(true);
        }

        public static void LockPack(string id) {
            instance._SetLockPack(id, true);
        }

        public static void LockSkin(string packId, string id) {
            instance._SetLock(packId, id, true);
        }
    }
    #endregion
}
