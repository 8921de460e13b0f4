/*
 * Builds each level and tracks the characters in it. LoadLevel replaces the previous level root,
 * loads the map chosen by level type and number from Resources and spawns the bridge contents. It
 * then starts BakeSurface, which waits several fixed updates before baking the NavMesh, placing
 * the player and non-players on shuffled spawn points with their colors, and initializing the
 * stages with at most one key. On Start it records whether the level is a bonus level and sets the
 * collectible stack height; on other levels it also spawns a power-up on the player's stage every
 * five seconds. Win and fail end the level by aiming the camera at the leading character.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Utils;

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator instance;

    public PlayerCharacter Player { get; private set; }
    public List<NonPlayerCharacter> NonPlayers { get; private set; }

    public LevelStage[] LevelStages { get; private set; }
    public float CollectibleHeight { get; private set; }

    private GameObject level;
    private NavMeshSurface surface;
    private bool wasBonus;

    [SerializeField]
    private GameObject skinStickmanPrefab;
    private GameObject skinStickman;

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Start()
    {
        EventManager.instance.AddListener<Events.Progression.LoadLevel>(this, OnLoadLevel);
        EventManager.instance.AddListener<Events.Progression.Win>(this, OnWin);
        EventManager.instance.AddListener<Events.Progression.Fail>(this, OnFail);

        EventManager.instance.AddListener<Events.Skins.SkinChanged>(this, OnSkinChanged);
        EventManager.instance.AddListener<Events.Skins.SkinPreviewEnd>(this, OnSkinPreviewEnd);

        EventManager.instance.AddListener<Events.Progression.Start>(this, OnPlay);
        EventManager.instance.AddListener<Events.Progression.SkipLevel>(this, OnSkip);

        // The extra delay equals twelve fixed timesteps, for example 0.24 s with a 0.02 s fixed
        // step.
        SceneTransitionManager.instance.SetExtraSceneLoadDelay((3f + 9f) * Time.fixedDeltaTime);
    }

    private void OnSkip()
    {
        Podium podium = level.GetComponentInChildren<Podium>();

        // The player is placed on the first podium rank, shifted by the podium's zOffset along
        // world forward, before the win is raised.
        Player.Rank(1, podium.ranks[0].position + podium.zOffset * Vector3.forward);

        EventManager.instance.Call(new Events.Progression.Win(100, false, 0));
    }

    private void OnPlay()
    {
        // OnEnd reads this cached value rather than asking LevelManager again.
        wasBonus = LevelManager.instance.IsBonusLevel();

        if (wasBonus)
        {
            CollectibleHeight = 0.435f;
            return;
        }

        // Stack height is the height of the first stage's Block bounds plus 0.05; for example, a
        // block 0.4 tall gives 0.45.
        CollectibleHeight = DMath.GetBounds(LevelStages[0].GetComponentInChildren<Block>().gameObject).size.y + 0.05f;

        StartCoroutine(GeneratePowerUps());
    }

    private IEnumerator GeneratePowerUps()
    {
        // Runs until StopAllCoroutines in OnEnd. Once the player's stage index is past the last
        // stage, it idles one frame at a time instead of indexing out of range.
        while (true)
        {
            if (Player.currentStage >= LevelStages.Length)
            {
                yield return null;
                continue;
            }

            LevelStages[Player.currentStage].GeneratePowerUp();

            // The wait uses real time, so the five-second interval ignores Time.timeScale.
            yield return new WaitForSecondsRealtime(5);
        }
    }

    private void OnSkinChanged(Events.Skins.SkinChanged data)
    {
        // Only block skins change the stack height; other skin types are ignored.
        if (data.type == "block")
        {
            CollectibleHeight = DMath.GetBounds(data.skin.GetPrefab()).size.y + 0.05f;
        }
    }

    private void OnSkinPreviewEnd()
    {
        if (LevelManager.instance.IsBonusLevel())
        {
            CollectibleHeight = 0.435f;
            return;
        }

        CollectibleHeight = DMath.GetBounds(LevelStages[0].GetComponentInChildren<Block>().gameObject).size.y + 0.05f;
        // After recomputing the height the same way OnPlay does, the player is told to reapply it
        // through SetBlocksHeight.
        Player.SetBlocksHeight();
    }

    private void OnFail()
    {
        // When the player itself has failed, OnEnd is skipped and the camera is not refocused.
        if (Player.failed)
        {
            return;
        }

        OnEnd(false);
    }

    private void OnWin()
    {
        // Bonus-level wins skip OnEnd here, and OnEnd also returns early when wasBonus is set.
        if (LevelManager.instance.IsBonusLevel())
        {
            return;
        }

        OnEnd(true);
    }

    public List<Character> GetAllCharacters()
    {
        List<Character> result = new List<Character>();

        result.Add(Player);
        result.AddRange(NonPlayers);

        return result;
    }

    void OnEnd(bool win)
    {
        if (wasBonus)
        {
            return;
        }

        // This stops GeneratePowerUps together with every other coroutine on this component,
        // including BakeSurface if it is still running.
        StopAllCoroutines();

        // sort them leaderboard style
        List<Character> result = GetAllCharacters()
            .OrderByDescending(x => x.currentStage).ThenByDescending(x => x.transform.position.z)
            .ToList();

        // remove the failed to end
        for (int i = result.Count - 1; i >= 0; i--)
        {
            // Removal runs backwards so the remaining indices stay valid. This leaves result[0] as
            // the non-failed character with the highest stage, ties broken by the largest z.
            if (result[i].failed)
            {
                result.RemoveAt(i);
            }
        }

        // set the focus on the camera
        Camera.main.GetComponent<CameraController>().SetTarget(result[0].transform, false);
    }

    public void RankExceptPlayer()
    {
        List<Character> result = new List<Character>(NonPlayers)
            .OrderByDescending(x => x.currentStage).ThenByDescending(x => x.transform.position.z)
            .ToList();

        // remove the failed to end
        for (int i = result.Count - 1; i >= 0; i--)
        {
            if (result[i].failed)
            {
                result.RemoveAt(i);
            }
        }

        Podium podium = level.GetComponentInChildren<Podium>();
        podium.ShowConfetti();
    }

    private void OnLoadLevel(Events.Progression.LoadLevel data)
    {
        LevelManager.LevelType type = data.levelType;
        int number = data.levelNumber;
        
        // The old level root is destroyed, so only one level hierarchy exists at a time. The skin
        // stickman is not parented under it, so it is created once and survives reloads.
        if (level)
        {
            DGameObject.DestroySafe(level);
        }

        if (skinStickman == null)
        {
            skinStickman = Instantiate(skinStickmanPrefab, new Vector3(1000, 9.25f, 0), Quaternion.Euler(0, 20, 0));
        }

        level = new GameObject("Level");

        string mapPath = "";
            
        // For example, COMMON type with number 3 loads MapsNew/Map3, and BONUS with number 2 loads
        // Maps/Bonus2.
        switch (type)
        {
            case LevelManager.LevelType.COMMON:
                // Normal, bonus and challenge maps load from different Resources folders.
                mapPath = $"MapsNew/Map{number}";
                break;
            case LevelManager.LevelType.BONUS:
                mapPath = $"Maps/Bonus{number}";
                break;
            case LevelManager.LevelType.CHALLENGE:
                mapPath = $"Maps/Challenge{number}";
                break;
        }

        GameObject map = Instantiate(Resources.Load<GameObject>(mapPath), Vector3.zero,  Quaternion.identity);
        map.transform.SetParent(level.transform);

        surface = map.GetComponent<NavMeshSurface>();
        // Stages come back in hierarchy order. Index 0 is the stage BakeSurface later uses for
        // spawn places, colors and the power-up height.
        LevelStages = map.GetComponentsInChildren<LevelStage>();

        // Spawn the stuff onto the pieces back, because awake isnt called if the object isnt visible
        // its faster to disable them on map generation as a custom prefab, then to deactivate it at runtime if its a starting piece
        for (int i = 0; i < LevelStages.Length; i++)
        {
            foreach (CraftableBridge bridge in LevelStages[i].GetComponentsInChildren<CraftableBridge>())
            {
                bridge.Spawn();
            }
        }

        // Player and NonPlayers are only assigned when this coroutine reaches its spawn step,
        // several fixed updates later.
        StartCoroutine(BakeSurface());
    }

    System.Collections.IEnumerator BakeSurface()
    {
        // Wait one physics update to move the objects in place
        yield return new WaitForFixedUpdate();

        // Set the indicator to the objects current angle
        for (int i = 0; i < LevelStages.Length; i++)
        {
            foreach (CraftableBridge bridge in LevelStages[i].GetComponentsInChildren<CraftableBridge>())
            {
                bridge.SetPiecesAngle();
            }
        }

        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();

        // Generate a list with the number of collectible colors to spawn them as shuffled
        List<Color> playerColors = new List<Color>();
        // playerColors[i] pairs with playerIndexes[i]: entry 0 is the player's skin color and the
        // rest are random. The indexes are spawn child numbers that are shuffled later; for
        // example, inputCraftablesCount 4 gives indexes 0 to 3.
        List<int> playerIndexes = new List<int>();

        playerColors.Add(CharacterColorManager.instance.GetPlayerSkinColor());
        playerIndexes.Add(0);

        for (int i = 1; i < LevelStages[0].inputCraftablesCount; i++)
        {
            playerColors.Add(CharacterColorManager.instance.GetRandomColor());
            playerIndexes.Add(i);
        }

        // Bakes the map's surface, and separately the CraftSurface child's own NavMeshSurface when
        // that child exists.
        surface.BuildNavMesh();

        if (surface.transform.Find("CraftSurface"))
        {
            surface.transform.Find("CraftSurface").GetComponent<NavMeshSurface>().BuildNavMesh();
        }

        yield return new WaitForFixedUpdate();

        for (int i = 0; i < LevelStages.Length; i++)
        {
            foreach (CraftableBridge bridge in LevelStages[i].GetComponentsInChildren<CraftableBridge>())
            {
                // The pieces are hidden only after both bakes, so those bakes ran with the pieces
                // as they stood.
                bridge.MakeCraftPiecesInvisible();
            }
        }

        // Only the indexes are shuffled, not the colors, so the player keeps color entry 0 while
        // its spawn point becomes random.
        DRandom.Shuffle(playerIndexes);

        Transform spawnPlacesParent = LevelStages[0].transform.Find("SpawnPlaces");
        NonPlayers = new List<NonPlayerCharacter>();

        GameObject player = LevelPool.instance.GetPlayer(level.transform);

        Player = player.GetComponent<PlayerCharacter>();
        player.transform.position = spawnPlacesParent.GetChild(playerIndexes[0]).position;
        player.transform.rotation = spawnPlacesParent.GetChild(playerIndexes[0]).rotation;
        Player.SetColor(playerColors[0]);

        // There is one non-player per extra spawn child. Because i indexes playerIndexes and
        // playerColors, the spawn child count must not exceed the first stage's
        // inputCraftablesCount.
        for (int i = 1; i < spawnPlacesParent.childCount; i++)
        {
            GameObject nonPlayer = LevelPool.instance.GetNonPlayer(level.transform);

            NonPlayers.Add(nonPlayer.GetComponent<NonPlayerCharacter>());

            nonPlayer.transform.position = spawnPlacesParent.GetChild(playerIndexes[i]).position;
            nonPlayer.transform.rotation = spawnPlacesParent.GetChild(playerIndexes[i]).rotation;

            DCollection.Last(NonPlayers).SetColor(playerColors[i]);
        }

        // generate the key

        int keyIndex = -1;

        // keyIndex stays -1 when no key is available, so no stage matches i == keyIndex below.
        if (ChestRoomManager.instance.IsKeyAvailable())
        {
            keyIndex = Random.Range(0, LevelStages.Length); 
        }

        for (int i = 0; i < LevelStages.Length; i++)
        {
            LevelStages[i].Init(i == keyIndex);
        }

        // Only the first stage has its collectibles colored here.
        LevelStages[0].ShowColors(playerColors);

        Camera.main.GetComponent<CameraController>().SetTarget(Player.transform, true);

        // The islands are moved 15 units along z past the first bridge, but only when the first
        // stage sits below y 10.
        if (LevelStages[0].transform.position.y < 10)
        {
            EnvironmentController.instance.SetIslandsZ(LevelStages[0].Bridges[0].transform.position.z + 15);
        }
    }

    public int GetPlayerProgress()
    {
        // Uses integer math: stage 2 of 5 gives 200 / 5 = 40. Results truncate and reach 100 once
        // currentStage equals the stage count.
        return 100 * Player.currentStage / LevelStages.Length;
    }
}
