/*
 * Tracks elapsed play time and drives the on-screen timers. Time only accumulates while the game
 * is PLAYING. On bonus levels a countdown is shown that turns orange after a third and red after
 * two thirds of LEVEL_TIME, and the bonus level is won when time runs out. On other levels the
 * elapsed time is written to timeCount on win; Init resets both the clock and the color stage.
 */
using UnityEngine;
using Utils;

/// <summary>
/// MonoBehaviour that controls all of the game timing
/// </summary>
public class LevelTimeController : MonoBehaviour
{
    public static LevelTimeController instance;

    private const float LEVEL_TIME = 19.99f;

    [SerializeField]
    private LevelTimer timer;

    [SerializeField]
    private TimeCount timeCount;

    private float timePassed;

    private bool start;

    /// <summary>
    /// The color stage reached (0, 1 or 2), so each color change happens only once.
    /// </summary>
    private int count;

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    void Start()
    {
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);

        EventManager.instance.AddListener<Events.Progression.Start>(this, OnPlay);
        EventManager.instance.AddListener<Events.Progression.Win>(this, OnWin);
    }

    void OnWin()
    {
        if (LevelManager.instance.IsBonusLevel())
        {
            return;
        }

        timeCount.SetText(GetTimeString(timePassed));
    }

    void OnInit()
    {
        Ui.MakeInvisible(timeCount.GetComponent<CanvasGroup>());

        timePassed = 0;
        count = 0;
    }

    void OnPlay()
    {
        if (!LevelManager.instance.IsBonusLevel())
        {
            return;
        }

        Ui.Show(timer.GetComponent<CanvasGroup>(), true);
    }

    public float GetTime()
    {
        return timePassed;
    }

    void Update()
    {
        if (GameManager.instance.GetState() != GameManager.State.PLAYING)
        {
            return;
        }

        timePassed += GameTime.DeltaTime;

        if (!LevelManager.instance.IsBonusLevel())
        {
            return;
        }

        // Adding one makes the display start at 20. For example, 5.5 s passed gives 15.49, shown
        // as 00:15.
        timer.SetText(GetTimeString(LEVEL_TIME - timePassed + 1));

        if (timePassed >= LEVEL_TIME / 3f && count == 0)
        {
            count++;
            timer.SetColor(new Color(1, 0.5f, 0));
        }
        if (timePassed >= LEVEL_TIME / 3f * 2f && count == 1)
        {
            count++;
            timer.SetColor(new Color(1, 0, 0));
        }

        if (timePassed >= LEVEL_TIME)
        {
            Ui.Hide(timer.GetComponent<CanvasGroup>(), true);

            LevelGenerator.instance.Player.WinBonusLevel();
        }
    }

    static string GetTimeString(float time)
    {
        // Truncates to whole minutes and seconds, so 75.8 gives 01:15; single digits get a leading
        // zero.
        int minutes = (int)(time / 60f);
        int seconds = (int)(time - 60 * minutes);

        string minuteString = minutes < 10 ? "0" + minutes : minutes.ToString();
        string secondString = seconds < 10 ? "0" + seconds : seconds.ToString();

        return $"{minuteString}:{secondString}";
    }
}
