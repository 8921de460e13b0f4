/*
 * Supplies game-wide clamped frame deltas, running clocks, and a count of how many target-rate
 * frames each real frame stands for, all as static members fed by one instance. Update adds the
 * clamped deltas to the clocks, so they only advance while an instance is active. The
 * frame-equivalence getters recompute lazily, at most once per Unity frame. Start queues Init
 * through ResourceManager, which registers console commands that halve or double Time.timeScale
 * and binds them to keys when the shortcut config enables it.
 */
using UnityEngine;

public class GameTime : MonoBehaviour
{

    /// <summary>
    /// Caps a frame at 1/15 s, about 0.067 s, so a hitch advances the game as if it ran at 15 fps.
    /// The scaled cap is multiplied by timeScale, so it becomes about 0.133 s at timeScale 2.
    /// </summary>
    private const float MAX_DELTA_TIME = 1f / 15f;
    
    public static float DeltaTime => Mathf.Min(Time.deltaTime, MAX_DELTA_TIME * Time.timeScale);

    public static float UnscaledDeltaTime => Mathf.Min(Time.unscaledDeltaTime, MAX_DELTA_TIME);

    public static float RealTimeSinceStart => realTime;
    
    public static float TimeSinceStart => time;
    
    public static float UnscaledTimeSinceStart => unscaledTime;

    public static int UnscaledFrameEquivalence
    {
        get
        {
            UpdateFrameEquivalence();
            return unscaledFrameEquivalence;
        }
    }

    public static int FrameEquivalence
    {
        get
        {
            UpdateFrameEquivalence();
            return frameEquivalence;
        }
    }

    private static float realTime;

    private static float time;

    private static float unscaledTime;

    private static float equivalenceTimer = 0;

    private static float unscaledEquivalenceTimer = 0;

    private static int lastFrameEquivalenceUpdateFrameNumber = -1;

    private static int frameEquivalence = 1;

    private static int unscaledFrameEquivalence = 1;

    private void Start()
    {
        ResourceManager.instance.AddToLoadingQueue(Init, GetType());
    }

    private void Init()
    {
        DebugConsole.AddCommand("slowdown", "Halves the timescale", SlowDown, "time");
        DebugConsole.AddCommand("speedup", "Doubles the timescale", SpeedUp, "time");

        if (App.GetShortcutsConfig().time)
        {
            DebugShortcuts.Add(KeyCode.Period, "slowdown");
            DebugShortcuts.Add(KeyCode.Slash, "speedup");
        }
    }

    private static void SpeedUp()
    {
        Time.timeScale *= 2;
    }

    private static void SlowDown()
    {
        Time.timeScale /= 2;
    }

    private void Update()
    {
        realTime += UnscaledDeltaTime;
        time += DeltaTime;
        unscaledTime += UnscaledDeltaTime;
    }

    private static void UpdateFrameEquivalence()
    {
        var frameNumber = Time.frameCount;
        if (frameNumber == lastFrameEquivalenceUpdateFrameNumber)
        {
            return;
        }

        lastFrameEquivalenceUpdateFrameNumber = frameNumber;

        equivalenceTimer += DeltaTime;
        // At targetFrameRate 60, a 0.04 s delta gives 0.04 / 0.0167 = 2 frames and carries about
        // 0.0067 s to the next frame. A 0.01 s delta is forced up to 1 frame, and the negative
        // remainder is reset to zero below.
        frameEquivalence = Mathf.Max(1, (int)(equivalenceTimer / (1f / Application.targetFrameRate)));
        equivalenceTimer -= frameEquivalence * (1f / Application.targetFrameRate);

        if (equivalenceTimer < 0)
        {
            equivalenceTimer = 0;
        }

        unscaledEquivalenceTimer += UnscaledDeltaTime;
        unscaledFrameEquivalence = Mathf.Max(1, (int)(unscaledEquivalenceTimer / (1f / Application.targetFrameRate)));
        unscaledEquivalenceTimer -= unscaledFrameEquivalence * (1f / Application.targetFrameRate);

        if (unscaledEquivalenceTimer < 0)
        {
            unscaledEquivalenceTimer = 0;
        }
    }
}
