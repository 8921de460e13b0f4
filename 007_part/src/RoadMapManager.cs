/*
 * Picks a colour theme ("world") for the game scene and applies it, and pools world decorations
 * and road-map chunks. Start reads the worlds, materials and chunk prefab from config and queues
 * Initialize with the resource loader. Initialize subscribes OnInit, which chooses the world;
 * SetWorldColors then pushes that world's colours to the main camera, the listed shared materials
 * and every ColoredUiElement under Canvas. The pool override makes one hidden copy of each
 * decoration prefab and pools clones of it. Debug commands store a world index in
 * overrideWorldIndex and restart the game scene.
 */
using System;
using UnityEngine;
using Malee.List;

public class RoadMapManager : ObjectPool
{
    [Serializable]
    public class World
    {
        public string name;
        public Color uiColor;
        public Color backgroundColor;
        public Color roadMapBackgroundColor;
        public GameObject decorationPrefab;
        public Color[] extraColors;
        /// <summary>
        /// A hidden instance made in _InitPoolForWorld, not the asset itself; it is the key passed
        /// to the pool.
        /// </summary>
        private GameObject fixedDecorationPrefab;

        public GameObject GetFixedDecorationPrefab() => fixedDecorationPrefab;
        public void SetFixedDecorationPrefab(GameObject prefab) => fixedDecorationPrefab = prefab;
    }

    [Serializable]
    public class BackgroundMaterialInfo
    {
        public Material material;
        /// <summary>
        /// Multiplies the world's background colour for this material.
        /// </summary>
        public float brightness = 1f;
    }

    [Serializable]
    public class ExtraMaterialInfo
    {
        public Material material;
        /// <summary>
        /// Selects the entry of the current world's extraColors that this material takes.
        /// </summary>
        public int index;
        public float brightness = 1f;
    }

    [Serializable]
    public class WorldList : ReorderableArray<World> { }


    public static RoadMapManager instance;

    [SerializeField] private RoadMapConfig config;
    private WorldList worlds;
    private World bonusWorld;
    private World challengeWorld;
    private World editorWorld;
    private World currentWorld;
    private BackgroundMaterialInfo[] backgroundMaterials;
    private ExtraMaterialInfo[] extraMaterials;
    private const int LEVELS_PER_WORLD = 10;
    private const float BLOCK_COLOR_VARIATION = 0.2f;
    private int overrideWorldIndex = -1;
    private int currentWorldIndex;

    private const int DECORATION_POOL_SIZE = 25;
    private const int CHUNK_POOL_SIZE = 5;
    private GameObject roadMapChunkPrefab;

    private void Awake()
    {
        Singleton.Singleton.SetInstance<RoadMapManager>(this, ref instance);
    }

    protected override void Start()
    {
        // Initialize waits in the loading queue, while config data is copied at once.
        ResourceManager.instance.AddToLoadingQueue(Initialize, GetType().ToString());
        InitFromConfig();

        EventManager.instance.AddListener<PaletteChanged>(this, OnPaletteChanged);

        base.Start();
    }

    private void OnPaletteChanged()
    {
        // Reapplies the already chosen world's colours without choosing a world again.
        SetWorldColors();
    }

    private void Initialize()
    {

        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);

        InitConsoleCommands();
    }

    public bool DoesCurrentWorldHaveDecoration()
    {
        return currentWorld.decorationPrefab != null;
    }

    public GameObject GetCurrentWorldDecorationInstance()
    {
        // The pool key is the hidden copy, which was stored inactive, so a returned clone may
        // still be inactive and is switched on here.
        GameObject decoration = GetObject(currentWorld.GetFixedDecorationPrefab(), null);
        if (!decoration.activeSelf)
        {
            decoration.SetActive(true);
        }
        return decoration;
    }

    public GameObject GetChunkInstance()
    {
        return GetObject(roadMapChunkPrefab, null);
    }

    public World GetWorld(int levelNumber)
    {
        return worlds[GetRepeatableWorldIndex(levelNumber)];
    }

    public World GetCurrentWorld()
    {
        return currentWorld;
    }



    private void OnInit()
    {
        // Precedence is challenge, then editor (only when no override is set), then bonus, and
        // otherwise the world chosen from the level number or the override.
        if (MessageManager.instance.AskBool("IsChallengeLevel"))
        {
            currentWorld = challengeWorld;
            SetWorldColors();
        }
        else if (Application.isEditor && overrideWorldIndex == -1)
        {
            currentWorld = editorWorld;
            SetWorldColors();
        }
        else if (MessageManager.instance.AskBool("IsBonusLevel"))
        {
            currentWorld = bonusWorld;
            SetWorldColors();
        }
        else
        {
            SetAppropriateWorld();
        }
    }

    private void InitFromConfig()
    {
        overrideWorldIndex = config.GetOverrideWorldIndex();
        overrideWorldIndex = -1;
        worlds = config.GetWorlds();
        bonusWorld = config.GetBonusWorld();
        challengeWorld = config.GetChallengeWorld();
        editorWorld = config.GetEditorWorld();
        backgroundMaterials = config.GetBackgroundMaterialInfos();
        extraMaterials = config.GetExtraMaterialInfos();
        roadMapChunkPrefab = config.GetRoadMapChunkPrefab();
    }

    private void SetAppropriateWorld()
    {
        // The override is used directly as the index into worlds.
        if (overrideWorldIndex != -1)
        {
            currentWorld = worlds[overrideWorldIndex];
            currentWorldIndex = overrideWorldIndex;
        }
        else
        {
            currentWorldIndex = GetAppropriateWorldIndex();
            currentWorld = worlds[currentWorldIndex];
        }

        SetWorldColors();
    }

    private void SetWorldColors()
    {
        Camera.main.backgroundColor = currentWorld.backgroundColor;

        SetMaterialProperties();
        SetUiObjectColors();
    }

    private void SetMaterialProperties()
    {
        for (int i = 0; i < backgroundMaterials.Length; i++)
        {
            // Unity's Color times float scales all four channels, so a brightness of 0.5 halves
            // both colour and alpha.
            backgroundMaterials[i].material.color = currentWorld.backgroundColor * backgroundMaterials[i].brightness;
        }

        if (extraMaterials != null)
        {
            for (int i = 0; i < extraMaterials.Length; i++)
            {
                extraMaterials[i].material.color = currentWorld.extraColors[extraMaterials[i].index] * extraMaterials[i].brightness;
            }
        }
    }

    private void SetUiObjectColors()
    {
        // Passing true includes inactive elements, so hidden UI picks up the colour too.
        var uiElements = GameObject.Find("Canvas").transform.GetComponentsInChildren<ColoredUiElement>(true);

        foreach (ColoredUiElement uiElement in uiElements)
        {
            uiElement.SetColor(currentWorld.uiColor);
        }
    }

    private int GetAppropriateWorldIndex()
    {
        return GetRepeatableWorldIndex(GetLevelNumber());
    }

    private int GetRepeatableWorldIndex(int levelNumber)
    {
        // Levels 1 to 10 map to world 0 and 11 to 20 to world 1. Level 25 gives index 24, and 24 /
        // 10 = 2 selects world 2. The modulo wraps, so with three worlds level 31 returns to world
        // 0.
        int index = levelNumber - 1;

        // A bonus level on a world's first number counts as part of the previous world: level 21
        // becomes index 19 and stays in world 1. For level 1, -1 / 10 is 0 in C#, so the result is
        // still world 0.
        if (index % LEVELS_PER_WORLD == 0 && MessageManager.instance.AskBool("IsBonusLevel"))
        {
            index--;
        }

        return (index / LEVELS_PER_WORLD) % worlds.Length;
    }

    protected override void Init()
    {
        for (int i = 0; i < worlds.Length; i++)
        {
            _InitPoolForWorld(worlds[i]);
        }

        _InitPoolForWorld(bonusWorld);
        _InitPoolForWorld(challengeWorld);
        _InitPoolForWorld(editorWorld);

        // Worlds without a decoration prefab are skipped, but the chunk pool is always created.
        InitPoolForPrefab(roadMapChunkPrefab, CHUNK_POOL_SIZE);
    }

    public void _InitPoolForWorld(World world)
    {
        // Don't init pool if there's no decoration prefab
        if (world.decorationPrefab == null) return;

        // Parented to the manager and deactivated, so the template stays hidden while the pool
        // clones it.
        GameObject decoration = Instantiate(world.decorationPrefab, transform);
        decoration.gameObject.SetActive(false);
        world.SetFixedDecorationPrefab(decoration);

        InitPoolForPrefab(world.GetFixedDecorationPrefab(), DECORATION_POOL_SIZE);
    }

    private void InitConsoleCommands()
    {
        DebugConsole.AddCommand<int>("environment", "Sets the current environment", ConsoleCommands.SetEnvironment, "roadmap");
        DebugConsole.AddCommand<int>("env", "Sets the current environment", ConsoleCommands.SetEnvironment, "roadmap");
        DebugConsole.AddCommand("previousenv", "Loads previous environment", ConsoleCommands.PreviousEnvironment, "roadmap");
        DebugConsole.AddCommand("nextenv", "Loads next environment", ConsoleCommands.NextEnvironment, "roadmap");
        DebugShortcuts.Add(KeyCode.Semicolon, "previousenv");
        DebugShortcuts.Add(KeyCode.Quote, "nextenv");
    }

    private class ConsoleCommands
    {
        public static void SetEnvironment(int index)
        {
            // If the scene is still loading, return
            if (SceneTransitionManager.instance.GetSceneLoadProgress() < 1f)
            {
                // Commands are ignored until the scene has fully loaded.
                return;
            }

            // The index is stored as given, and SetAppropriateWorld uses it directly on the next
            // world choice.
            instance.overrideWorldIndex = index;
            SceneTransitionManager.instance.RestartGameScene();
        }

        public static void PreviousEnvironment()
        {
            instance._PreviousEnvironmentShortcut();
        }

        public static void NextEnvironment()
        {
            instance._NextEnvironmentShortcut();
        }
    }

    private void _PreviousEnvironmentShortcut()
    {
        // Without an override, cycling starts from the world currently shown.
        if (overrideWorldIndex == -1)
            overrideWorldIndex = currentWorldIndex;

        overrideWorldIndex--;
        // Wraps to the last world; with four worlds, stepping back from 0 gives 3.
        if (overrideWorldIndex < 0)
        {
            overrideWorldIndex = worlds.Count - 1;
        }

        SceneTransitionManager.instance.RestartGameScene();
    }

    private void _NextEnvironmentShortcut()
    {
        if (overrideWorldIndex == -1)
            overrideWorldIndex = currentWorldIndex;

        overrideWorldIndex++;
        // Wraps past the last world back to world 0.
        if (overrideWorldIndex >= worlds.Count)
        {
            overrideWorldIndex = 0;
        }

        SceneTransitionManager.instance.RestartGameScene();
    }


    // Custom helper functions

    private static int GetLevelNumber()
    {
        // The level number comes from the message system's "CommonLevel" query and feeds
        // GetRepeatableWorldIndex.
        return MessageManager.instance.AskInt("CommonLevel");
    }
}
