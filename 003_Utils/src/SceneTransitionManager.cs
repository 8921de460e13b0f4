/*
 * Drives full-screen fade transitions using one overlay canvas group. Each public call stops any
 * running coroutine and starts a new one. A game-scene restart fires the End, PreInit and Init
 * events behind an opaque overlay; the startup path runs the resource loading queue and then loads
 * the game scene asynchronously while reporting progress; a custom transition runs an action while
 * the screen is covered. Every path fades through FadeOverlay and polls its completion callback.
 * Before revealing the scene, each path waits for the extra delay and frames set from outside.
 * InitSceneData runs at start and on each Init event to record the active scene and its start
 * time.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneTransitionManager : MonoBehaviour
{
    private enum Scene
    {
        NONE,
        EMPTY,
        STARTUP,
        GAME
    }

    public static SceneTransitionManager instance;
    
    /// <summary>
    /// Alpha units per second for a full fade: going from 0 to 1 takes 1 / 4 = 0.25 s.
    /// </summary>
    private const float OVERLAY_ALPHA_CHANGE_SPEED = 4f;

    private const float LOADING_SCREEN_LOAD_DELAY = 0.15f;
    private const float LOADING_SCREEN_MIN_MAIN_DURATION = 0.1f;
    private const float LOADING_SCREEN_END_DELAY = 0.05f;
    
    /// <summary>
    /// Interval in game-scene loads, checked against gameSceneLoadCount in InitSceneData.
    /// </summary>
    private const int GAME_SCENE_GARBAGE_COLLECT_LOAD_INTERVAL = 2;
    private const float GAME_SCENE_GARBAGE_COLLECTION_INTERVAL = 60f;

    private CanvasGroup overlay;
    private Canvas overlayCanvas;
    private Camera overlayCamera;

    private float extraSceneLoadDelay;
    private float sceneStartTime;
    private float lastGarbageCollectionTime;
    private float sceneLoadProgress;

    /// <summary>
    /// Both extra waits stay in force for every later transition until they are set again.
    /// </summary>
    private int extraSceneLoadFrames;
    private int gameSceneLoadCount;
    
    private Scene currentScene;

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Start()
    {
        InitSceneData();
        InitOverlay();

        EventManager.instance.AddListener<Events.Core.Init>(gameObject, OnInit);
    }

    public void RestartGameScene(Action action = null)
    {
        // StopAllCoroutines also halts any overlay fade in progress; the next fade continues from
        // whatever alpha was left.
        StopAllCoroutines();
        StartCoroutine(RestartGameSceneInternal(action));
    }

    public void TransitionFromStartupSceneToGameScene()
    {
        StopAllCoroutines();
        StartCoroutine(StartupSceneToGameSceneInternal());
    }

    public void CustomTransition(Action action)
    {
        StopAllCoroutines();
        StartCoroutine(CustomTransitionInternal(action));
    }

    public float GetSceneLoadProgress()
    {
        return sceneLoadProgress;
    }

    /// <summary>
    /// A value of 0 or less means only a single frame is waited after Init.
    /// </summary>
    public void SetExtraSceneLoadDelay(float delay)
    {
        extraSceneLoadDelay = delay;
    }
    
    public void SetExtraSceneLoadFrames(int frames)
    {
        extraSceneLoadFrames = frames;
    }

    private IEnumerator RestartGameSceneInternal(Action action)
    {
        var fadeFinished = false;
        
        // FadeOverlay runs in its own coroutine, so this one polls a flag set by the completion
        // callback.
        FadeOverlay(1f, () =>
        {
            fadeFinished = true;
        });

        while (!fadeFinished)
        {
            yield return null;
        }
        
        // Together with the wait inside FadeOverlayInternal, the action runs two fixed-step
        // lengths of realtime after the overlay becomes opaque.
        yield return new WaitForSecondsRealtime(Time.fixedDeltaTime);
        
        // An exception from the action is logged and the restart carries on, so the events still
        // fire and the overlay still fades out.
        try
        {
            action?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // End and PreInit fire in the same frame; Init waits for the end of that frame.
        EventManager.instance.Call<Events.Core.End>();
        EventManager.instance.Call<Events.Core.PreInit>();

        yield return new WaitForEndOfFrame();

        EventManager.instance.Call<Events.Core.Init>();

        if (extraSceneLoadDelay > 0)
        {
            yield return new WaitForSecondsRealtime(extraSceneLoadDelay);
        }
        else
        {
            yield return null;
        }
        
        for (int i = 0; i < extraSceneLoadFrames; i++)
        {
            yield return null;
        }
        
        FadeOverlay(0f);
    }
    
    private IEnumerator StartupSceneToGameSceneInternal()
    {
        sceneLoadProgress = 0;
        
        // InitOverlay left the overlay opaque; giving it the camera's background colour and fading
        // it out reveals the startup scene.
        SetOverlayColor(GetOverlayStartColor());

        var overlayFadeFinished = false;

        FadeOverlay(0f, () =>
        {
            overlayFadeFinished = true;
        });

        while (!overlayFadeFinished)
        {
            yield return null;
        }
        
        var startTime = GetTimeSinceSceneStart();
        
        ResourceManager.instance.ProcessLoadingQueue();

        // Holds on the startup screen until the queue reports done and at least 0.1 s of realtime
        // has passed since the fade-out finished.
        while (!ResourceManager.instance.IsLoadingDone() || GetTimeSinceSceneStart() - startTime < LOADING_SCREEN_MIN_MAIN_DURATION)
        {
            yield return null;
        }

        var operation = SceneManager.LoadSceneAsync(GetSceneName(Scene.GAME));
        // With activation held back, Unity stops load progress at 0.9, so the loop ends there and
        // progress is rescaled to 0..1; a raw value of 0.45 reports 0.5.
        operation.allowSceneActivation = false;

        while (operation.progress < 0.9f)
        {
            sceneLoadProgress = operation.progress / 0.9f;
            yield return null;
        }
        
        sceneLoadProgress = 1;

        yield return new WaitForSecondsRealtime(LOADING_SCREEN_END_DELAY);
        
        // Changed while the overlay is transparent, so the fade back in shows the app's transition
        // colour.
        SetOverlayColor(GetOverlayMainColor());

        overlayFadeFinished = false;

        FadeOverlay(1f, () =>
        {
            overlayFadeFinished = true;
        });

        while (!overlayFadeFinished)
        {
            yield return null;
        }
        
        // The game scene is activated only after the overlay fully covers the screen.
        operation.allowSceneActivation = true;

        while (!operation.isDone)
        {
            yield return null;
        }

        // The garbage-collection timer starts from the moment the game scene finishes loading.
        lastGarbageCollectionTime = Time.realtimeSinceStartup;
        
        EventManager.instance.Call<Events.Core.PreInit>();

        yield return new WaitForEndOfFrame();

        EventManager.instance.Call<Events.Core.Init>();

        if (extraSceneLoadDelay > 0)
        {
            yield return new WaitForSecondsRealtime(extraSceneLoadDelay);
        }
        else
        {
            yield return null;
        }
        
        for (int i = 0; i < extraSceneLoadFrames; i++)
        {
            yield return null;
        }
        
        FadeOverlay(0f);
    }

    private IEnumerator CustomTransitionInternal(Action action, float extraDelay = 0)
    {
        FadeOverlay(1f);
        
        // A fixed wait: a full fade from alpha 0 takes 0.25 s at speed 4, the same as this delay.
        yield return new WaitForSecondsRealtime(0.25f);
        
        action();

        if (extraDelay == 0)
        {
            yield return null;
        }
        else
        {
            yield return new WaitForSecondsRealtime(extraDelay);
        }

        FadeOverlay(0f);
    }

    private void InitOverlay()
    {
        // Looks the overlay up by object name and its camera by child name; the overlay starts
        // fully opaque, so the first scene stays covered until a fade out.
        overlay = GameObject.Find("SceneTransitionOverlay").GetComponent<CanvasGroup>();
        overlayCanvas = overlay.GetComponent<Canvas>();
        overlayCamera = overlay.transform.Find("Camera").GetComponent<Camera>();

        overlay.gameObject.SetActive(true);
        overlay.alpha = 1;
    }

    private void SetOverlayColor(Color color)
    {
        overlay.GetComponent<Image>().color = color;
    }
    
    private void FadeOverlay(float targetAlpha, Action onEnd = null)
    {
        StartCoroutine(FadeOverlayInternal(targetAlpha, onEnd));
    }

    private IEnumerator FadeOverlayInternal(float targetAlpha, Action onEnd = null)
    {
        // Turns back on the canvas and camera that an earlier fade to 0 switched off.
        if (!overlayCanvas.enabled)
        {
            overlayCanvas.enabled = true;
            overlayCamera.enabled = true;
        }
        
        // When alpha already equals the target, the loop below is skipped, so a zero duration is
        // never divided by.
        var direction = Mathf.Sign(targetAlpha - overlay.alpha);
        var duration = Mathf.Abs(overlay.alpha - targetAlpha) / OVERLAY_ALPHA_CHANGE_SPEED;
        
        while (!Utils.DMath.Equals(overlay.alpha, targetAlpha, 0.001f))
        {
            // Each frame adds unscaled delta / duration, so the alpha moves at 1 / duration per
            // second. For a full 0→1 fade that takes 0.25 s; starting from 0.5, duration is 0.125
            // s and the 0.5 gap closes in about 0.0625 s.
            overlay.alpha += direction * GameTime.UnscaledDeltaTime / duration;

            // Clamps an overshoot to the target and ends the loop, so alpha never passes it.
            if (direction > 0 && overlay.alpha > targetAlpha || direction < 0 && overlay.alpha < targetAlpha)
            {
                overlay.alpha = targetAlpha;
                
                break;
            }

            yield return null;
        }

        // A fully transparent overlay disables its canvas and camera until the next fade
        // re-enables them.
        if (targetAlpha == 0)
        {
            overlayCanvas.enabled = false;
            overlayCamera.enabled = false;
        }

        yield return new WaitForSecondsRealtime(Time.fixedDeltaTime);

        onEnd?.Invoke();
    }

    private void InitSceneData()
    {
        currentScene = GetSceneByName(SceneManager.GetActiveScene().name);
        sceneStartTime = Time.realtimeSinceStartup;

        if (currentScene != Scene.STARTUP)
        {
            // The count is checked before it is incremented. The first non-startup call only
            // counts; a later call with the count at 2, 4 and so on resets the timestamp; an odd
            // count resets it only after 60 realtime seconds. Any scene other than StartupScene
            // counts, including unknown names mapped to NONE.
            if (gameSceneLoadCount > 0)
            {
                if (gameSceneLoadCount % GAME_SCENE_GARBAGE_COLLECT_LOAD_INTERVAL == 0 ||
                    Time.realtimeSinceStartup - lastGarbageCollectionTime >= GAME_SCENE_GARBAGE_COLLECTION_INTERVAL)
                {
                    lastGarbageCollectionTime = Time.realtimeSinceStartup;
                }
            }
            
            gameSceneLoadCount++;
        }
    }

    private float GetTimeSinceSceneStart()
    {
        return Time.realtimeSinceStartup - sceneStartTime;
    }

    private void OnInit()
    {
        InitSceneData();
    }

    /// <summary>
    /// EMPTY has no case here and falls to undefined.
    /// </summary>
    private static string GetSceneName(Scene scene)
    {
        switch (scene)
        {
            case Scene.NONE:
                return "None";
            case Scene.STARTUP:
                return "StartupScene";
            case Scene.GAME:
                return "GameScene";
            default:
                return "undefined";
        }
    }

    /// <summary>
    /// Any name other than the two known scenes, including None, maps to NONE.
    /// </summary>
    private static Scene GetSceneByName(string name)
    {
        switch (name)
        {
            case "StartupScene":
                return Scene.STARTUP;
            case "GameScene":
                return Scene.GAME;
            default:
                return Scene.NONE;
        }
    }

    private static Color GetOverlayStartColor()
    {
        // Needs a camera tagged MainCamera, because Camera.main is null otherwise.
        var color = Camera.main.backgroundColor;
        color.a = 1f;

        return color;
    }

    private static Color GetOverlayMainColor()
    {
        var color = App.GetTransitionColor();
        color.a = 1f;

        return color;
    }
}
