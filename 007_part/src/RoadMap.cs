/*
 * Shows a scrollable map of levels with its own camera, built from pooled chunks that each hold
 * ten level buttons. Start registers event listeners and calls OnInit, which decides from the
 * common level number whether to show the map. When it shows, OnInit raises WorldOccluded,
 * recycles any old chunks, focuses the camera on the current level, and places the tap target and
 * the hovering player marker. Each frame Update moves the camera from touch with inertia, then
 * adds and recycles chunks to cover the view. A click on the current level's button hides the map,
 * and the off-screen markers fade in and out as needed.
 */
using DG.Tweening;
using Events.Core;
using Events.UI;
using Malee;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RoadMap : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake through Singleton.SetInstance.
    /// </summary>
    public static RoadMap instance;

    /// <summary>
    /// Friction: the fraction of the current speed removed per second, applied each frame in
    /// UpdateCameraFriction.
    /// </summary>
    private const float CAMERA_DRAG_COEFFICIENT = 5f;
    /// <summary>
    /// World units scrolled per full screen height of finger travel; see PixelsToWorld.
    /// </summary>
    private const float CAMERA_SCROLL_COEFFICIENT = 1.2f;
    /// <summary>
    /// Inertia speed, in world units per second, below which the camera is stopped outright.
    /// </summary>
    private const float CAMERA_STOP_THRESHOLD = 0.01f;
    /// <summary>
    /// Extra depth added on both sides of the visible range, so chunks exist slightly before they
    /// scroll into view.
    /// </summary>
    private const float CHUNK_GENERATION_MARGIN = 0.1f;
    /// <summary>
    /// Each chunk spans one unit along z, and its ten level buttons sit 0.1 apart (see
    /// FocusOnLevel).
    /// </summary>
    private const float CHUNK_DEPTH = 1f;
    /// <summary>
    /// Lowest camera z allowed; the ads value is lower, presumably to leave room for the bottom bar
    /// that OnInit shows with it.
    /// </summary>
    private const float CAMERA_MIN_Z_ADS = -0.555f;
    private const float CAMERA_MIN_Z_NO_ADS = -0.46f;
    private const float PLAYER_MARKER_HOVER_DISTANCE = 0.1f;
    private const float PLAYER_MARKER_HOVER_MOVEMENT = 0.05f;
    private const float PLAYER_MARKER_HOVER_DURATION = 1f;
    /// <summary>
    /// How far, in z, the camera top may drift past the player marker before a lost marker fades
    /// in.
    /// </summary>
    private const float LOST_MARKER_APPEAR_DISTANCE = 2f;
    private const float INPUT_TARGET_RADIUS_MULTIPLIER = 1.5f;

    /// <summary>
    /// Level number at which the map was last shown; -1 lets the first ShouldBeVisible check
    /// through.
    /// </summary>
    private int lastShowLevel = -1;

    private List<RoadMapChunk> chunks;
    private Transform chunksParent;
    private Camera cam;
    private float cameraMinZ;
    /// <summary>
    /// Inertia in world units per second along z, set on touch release and decayed by friction.
    /// </summary>
    private float cameraSpeed;
    /// <summary>
    /// Vertical pixel delta of the last Moved touch phase, used to compute the fling speed on
    /// release.
    /// </summary>
    private float lastTouchDeltaPosition;

    private CanvasGroup topLostMarker;
    private CanvasGroup bottomLostMarker;
    private bool topLostMarkerShowing;
    private bool bottomLostMarkerShowing;

    /// <summary>
    /// Current level button position on the x/z plane, compared against click points in
    /// UpdateRaycast.
    /// </summary>
    private Vector2 inputTargetPosition;
    private float inputTargetRadius;

    /// <summary>
    /// Horizontal plane through the origin, onto which screen clicks are projected.
    /// </summary>
    private Plane yPlane;

    /// <summary>
    /// Tracks the occlusion events, so OnInit can release the world when it decides to stay hidden.
    /// </summary>
    private bool worldOccluded;

    private void Awake()
    {
        // The children below are looked up by name, so the prefab must contain "Chunks" and
        // "Camera".
        Singleton.Singleton.SetInstance(this, ref instance);

        chunksParent = transform.Find("Chunks");
        cam = transform.Find("Camera").GetComponent<Camera>();
        yPlane = new Plane(Vector3.up, Vector3.zero);
    }

    private void Start()
    {
        // Must run before OnInit, because InitLostMarkers uses the CanvasGroups found here.
        PreInitLostMarkers();

        EventManager.instance.AddListener<Init>(this, OnInit);
        EventManager.instance.AddListener<WorldOccluded>(this, OnWorldOccluded);
        EventManager.instance.AddListener<WorldNoLongerOccluded>(this, OnWorldNoLongerOccluded);
        EventManager.instance.AddListener<PaletteChanged>(this, OnPaletteChanged);

        // Runs once directly, so the map is set up for the current level as well as on each later
        // Init event.
        OnInit();

        MessageManager.instance.Listen("IsRoadMapVisible", IsVisible);
    }

    private void Update()
    {
        // Camera movement comes first, so chunks, click rays and lost markers all use this frame's
        // camera position.
        UpdateCamera();
        UpdateChunks();
        UpdateRaycast();
        UpdateLostMarkers();
    }

    /// <summary>
    /// Returns false for bonus and challenge levels. Otherwise it shows on levels 3 and 7, then on
    /// every level from 10 whose last digit is 1 or 5, such as 11, 15 and 21.
    /// </summary>
    public bool ShouldBeVisible()
    {
        if (MessageManager.instance.AskBool("IsBonusLevel") || MessageManager.instance.AskBool("IsChallengeLevel"))
        {
            return false;
        }
        int commonLevel = GetLevelNumber();
        // If the map was already shown for this level and has since been closed, it is not
        // reopened by another Init.
        if (lastShowLevel == commonLevel && !IsVisible())
        {
            return false;
        }

        if (commonLevel < 10)
        {
            if (commonLevel == 3 || commonLevel == 7)
            {
                return true;
            }
        }
        else if (commonLevel % 10 == 1 || commonLevel % 10 == 5)
        {
            return true;
        }

        return false;
    }

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    private void OnInit()
    {
        bool shouldBeVisible = ShouldBeVisible();

        // Activation is set first, so a hidden map stops its own Update.
        gameObject.SetActive(shouldBeVisible);
        if (!shouldBeVisible)
        {
            // Hiding while the world is still marked occluded releases it here, so the world is
            // not left covered.
            if(worldOccluded)
            {
                EventManager.instance.Call<WorldNoLongerOccluded>();
            }
            return;
        }
        lastShowLevel = GetLevelNumber();

        EventManager.instance.Call<WorldOccluded>();

        // The minimum z and the bottom bar both follow the ad state, which is queried twice.
        cameraMinZ = ShouldShowAdPanel() ? CAMERA_MIN_Z_ADS : CAMERA_MIN_Z_NO_ADS;
        transform.Find("_Canvas").Find("BottomBar").gameObject.SetActive(ShouldShowAdPanel());

        cameraSpeed = 0;

        // Null only before the first showing; chunks from a previous showing go back to the pool.
        if (chunks != null)
        {
            for (int i = 0; i < chunks.Count; i++)
            {
                RoadMapManager.instance.Recycle(chunks[i].gameObject);
            }
        }

        // The list must exist before FocusOnLevel, whose UpdateChunks fills it. The later steps
        // look up the level's chunk in it.
        chunks = new List<RoadMapChunk>();

        int levelNumber = GetLevelNumber();

        FocusOnLevel(levelNumber);

        InitInputTargetTransform(levelNumber);

        InitPlayerMarker(levelNumber);

        InitLostMarkers();
    }

    private void FocusOnLevel(int levelNumber)
    {
        // Integer division picks the chunk. For level 23: chunkZ = 22 / 10 = 2, buttonZ = -0.5 + 2
        // * 0.1 = -0.3, so the button sits at z 1.7.
        float chunkZ = ((levelNumber - 1) / 10) * CHUNK_DEPTH;
        float buttonZ = (-1f / 2f) + (((levelNumber - 1) % 10) * 0.1f);

        Vector3 position = cam.transform.localPosition;
        // Puts the camera so that its z plus orthographicSize, which UpdateLostMarkers treats as
        // the camera top, equals the button's z. It is then clamped to cameraMinZ.
        position.z = chunkZ + buttonZ - cam.orthographicSize;
        if (position.z < cameraMinZ)
        {
            position.z = cameraMinZ;
        }
        cam.transform.localPosition = position;

        UpdateChunks();
    }

    private void UpdateCamera()
    {
        UpdateCameraScroll();
        UpdateCameraFriction();
    }

    private void UpdateCameraScroll()
    {
        // Only the first touch is read. Began, Stationary and Canceled kill inertia, so holding
        // still or lifting after a pause does not fling.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.touches[0];
            switch (touch.phase)
            {
                case TouchPhase.Began:
                case TouchPhase.Stationary:
                case TouchPhase.Canceled:
                    cameraSpeed = 0;
                    lastTouchDeltaPosition = 0;
                    break;
                case TouchPhase.Moved:
                    lastTouchDeltaPosition = touch.deltaPosition.y;
                    cameraSpeed = 0;

                    Vector3 p = cam.transform.localPosition;
                    // Dragging moves the camera directly, opposite to the finger's vertical
                    // movement.
                    p.z += PixelsToWorld(-lastTouchDeltaPosition);
                    cam.transform.localPosition = p;
                    break;
                case TouchPhase.Ended:
                    // Fling speed is the last drag step divided by frame time. For example, 20 px
                    // on a 1000 px screen is -0.024 units, which over 0.016 s gives -1.5 units per
                    // second.
                    cameraSpeed = PixelsToWorld(-lastTouchDeltaPosition) / GameTime.DeltaTime;
                    break;
            }
        }

        Vector3 position = cam.transform.localPosition;
        position.z += cameraSpeed * GameTime.DeltaTime;
        // Only the lower bound is clamped, and hitting it also cancels inertia.
        if (position.z < cameraMinZ)
        {
            position.z = cameraMinZ;
            cameraSpeed = 0;
        }
        cam.transform.localPosition = position;
    }

    private void UpdateCameraFriction()
    {
        float aCameraSpeed = Mathf.Abs(cameraSpeed);

        //Apply friction
        aCameraSpeed -= CAMERA_DRAG_COEFFICIENT * GameTime.DeltaTime * aCameraSpeed;
        aCameraSpeed = Mathf.Max(0f, aCameraSpeed);

        if (aCameraSpeed < CAMERA_STOP_THRESHOLD)
        {
            aCameraSpeed = 0;
        }

        // The sign is restored from the old value; when speed is zero, the sign does not matter.
        cameraSpeed = Mathf.Sign(cameraSpeed) * aCameraSpeed;
    }

    private static float PixelsToWorld(float pixels)
    {
        // Scales by screen height, so the same swipe fraction scrolls the same distance on any
        // resolution.
        return pixels / Screen.height * CAMERA_SCROLL_COEFFICIENT;
    }

    private void UpdateChunks()
    {
        // The range is measured from cameraMinZ, so the lowest camera position maps to z -0.5, the
        // lower edge of chunk 0. The range then spans the camera's full height plus half a chunk.
        float minZ = cam.transform.localPosition.z - cameraMinZ - CHUNK_DEPTH / 2f;
        float maxZ = minZ + cam.orthographicSize * 2f + CHUNK_DEPTH / 2f;

        minZ -= CHUNK_GENERATION_MARGIN;
        maxZ += CHUNK_GENERATION_MARGIN;

        // "Sphere0" and "Sphere1" are moved to the current bounds.
        transform.Find("Sphere0").localPosition = new Vector3(0f, 0f, minZ);
        transform.Find("Sphere1").localPosition = new Vector3(0f, 0f, maxZ);

        int minIndex = GetChunkIndex(minZ);
        int maxIndex = GetChunkIndex(maxZ);

        // Iterates backwards so RemoveAt does not skip the element after a removed one.
        for (int i = chunks.Count - 1; i > -1; i--)
        {
            if (chunks[i].GetIndex() < minIndex || chunks[i].GetIndex() > maxIndex)
            {
                //Chunk should be removed
                RoadMapManager.instance.Recycle(chunks[i].gameObject);
                chunks.RemoveAt(i);
            }
        }

        // Fills every missing index in the range in ascending order.
        for (int i = minIndex; i <= maxIndex; i++)
        {
            if (!IsChunkPresent(i))
            {
                AddChunk(i);
            }
        }
    }

    private bool IsChunkPresent(int index)
    {
        for (int i = 0; i < chunks.Count; i++)
        {
            if (chunks[i].GetIndex() == index)
            {
                return true;
            }
        }

        return false;
    }

    private void AddChunk(int index)
    {
        // A chunk below the first one in the list goes to the front, and any other goes to the
        // end.
        int toIndex = -1;
        if (chunks.Count == 0)
        {
            toIndex = 0;
        }
        else if (index < chunks[0].GetIndex())
        {
            toIndex = 0;
        }
        else
        {
            toIndex = chunks.Count;
        }

        if (toIndex == -1)
        {
            Debug.LogError("Something's not right");
        }

        GameObject obj = RoadMapManager.instance.GetChunkInstance();
        obj.transform.parent = chunksParent;
        // Chunk index i sits at z = i, matching the layout FocusOnLevel assumes.
        obj.transform.localPosition = new Vector3(0f, 0f, index * CHUNK_DEPTH);
        chunks.Insert(toIndex, obj.GetComponent<RoadMapChunk>());

        // Passes the current level so the chunk's buttons can reflect progress.
        chunks[toIndex].Init(index, GetLevelNumber());
    }

    private void OnPaletteChanged()
    {
        // Skipped while hidden; chunks is also null if the map has never been shown.
        if (!IsVisible())
        {
            return;
        }
        for (int i = 0; i < chunks.Count; i++)
        {
            chunks[i].OnPaletteChanged();
        }
    }

    private void UpdateRaycast()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            float distance = 0f;
            // The click ray is intersected with the y = 0 plane, and the hit is compared with the
            // button on x and z only.
            if (yPlane.Raycast(ray, out distance))
            {
                Vector3 worldPosition = ray.GetPoint(distance);

                Vector2 clickTwoDPosition = new Vector2(worldPosition.x, worldPosition.z);

                if (Vector2.Distance(inputTargetPosition, clickTwoDPosition) < inputTargetRadius)
                {
                    AudioManager.Sfx.Play("click");
                    // Closing order: UI callback, release the occlusion, then deactivate, which
                    // stops Update.
                    UiManagerBase.main.Invoke("OnRoadMapHide");
                    EventManager.instance.Call<WorldNoLongerOccluded>();
                    gameObject.SetActive(false);
                }
            }
        }
    }

    private void InitInputTargetTransform(int levelNumber)
    {
        int chunkIndex = (levelNumber - 1) / 10;

        // Relies on FocusOnLevel having already created the chunk that holds this level.
        GameObject button = GetChunk(chunkIndex).GetButton(levelNumber);

        inputTargetPosition = new Vector2(button.transform.position.x, button.transform.position.z);
        // Radius is half the button's world x-scale times 1.5. For a 0.1 scale that gives 0.075.
        inputTargetRadius = button.transform.lossyScale.x * INPUT_TARGET_RADIUS_MULTIPLIER / 2f;
    }

    private void InitPlayerMarker(int levelNumber)
    {
        Transform playerMarker = transform.Find("PlayerMarker");
        playerMarker.gameObject.SetActive(true);
        // Kills the previous hover tween so repeated OnInit calls do not stack tweens.
        playerMarker.DOKill();

        int chunkIndex = (levelNumber - 1) / 10;
        
        Vector3 levelPosition = GetChunk(chunkIndex).GetButton(levelNumber).transform.position;
        levelPosition.y += 0.15f;
        playerMarker.transform.position = levelPosition;

        // Bobs 0.05 below its rest height, 0.15 above the button, forever. SetUpdate(true) keeps
        // it moving regardless of time scale.
        playerMarker.DOMoveY(levelPosition.y - PLAYER_MARKER_HOVER_MOVEMENT, PLAYER_MARKER_HOVER_DURATION).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetUpdate(true);
    }

    private void PreInitLostMarkers()
    {
        topLostMarker = transform.Find("_Canvas").Find("LostMarkers").Find("Top").GetComponent<CanvasGroup>();
        bottomLostMarker = transform.Find("_Canvas").Find("LostMarkers").Find("Bottom").GetComponent<CanvasGroup>();
        topLostMarker.transform.Find("Button").GetComponent<Button>().onClick.AddListener(OnLostMarkerPressed);
        bottomLostMarker.transform.Find("Button").GetComponent<Button>().onClick.AddListener(OnLostMarkerPressed);

        // Both markers stay active; from here on they are shown and hidden only through alpha and
        // blocksRaycasts.
        topLostMarker.gameObject.SetActive(true);
        bottomLostMarker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides both markers instantly and resets the flags, so UpdateLostMarkers fades them back in
    /// if the new camera position calls for it.
    /// </summary>
    private void InitLostMarkers()
    {
        topLostMarker.DOKill();
        topLostMarker.alpha = 0;
        topLostMarker.blocksRaycasts = false;
        topLostMarkerShowing = false;

        bottomLostMarker.DOKill();
        bottomLostMarker.alpha = 0;
        bottomLostMarker.blocksRaycasts = false;
        bottomLostMarkerShowing = false;
    }

    private void UpdateLostMarkers()
    {
        // Compares local z values of the marker and camera. For example, with the marker at 1.7
        // and camera top at 4, 4 > 3.7, so the bottom marker appears.
        float playerMarkerZ = transform.Find("PlayerMarker").localPosition.z;
        float cameraTop = cam.transform.localPosition.z + cam.orthographicSize;
        // The showing flags ensure each fade starts only once per change of state, not every
        // frame.
        if(cameraTop > playerMarkerZ + LOST_MARKER_APPEAR_DISTANCE && !bottomLostMarkerShowing)
        {
            MakeLostMarkerAppear(bottomLostMarker, true);
            bottomLostMarkerShowing = true;
        }
        else if(cameraTop <= playerMarkerZ + LOST_MARKER_APPEAR_DISTANCE && bottomLostMarkerShowing)
        {
            MakeLostMarkerAppear(bottomLostMarker, false);
            bottomLostMarkerShowing = false;
        }

        if (cameraTop + LOST_MARKER_APPEAR_DISTANCE < playerMarkerZ && !topLostMarkerShowing)
        {
            MakeLostMarkerAppear(topLostMarker, true);
            topLostMarkerShowing = true;
        }
        else if(cameraTop + LOST_MARKER_APPEAR_DISTANCE >= playerMarkerZ && topLostMarkerShowing)
        {
            MakeLostMarkerAppear(topLostMarker, false);
            topLostMarkerShowing = false;
        }
    }

    private RoadMapChunk GetChunk(int index)
    {
        // Returns null if no chunk with that index is currently spawned.
        return chunks.Where(c => c.GetIndex() == index).FirstOrDefault();
    }

    private void OnLostMarkerPressed()
    {
        int commonLevel = GetLevelNumber();
        FocusOnLevel(commonLevel);
    }

    private void OnWorldOccluded()
    {
        worldOccluded = true;
    }

    private void OnWorldNoLongerOccluded()
    {
        worldOccluded = false;
    }

    private static void MakeLostMarkerAppear(CanvasGroup marker, bool appear)
    {
        // Kills any running fade so the new one replaces it. Raycast blocking switches at once, so
        // a fading-out marker cannot be pressed.
        marker.DOKill();
        marker.DOFade(appear ? 1f : 0f, 0.15f).SetUpdate(true).SetEase(Ease.Linear);
        marker.blocksRaycasts = appear;
    }

    private static bool ShouldShowAdPanel()
    {
        return AdManager.instance.AreAdsEnabled() && !IapManager.instance.IsNoAdsPurchased();
    }

    private static int GetChunkIndex(float z)
    {
        // Truncates toward zero and then floors at chunk 0. For example, z 1.7 gives 2, z -0.6
        // gives 0, and z -2 gives -1, clamped to 0.
        int index = (int) ((z + CHUNK_DEPTH / 2f) / CHUNK_DEPTH);
        index = Mathf.Max(0, index);
        return index;
    }

    private static int GetLevelNumber()
    {
        // Asked fresh on each call, so every caller sees the current level.
        return MessageManager.instance.AskInt("CommonLevel");
    }
}
