/*
 * Fills one stage with collectible bricks and chooses bridges for characters. Init scans a grid
 * over the SpawnArea corner markers and places a brick wherever ground lies under both sides of a
 * point and no decoration, dummy or NotCollectiblePlace is near. It can swap one brick for a key,
 * spawns decorations and a dummy, and builds a shuffled list giving each brick a color slot.
 * ShowColors colors bricks by slot, so Init must run before it, and the bridge and power-up
 * methods work on what Init gathered.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LevelStage : MonoBehaviour
{
    /// <summary>
    /// The number of color slots. Bricks are split evenly among the slots, and ShowColors rejects
    /// more colors than this.
    /// </summary>
    public int inputCraftablesCount;
    public int outputCraftablesCount;

    public CraftableBridge[] Bridges { get; private set; }

    /// <summary>
    /// collectibleColorIndexes[j] is the slot of collectibles[j]; the two lists line up by index.
    /// </summary>
    private List<int> collectibleColorIndexes;
    private List<Color> playerColors;
    private List<Collectible> collectibles;
    public GameObject collectiblesParent;

    public void Init(bool hasKey = false)
    {
        collectiblesParent = new GameObject("Collectibles");
        collectiblesParent.transform.SetParent(transform);

        // The area's first child holds corner markers: child 0 gives the left x, top z and the
        // height, child 1 the right x, and child 2 the far z.
        Transform spawnArea = GetComponentInChildren<SpawnArea>().transform.GetChild(0);

        float leftX = spawnArea.GetChild(0).position.x;
        float rightX = spawnArea.GetChild(1).position.x;

        float topZ = spawnArea.GetChild(0).position.z;
        float downZ = spawnArea.GetChild(2).position.z;
    
        float y = spawnArea.GetChild(0).position.y;

        List<int> colorIndexes = new List<int>();

        for (int i = 0; i < inputCraftablesCount; i++)
        {
            colorIndexes.Add(i);
        }

        playerColors = new List<Color>();
        collectibles = new List<Collectible>();

        int num = 0;

        Transform decorationParent = transform.Find("DecorationPlaces");
        Transform dummyPosition = transform.Find("DummyPlace");

        // Points step by 2 units, so x from -4 to 4 gives five columns. A point is kept only if
        // ground lies 0.5 units to each side of it.
        for (float x = leftX; x <= rightX; x += 2f)
        {
            for (float z = topZ; z <= downZ; z += 2f)
            {
                Vector3 pos = new Vector3(x, y, z);


                // check if it has the ground bellow him
                if (Physics.CheckSphere(pos - 0.5f * Vector3.right, 0.05f, 1 << LayerMask.NameToLayer("Ground"))
                    && Physics.CheckSphere(pos + 0.5f * Vector3.right, 0.05f, 1 << LayerMask.NameToLayer("Ground")))
                {
                    bool decorationFlag = false;

                    // A grid point within 2 units of any decoration place (when the world has
                    // decorations) or of the dummy place gets no brick.
                    if (decorationParent && RoadMapManager.instance.DoesCurrentWorldHaveDecoration())
                    {
                        for (int i = 0; i < decorationParent.childCount; i++)
                        {
                            Transform decoration = decorationParent.GetChild(i);

                            if (Vector3.Distance(pos, decoration.position) < 2f)
                            {
                                decorationFlag = true;
                            }
                        }
                    }

                    if (dummyPosition)
                    {
                        if (Vector3.Distance(pos, dummyPosition.position) < 2f)
                        {
                            decorationFlag = true;
                        }
                    }

                    if (!decorationFlag)
                    {
                        // check if there is not a NotCollectiblePlace
                        Collider[] overlapResult = Physics.OverlapSphere(pos, 0.05f, 1 << LayerMask.NameToLayer("Ground"));

                        // A point overlapping any Ground collider that has a NotCollectiblePlace
                        // is skipped.
                        bool notCollectibleFlag = false;

                        foreach (Collider collider in overlapResult)
                        {
                            if (collider.GetComponent<NotCollectiblePlace>())
                            {
                                notCollectibleFlag = true;
                            }
                        }

                        if (!notCollectibleFlag)
                        {
                            GameObject collectible = LevelPool.instance.GetCollectibleBrick(collectiblesParent.transform);
                            collectible.transform.position = pos;
                            collectible.GetComponent<Collectible>().Init(this);
                            collectibles.Add(collectible.GetComponent<Collectible>());

                            num++;
                        }
                    }
                }
            }
        }

        // if hasKey select random place for it and delete a collectible on that place
        if (hasKey)
        {
            // Assumes at least one brick exists. The chosen brick is deactivated and removed, so
            // the key takes its spot and the brick count drops by one.
            int randomIndex = UnityEngine.Random.Range(0, collectibles.Count);

            Vector3 keyPos = collectibles[randomIndex].transform.position;
            collectibles[randomIndex].gameObject.SetActive(false);
            collectibles.RemoveAt(randomIndex);

            GameObject key = LevelPool.instance.GetKey(transform);
            key.transform.position = keyPos;
            key.transform.localScale = 2 * Vector3.one;
        }

        if (decorationParent && RoadMapManager.instance.DoesCurrentWorldHaveDecoration())
        {
            GameObject decorationParent2 = new GameObject("Decorations");
            decorationParent2.transform.SetParent(transform);

            for (int i = 0; i < decorationParent.childCount; i++)
            {
                Transform decoration = decorationParent.GetChild(i);

                GameObject decarationObj = RoadMapManager.instance.GetCurrentWorldDecorationInstance();
                decarationObj.transform.SetParent(decorationParent2.transform);

                decarationObj.transform.position = decoration.position;
                decarationObj.transform.eulerAngles = new Vector3(0, Utils.DRandom.Range(-90, 90), 0);
                decarationObj.transform.localScale = Vector3.one * 4;
            }
        }

        if (dummyPosition)
        {
            GameObject dummy = LevelPool.instance.GetDummy(transform);

            dummy.transform.position = dummyPosition.position;
        }

        collectibleColorIndexes = new List<int>();

        // Each slot gets collectibles.Count / inputCraftablesCount entries by integer division.
        // For example, 22 bricks and 4 slots give 5 each, or 20 entries, and bricks 20 and 21 get
        // no slot and are never shown.
        for (int i = 0; i < inputCraftablesCount; i++)
        {
            for (int j = 0; j < collectibles.Count / inputCraftablesCount; j++)
            {
                collectibleColorIndexes.Add(colorIndexes[i]);
            }
        }

        Utils.DRandom.Shuffle(collectibleColorIndexes);

        // Bridges is gathered last; GetBestBridgesForColor and its fallbacks read it.
        Bridges = GetComponentsInChildren<CraftableBridge>();
    }

    public List<Collectible> GetColoredCollectibles(Color color)
    {
        List<Collectible> result = new List<Collectible>();

        // Only active bricks are found, since GetComponentsInChildren skips inactive objects by
        // default; this excludes the brick replaced by the key.
        Collectible[] list = collectiblesParent.GetComponentsInChildren<Collectible>();

        for (int i = 0; i < list.Length; i++)
        {
            if (list[i].Color == color)
            {
                result.Add(list[i]);
            }
        }

        return result;
    }

    public void ShowColors(List<Color> colors)
    {
        // count marks where the new colors start, so repeated calls color only the newly added
        // slots. For example, appending two colors to one existing color colors the bricks in
        // slots 1 and 2.
        int count = playerColors.Count;

        playerColors.AddRange(colors);

        if (playerColors.Count > inputCraftablesCount)
        {
            DDebug.EditorLogError("More than input player entries");
            return;
        }

        for (int i = count; i < playerColors.Count; i++)
        {
            for (int j = 0; j < collectibleColorIndexes.Count; j++)
            {
                if (collectibleColorIndexes[j] == i)
                {
                    // On bonus levels, CharacterColorManager.BONUS is passed as an extra argument
                    // to Show.
                    if (!LevelManager.instance.IsBonusLevel())
                    {
                        collectibles[j].Show(playerColors[i]);
                    }
                    else
                    {
                        collectibles[j].Show(playerColors[i], CharacterColorManager.BONUS);
                    }
                }
            }
        }
    }

    public void ShowColor(Color color)
    {
        List<Color> list = new List<Color>();
        list.Add(color);

        ShowColors(list);
    }

    /// <summary>
    /// Returns the single bridge holding the most pieces of this color, with ties going to the
    /// earliest. If no bridge has any, it returns passable empty bridges, then passable bridges
    /// other than the player's best, then every bridge.
    /// </summary>
    public List<CraftableBridge> GetBestBridgesForColor(Color color, bool isNonPlayer = true)
    {
        int currentMax = 0;
        int currentIndex = -1;

        for (int i = 0; i < Bridges.Length; i++)
        {
            if (Bridges[i].GetColorCraftPiecesCount(color) > currentMax)
            {
                currentMax = Bridges[i].GetColorCraftPiecesCount(color);
                currentIndex = i;
            }
        }

        int currentMax2 = 0;
        int currentIndex2 = -1;

        for (int i = 0; i < Bridges.Length; i++)
        {
            // currentIndex2 is the bridge with the most pieces in the player's color, or -1 if
            // there is none, in which case no bridge is excluded below.
            if (Bridges[i].GetColorCraftPiecesCount(LevelGenerator.instance.Player.color) > currentMax2)
            {
                currentMax2 = Bridges[i].GetColorCraftPiecesCount(LevelGenerator.instance.Player.color);
                currentIndex2 = i;
            }
        }

        if (currentIndex == -1)
        {
            // empty bridge first
            List<CraftableBridge> result = new List<CraftableBridge>();

            for (int i = 0; i < Bridges.Length; i++)
            {
                if (Bridges[i].GetActiveCraftPiecesCount(true) == 0 && Bridges[i].nonPlayersCanPass)
                {
                    result.Add(Bridges[i]);
                }
            }

            if (result.Count > 0)
            {
                return result;
            }

            // someone elses bridge second
            List<CraftableBridge> result2 = new List<CraftableBridge>();

            for (int i = 0; i < Bridges.Length; i++)
            {
                if (Bridges[i].nonPlayersCanPass && i != currentIndex2)
                {
                    result2.Add(Bridges[i]);
                }
            }

            if (result2.Count > 0)
            {
                return result2;
            }

            // everything else
            return new List<CraftableBridge>(Bridges);
        }
        else
        {
            // return the best
            return new List<CraftableBridge>() { Bridges[currentIndex] };
        }
    }

    /// <summary>
    /// Matching active bricks shrink to zero over 0.25 s and are deactivated once the tween
    /// completes. The collectibles list still holds them.
    /// </summary>
    public void RemoveColor(Color color)
    {
        Collectible[] list = collectiblesParent.GetComponentsInChildren<Collectible>();
        
        for (int i = 0; i < list.Length; i++)
        {
            Collectible currentCollectible = list[i];

            if (currentCollectible.Color == color)
            {
                currentCollectible.transform.DOScale(0, 0.25f).OnComplete(()=>
                {
                    currentCollectible.gameObject.SetActive(false);
                });
            }
        }
    }

    public void GeneratePowerUp()
    {
        bool flag;
        Collectible currentCollectible;
        int count = 0;

        // Draws random bricks until one is collected, giving up after 100 tries. The last draw is
        // used either way, so the power-up may end up above an uncollected brick. Needs a
        // non-empty collectibles list.
        do
        {
            currentCollectible = Utils.DRandom.Random(collectibles);
            flag = !currentCollectible.Collected;

            count++;
        }
        while (flag && count < 100);

        GameObject powerUp = LevelPool.instance.GetPowerUp(transform);

        // The power-up sits one unit above the brick's InitialPosition and is tilted 35 degrees
        // about x.
        powerUp.transform.position = currentCollectible.InitialPosition + Vector3.up;
        powerUp.transform.rotation = Quaternion.Euler(35, 0, 0);

        powerUp.GetComponent<PowerUp>().Init();
    }
}
