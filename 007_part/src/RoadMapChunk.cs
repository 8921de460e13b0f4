/*
 * Represents one pooled map strip of ten level buttons, colored and decorated from the world that
 * owns its first level. RoadMap calls Init each time it takes the chunk from the pool. Init
 * numbers and rescales the buttons, colors the ground and gradient, and scatters decorations clear
 * of the guide path, the buttons and each other. OnPaletteChanged recolors and, if the world's
 * name changed, rebuilds decorations one frame later in a coroutine. OnRecycle stops that
 * coroutine and returns the decorations to RoadMapManager's pool.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

public class RoadMapChunk : ReusableObject
{
    private static readonly DRandom.Domain<int> DECORATION_COUNT_RANGE = new DRandom.Domain<int>(7, 20);
    private static readonly DRandom.Domain<float> DECORATION_SCALE_RANGE = new DRandom.Domain<float>(0.05f, 0.1f);
    private static readonly DRandom.Domain<float> BUTTON_SCALE_MULTIPLIER_RANGE = new DRandom.Domain<float>(0.8f, 1f);
    /// <summary>
    /// Spacing between decoration centers: 1.2 times the largest decoration scale, so 0.12.
    /// </summary>
    private static readonly float MIN_DECORATION_DISTANCE = DECORATION_SCALE_RANGE.max * 1.2f;

    public const int LEVEL_COUNT = 10;
    /// <summary>
    /// Placement attempts per decoration before it is skipped.
    /// </summary>
    private const int MAX_DECORATION_TRY_COUNT = 20;

    private const float BUTTON_SCALE = 0.1f;
    /// <summary>
    /// Total breathing amplitude, split as ±3.75% around the base scale in InitDecorationAnimation.
    /// </summary>
    private const float BREATHE_SCALE_CHANGE = 0.075f;

    private int index;
    /// <summary>
    /// World name cached so OnPaletteChanged can tell whether decorations must be rebuilt.
    /// </summary>
    private string worldName;

    private List<RoadMapLevelButton> buttons;

    private Material groundMaterial;

    private List<GameObject> decorations;
    private Transform decorationsParent;
    /// <summary>
    /// Points whose positions, and midpoints between neighbors, decorations must keep clear of.
    /// </summary>
    private Transform[] decorationGuides;

    public void Init(int index, int levelNumber)
    {
        // Cancels a pending ResetDecorations left from the chunk's previous use.
        StopAllCoroutines();

        this.index = index;
        // Button and decoration-parent lookups happen once per pooled instance, since the same
        // children persist across reuse.
        if(buttons == null)
        {
            buttons = new List<RoadMapLevelButton>();
            for (int i = 0; i < LEVEL_COUNT; i++)
            {
                RoadMapLevelButton button = transform.Find("Buttons").GetChild(i).GetComponent<RoadMapLevelButton>();
                buttons.Add(button);
            }

            decorationsParent = transform.Find("Decorations");
        }

        Transform decorationGuideParent = transform.Find("DecorationGuides");
        decorationGuides = new Transform[decorationGuideParent.childCount];
        for (int i = 0; i < decorationGuides.Length; i++)
        {
            decorationGuides[i] = decorationGuideParent.GetChild(i);
        }

        for (int i = 0; i < LEVEL_COUNT; i++)
        {
            // Button i of chunk index n gets level n * 10 + i + 1, so chunk 2 holds levels 21 to
            // 30.
            buttons[i].Init(index * LEVEL_COUNT + i + 1, levelNumber);
            // Each Init gives every button a new random scale between 0.08 and 0.1.
            float scale = BUTTON_SCALE * DRandom.Range(BUTTON_SCALE_MULTIPLIER_RANGE);
            buttons[i].transform.localScale = new Vector3(scale, scale, scale);
        }

        worldName = RoadMapManager.instance.GetWorld(index * LEVEL_COUNT + 1).name;

        InitGroundMaterials();
        InitDecorations();
    }

    /// <summary>
    /// Decorations are pooled separately and must return before the chunk itself is recycled.
    /// </summary>
    public override void OnRecycle()
    {
        StopAllCoroutines();
        RecycleDecorations();
        base.OnRecycle();
    }

    private void RecycleDecorations()
    {
        if (decorations != null)
        {
            for (int i = 0; i < decorations.Count; i++)
            {
                decorations[i].transform.DOKill();
                // Restores the layer set in InitDecorations, so pooled objects are not left on
                // "RoadMap".
                DGameObject.SetLayer(decorations[i], "Default", true);
                RoadMapManager.instance.Recycle(decorations[i]);
            }
            decorations = null;
        }
    }

    public GameObject GetButton(int levelNumber)
    {
        // Returns null if the level is not numbered in this chunk.
        return buttons.Where(t => t.GetNumber() == levelNumber).Select(t => t.gameObject).FirstOrDefault();
    }

    public int GetIndex()
    {
        return index;
    }

    public void OnPaletteChanged()
    {
        InitGroundMaterials();
        RoadMapManager.World world = RoadMapManager.instance.GetWorld(index * LEVEL_COUNT + 1);
        if (worldName != world.name)
        {
            worldName = world.name;
            StopAllCoroutines();
            // Decorations are rebuilt only when the owning world differs, which also replaces any
            // rebuild still waiting.
            StartCoroutine(ResetDecorations(world));
        }
    }

    private IEnumerator ResetDecorations(RoadMapManager.World world)
    {
        // Waits one frame before touching the pools.
        yield return 0;

        RoadMapManager.instance._InitPoolForWorld(world);
        RecycleDecorations();
        InitDecorations();
    }

    private void InitGroundMaterials()
    {
        if(groundMaterial == null)
        {
            // Cached, because Renderer.material returns a per-renderer copy on first access.
            groundMaterial = transform.Find("Ground").GetComponent<MeshRenderer>().material;
        }

        groundMaterial.color = GetWorldRoadMapBackgroundColor(RoadMapManager.instance.GetWorld(index * LEVEL_COUNT + 1));
        // Blends from this chunk's world color to the color of the next chunk's first level, so
        // neighboring chunks meet smoothly.
        InitGradient(
            GetWorldRoadMapBackgroundColor(RoadMapManager.instance.GetWorld(index * LEVEL_COUNT + 1)),
            GetWorldRoadMapBackgroundColor(RoadMapManager.instance.GetWorld((index + 1) * LEVEL_COUNT + 1)));
    }

    private static Color GetWorldRoadMapBackgroundColor(RoadMapManager.World world)
    {
        Color roadMapColor = world.roadMapBackgroundColor;
        // Treats an all-zero road-map color as not set and falls back to the world's background
        // color.
        if(roadMapColor.a == 0f && roadMapColor.r == 0f && roadMapColor.g == 0f && roadMapColor.b == 0f)
        {
            return world.backgroundColor;
        }
        return roadMapColor;
    }

    private void InitGradient(Color firstColor, Color secondColor)
    {
        Mesh mesh = transform.Find("Gradient").GetComponent<MeshFilter>().mesh;

        // The mesh needs at least four vertices. Vertices 0 and 1 take the first color, 2 and 3
        // the second, and any others stay at the default color.
        Color[] colors = new Color[mesh.vertices.Length];
        colors[0] = firstColor;
        colors[1] = firstColor;
        colors[2] = secondColor;
        colors[3] = secondColor;

        mesh.colors = colors;
    }

    private void InitDecorations()
    {
        // Always starts a new list, so a world without a fixed decoration prefab ends up with an
        // empty list rather than null.
        decorations = new List<GameObject>();

        GameObject fixedDecorationPrefab = RoadMapManager.instance.GetWorld(index * LEVEL_COUNT + 1).GetFixedDecorationPrefab();
        if (fixedDecorationPrefab == null)
        {
            return;
        }

        // Width relative to a 9:16 screen. A 1080x1920 portrait screen gives 1, and wider screens
        // spread decorations further.
        float camWidth = ((float) Screen.width / Screen.height) / 0.5625f;

        int count = DRandom.Range(DECORATION_COUNT_RANGE);
        for (int i = 0; i < count; i++)
        {
            int tryCount = 0;
            Vector3 localPosition;
            float scale = DRandom.Range(DECORATION_SCALE_RANGE);
            bool success = false;
            do
            {
                tryCount++;
                // Candidates span the scaled width on x and ±0.45 on z, staying inside the chunk's
                // one-unit depth.
                localPosition = new Vector3(DRandom.Range(-camWidth / 2f, camWidth / 2f), 0f, DRandom.Range(-0.45f, 0.45f));

                success = !Overlaps(localPosition + transform.position, scale / 2f);
                if(success)
                {
                    for (int j = 0; j < decorations.Count; j++)
                    {
                        // A second spacing check in local space against the fixed minimum, after
                        // Overlaps' scale-based check.
                        if (Vector3.Distance(localPosition, decorations[j].transform.localPosition) < MIN_DECORATION_DISTANCE)
                        {
                            success = false;
                            break;
                        }
                    }
                }
            }
            while (!success && tryCount < MAX_DECORATION_TRY_COUNT);

            // A decoration that finds no free spot within 20 tries is dropped, so fewer than the
            // drawn count may appear.
            if (success)
            {
                GameObject decoration = RoadMapManager.instance.GetObject(fixedDecorationPrefab, decorationsParent);
                decoration.transform.localPosition = localPosition;
                decoration.transform.localScale = new Vector3(scale, scale, scale);
                decoration.transform.localEulerAngles = new Vector3(0, DRandom.Range(0f, 360f), 0);
                DGameObject.SetLayer(decoration, "RoadMap", true);
                if (!decoration.activeSelf) //To match new Unity behaviour with older
                {
                    decoration.SetActive(true);
                }

                InitDecorationAnimation(decoration);

                decorations.Add(decoration);
            }
        }
    }

    private bool Overlaps(Vector3 position, float radius)
    {
        // With radius = scale / 2, a 0.08 decoration must stay 0.08 from guides and other
        // decorations and 0.12 from buttons.
        float decCheckRadius = radius  * 2f;
        float buttonCheckRadius = radius * 3f;
        float decorationCheckRadius = radius * 2f;

        for (int i = 0; i < decorationGuides.Length; i++)
        {
            if (Vector3.Distance(position, decorationGuides[i].position) <= decCheckRadius)
            {
                return true;
            }
            if(i > 0)
            {
                // Checking the midpoints of consecutive guides also keeps the spans between guides
                // clear.
                Vector3 midPoint = (decorationGuides[i].position + decorationGuides[i - 1].position) / 2f;
                if(Vector3.Distance(position, midPoint) <= decCheckRadius)
                {
                    return true;
                }
            }
        }

        for (int i = 0; i < buttons.Count; i++)
        {
            if(Vector3.Distance(position, buttons[i].transform.position) <= buttonCheckRadius)
            {
                return true;
            }
        }

        for (int i = 0; i < decorations.Count; i++)
        {
            if(Vector3.Distance(decorations[i].transform.position, position) <= decorationCheckRadius)
            {
                return true;
            }
        }

        return false;
    }

    private void InitDecorationAnimation(GameObject decoration)
    {
        float baseScaleX = decoration.transform.localScale.x;
        // Starts narrower on x and z and taller on y, which are the extremes the tweens swing away
        // from.
        Vector3 minScale = decoration.transform.localScale;
        minScale.x *= (1f - BREATHE_SCALE_CHANGE / 2f);
        minScale.z *= (1f - BREATHE_SCALE_CHANGE / 2f);
        minScale.y *= (1f + BREATHE_SCALE_CHANGE / 2f);

        float breatheSpeed = DRandom.Range(1f, 3f);

        decoration.transform.localScale = minScale;

        float totalDuration = 2f;

        Sequence effectSeq = DOTween.Sequence();
        // Targeting the transform lets RecycleDecorations' transform.DOKill stop this sequence.
        effectSeq.SetTarget(decoration.transform);
        // Each half-swing lasts 1 to 3 s (breatheSpeed seconds) and yoyos twice, so a full breath
        // takes 2 to 6 s. The sequence restarts forever.
        effectSeq.Insert(0f, decoration.transform.DOScaleX((1f + BREATHE_SCALE_CHANGE / 2f) * baseScaleX, totalDuration / 2f * breatheSpeed).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutSine));
        effectSeq.Insert(0f, decoration.transform.DOScaleZ((1f + BREATHE_SCALE_CHANGE / 2f) * baseScaleX, totalDuration / 2f * breatheSpeed).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutSine));
        effectSeq.Insert(0f, decoration.transform.DOScaleY((1f - BREATHE_SCALE_CHANGE / 2f) * baseScaleX, totalDuration / 2f * breatheSpeed).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutSine));

        effectSeq.SetLoops(-1, LoopType.Restart);

        // Runs independently of time scale, like the other map tweens.
        effectSeq.SetUpdate(true);
    }
}
