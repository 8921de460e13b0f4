/*
 * Assigns the player to a variant of each of up to three A/B tests and keeps those assignments
 * across launches in a save file. Awake validates the configured tests. The loading queue later
 * calls Initialize, which loads or creates the assignments and then reports each new player's
 * groups as GameAnalytics custom dimensions. On a first launch, the core Init event also sends one
 * ABTest custom event per active test. All these steps share the Test instances and the
 * savedValues dictionary, and savedValues exists only after Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

public class AbTest : MonoBehaviour
{
    /// <summary>
    /// One test as configured in the inspector. Init must run before any query, and the queries
    /// that check state return 0, false or null for a test that failed validation.
    /// </summary>
    [Serializable]
    public class Test
    {
        [Serializable]
        public class Value
        {
            public string variant;
            /// <summary>
            /// Weight for this variant. The weights are handed to DRandom.Index in values order, so
            /// the returned index lines up with values.
            /// </summary>
            public int probability;
            /// <summary>
            /// Must be 1 to 20 and unique within the test, so 0 never names a real variant.
            /// </summary>
            public int id;
        }
        public string key;
        public Value[] values;

        /// <summary>
        /// -1 means no default. Any other value is an index into values, which Load uses when a
        /// player's saved variant is missing or no longer exists.
        /// </summary>
        public int defaultIndexForNonParticipants = -1;
        /// <summary>
        /// -1 lets GetRandomVariant draw by probability, and any other value is an index into
        /// values.
        /// </summary>
        public int overrideIndex = -1;

        /// <summary>
        /// Both flags are NonSerialized, so they are recomputed at runtime and never written into
        /// the config asset.
        /// </summary>
        [NonSerialized]
        private bool isActive;
        [NonSerialized]
        private bool isInitialized;

        public void Init()
        {
            // isInitialized is set first so later calls can tell "not yet initialized" apart from
            // "initialized but invalid".
            isInitialized = true;
            isActive = CheckValidity();
        }

        public int GetVariantId(string variant)
        {
            if (!IsInitializedAndActive()) return 0;

            // FirstOrDefault yields 0 when no value matches, and since valid ids start at 1, 0
            // serves as the not-found result.
            int id = values.Where(t => t.variant == variant).Select(t => t.id).FirstOrDefault();
            if (id == 0) DDebug.EditorLogError("Variant id not found!");
            return id;
        }

        public string GetRandomVariant()
        {
            // A valid override index forces that variant for everyone.
            if (overrideIndex != -1) return values[overrideIndex].variant;

            return values[DRandom.Index(GetProbabilities())].variant;
        }

        public string GetDefaultVariant()
        {
            // Only usable when IsDefaultIndexValid is true, because with -1 this index would be
            // out of range, so callers check first.
            return values[defaultIndexForNonParticipants].variant;
        }

        public bool HasVariant(string variant)
        {
            if (!IsInitializedAndActive()) return false;

            return values.Any(t => t.variant == variant);
        }

        public bool IsActive()
        {
            if (!isInitialized)
            {
                DDebug.EditorLogError("Test is not initialized!");
                return false;
            }

            return isActive;
        }

        public bool IsDefaultIndexValid()
        {
            if (!IsInitializedAndActive()) return false;

            // CheckValidity already bounded this field, so any value other than -1 is a usable
            // index.
            return defaultIndexForNonParticipants != -1;
        }

        /// <summary>
        /// for usage in DRandom
        /// </summary>
        private int[] GetProbabilities()
        {
            if (!IsInitializedAndActive()) return null;

            // Copies the weights in values order, so an index picked from this array indexes
            // values directly.
            int[] probabilities = new int[values.Length];

            for (int i = 0; i < probabilities.Length; i++)
            {
                probabilities[i] = values[i].probability;
            }

            return probabilities;
        }

        /// <summary>
        /// Rejects the test on the first problem found. An empty key fails silently, while every
        /// other problem logs an editor error.
        /// </summary>
        private bool CheckValidity()
        {
            if (string.IsNullOrEmpty(key)) return false;

            if (values == null || values.Length == 0)
            {
                DDebug.EditorLogError("Values not defined!");
                return false;
            }

            if (values.Any(t => t.id < 1 || t.id > 20))
            {
                DDebug.EditorLogError("Id must be between 1 and 20!");
                return false;
            }
            
            // Indexed directly by id, so 21 slots cover ids 1 to 20 and slot 0 stays unused. With
            // ids 2, 5, 2 the third value finds slot 2 already set and the test is rejected.
            bool[] ids = new bool[21];
            for (int i = 0; i < values.Length; i++)
            {
                if (ids[values[i].id])
                {
                    DDebug.EditorLogError("Same id is not allowed!");
                    return false;
                }

                ids[values[i].id] = true;
            }

            // -1 is allowed as the "not set" marker, so with three values the accepted range is -1
            // to 2.
            if (defaultIndexForNonParticipants < -1 || defaultIndexForNonParticipants >= values.Length)
            {
                DDebug.EditorLogError("Default index is not valid!");
                return false;
            }

            if(overrideIndex < -1 || overrideIndex >= values.Length)
            {
                DDebug.EditorLogError("Override index is not valid!");
                return false;
            }

            if (values.Any(t => string.IsNullOrEmpty(t.variant)))
            {
                DDebug.EditorLogError("Variant must not be empty!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shared guard for the public queries: it logs an editor error and returns false in both
        /// the uninitialized and the invalid case.
        /// </summary>
        private bool IsInitializedAndActive()
        {
            if (!isInitialized)
            {
                DDebug.EditorLogError("Test is not initialized!");
                return false;
            }

            if (!isActive)
            {
                DDebug.EditorLogError("Test is not initialized!");
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// One stored assignment. newUser is true only when the variant was drawn on a fresh install,
    /// and only such entries get GA custom dimensions in Init.
    /// </summary>
    private class SavedValue
    {
        public string variant;
        public bool newUser;

        public SavedValue(string variant, bool newUser)
        {
            this.variant = variant;
            this.newUser = newUser;
        }
    }

    public static AbTest instance;

    private const int SAVE_FILE_VERSION = 1;
    private const string SAVE_FILE_NAME = "test.bin";

    /// <summary>
    /// Set at the start of Initialize, before the save file is read.
    /// </summary>
    public static bool initialized;

    [SerializeField]
    private AbTestConfig config;

    /// <summary>
    /// Maps each test key to its stored assignment. Load or InitFirstTime fills it, and Save writes
    /// it back.
    /// </summary>
    private Dictionary<string, SavedValue> savedValues;
    private Test[] tests;

    /// <summary>
    /// Static, so the first-launch ABTest events are sent at most once per app run.
    /// </summary>
    private static bool initializedFirstTime;

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);

        // Each test's array position (0 to 2) decides which GA custom dimension it uses in Init
        // and the index prefix it gets in OnInit.
        tests = new Test[] { config.Test1, config.Test2, config.Test3 };
        for (int i = 0; i < tests.Length; i++)
        {
            // Validity is computed once here, and edits made to the config during play are not
            // rechecked.
            tests[i].Init();
        }
    }

    private void Start()
    {
        // Initialize runs from the resource loading queue, while OnInit waits for the core Init
        // event.
        ResourceManager.instance.AddToLoadingQueue(Initialize, GetType());
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
    }

    public void Initialize()
    {
        initialized = true;
        // Load must run before Init because Init reads savedValues.
        Load();
        Init();
    }

    /// <summary>
    /// Reports each active test's group to GameAnalytics, but only for assignments flagged as new
    /// users. Entries that are missing or whose variant left the config are logged and skipped.
    /// </summary>
    private void Init()
    {
        for (int i = 0; i < tests.Length; i++)
        {
            if (!tests[i].IsActive()) continue;

            string key = tests[i].key;

            if (!savedValues.ContainsKey(key))
            {
                DDebug.EditorLogError("Test is not Initialized!");
                continue;
            }

            string variant = savedValues[key].variant;

            if (!tests[i].HasVariant(variant))
            {
                DDebug.EditorLogError("Variant is not Reinitialized!");
                continue;
            }

            if (savedValues[key].newUser)
            {
                int variantId = tests[i].GetVariantId(variant);

                // Test position picks the dimension: the first test uses dimension 01, the second
                // 02 and the third 03. A variant with id 4 is sent as Group_04.
                switch (i)
                {
                    case 0:
                        GameAnalyticsSDK.GameAnalytics.SetCustomDimension01(GetGroupName(variantId));
                        break;
                    case 1:
                        GameAnalyticsSDK.GameAnalytics.SetCustomDimension02(GetGroupName(variantId));
                        break;
                    case 2:
                        GameAnalyticsSDK.GameAnalytics.SetCustomDimension03(GetGroupName(variantId));
                        break;
                    default:
                        DDebug.EditorLogError("GA has only 3 custom dimensions!");
                        break;
                }
            }
        }
    }

    private void OnInit()
    {
        // True only when InitFirstTime assigned at least one active test.
        if (initializedFirstTime)
        {
            for (int i = 0; i < tests.Length; i++)
            {
                if (!tests[i].IsActive()) continue;

                string key = tests[i].key;
                string variant = savedValues[key].variant;
                int variantId = tests[i].GetVariantId(variant);

                // Both the event name and the value carry zero-padded prefixes. For the second
                // test with key "color" and variant "red" of id 3, this sends "01_color" and
                // "03_red".
                Analytics.SendCustomEvent("ABTest", i.ToString("D2") + "_" + key, variantId.ToString("D2") + "_" + variant);
            }

            // Cleared after sending, so a later core Init event does not repeat the report.
            initializedFirstTime = false;
        }
    }

    /// <summary>
    /// Returns null when the key has no stored assignment, for example the key of an inactive test.
    /// </summary>
    public string GetVariant(string key)
    {
        if (savedValues.ContainsKey(key))
        {
            return savedValues[key].variant;
        }

        return null;
    }

    private void Load()
    {
        // No save file means a fresh install, so every active test is drawn anew and flagged as a
        // new user.
        if (!GameSave.Exists(SAVE_FILE_NAME))
        {
            InitFirstTime();
            return;
        }

        GameSave save = new GameSave(GameSave.Type.READ);
        save.Load(SAVE_FILE_NAME);

        int version = save.GetVersion();

        if (version < 1) save.ReadString(); //used to be a string field

        // After the header comes an int count, then for each entry a key string, a variant string
        // and, from version 1 on, a newUser bool.
        int length = save.ReadInt();
        savedValues = new Dictionary<string, SavedValue>();

        for (int i = 0; i < length; i++)
        {
            string key = save.ReadString();
            string variant = save.ReadString();
            // The && keeps ReadBool from running on files below version 1, which have no bool, so
            // the stream stays aligned. Such entries count as not new.
            bool newUser = version >= 1 && save.ReadBool();

            savedValues[key] = new SavedValue(variant, newUser);
        }

        bool wasChange = false;

        for (int i = 0; i < tests.Length; i++)
        {
            if (!tests[i].IsActive()) continue;

            // An entry is replaced when the test has no stored key or when the stored variant has
            // been removed from the config.
            if (!savedValues.ContainsKey(tests[i].key) || !tests[i].HasVariant(savedValues[tests[i].key].variant))
            {
                if (tests[i].IsDefaultIndexValid())
                {
                    // Returning players get the configured default variant when one is set,
                    // otherwise a random one. newUser stays false, so Init sets no GA dimension
                    // for them.
                    savedValues[tests[i].key] = new SavedValue(tests[i].GetDefaultVariant(), false);
                }
                else
                {
                    savedValues[tests[i].key] = new SavedValue(tests[i].GetRandomVariant(), false);
                }
                wasChange = true;
            }
        }

        // The file is rewritten only when an assignment changed. Entries for keys no longer
        // configured stay in the dictionary and are written back unchanged.
        if (wasChange)
        {
            Save();
        }
    }

    private void InitFirstTime()
    {
        savedValues = new Dictionary<string, SavedValue>();

        for (int i = 0; i < tests.Length; i++)
        {
            if (!tests[i].IsActive()) continue;

            // Each active test gets a random or overridden variant, flagged as a new user.
            savedValues[tests[i].key] = new SavedValue(tests[i].GetRandomVariant(), true);
            initializedFirstTime = true;
        }

        // Saved even when no test is active, which writes a count of 0 so the next launch takes
        // the Load path.
        Save();
    }

    private void Save()
    {
        // Writes SAVE_FILE_VERSION so that Load reads the newUser bool back.
        GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);

        string[] keys = savedValues.Keys.ToArray();
        save.WriteInt(keys.Length);

        for (int i = 0; i < keys.Length; i++)
        {
            save.WriteString(keys[i]);
            save.WriteString(savedValues[keys[i]].variant);
            save.WriteBool(savedValues[keys[i]].newUser);
        }

        save.Save(SAVE_FILE_NAME);
    }

    /// <summary>
    /// Formats the GA dimension value with a two-digit id, so id 7 gives "Group_07".
    /// </summary>
    private static string GetGroupName(int id)
    {
        return "Group_" + id.ToString("D2");
    }
}
