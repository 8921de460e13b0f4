using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Blocks input with a fading overlay while none of the probe sites answer, and re-checks
/// connectivity on a loop that runs for the whole app lifetime.
/// </summary>
public class NoInternetOverlay : MonoBehaviour
{
    public static NoInternetOverlay instance;

    private static readonly string[] WEBSITES =
    {
        "https://www.google.com/",
        "https://www.bing.com/",
        "https://www.baidu.com/"
    };

    // How often to poll connectivity when there's no connection.
    private const float DISCONNECTED_RETRY_INTERVAL = 1f;

    // How often to poll connectivity when there is connection. (Because the cursor is blocked until connection it hardly costs anything to keep checking for it, rather than leaving it to passive failures and catching them.)
    private const float CONNECTED_MONITOR_INTERVAL = 20f;

    // Time in seconds to allow a request before we consider it timed out.
    private const int CONNECTION_TIMEOUT = 10;

    private const float FADE_DURATION = 0.25f;

    private int resultCount = 0;

    private int successCount = 0;

    private int failCount = 0;

    private bool connected = true;

    private List<Coroutine> connectivityCheckCoroutines;

    private CanvasGroup overlay;

    private Camera camera;


    private void Start()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
        connected = true;
        connectivityCheckCoroutines = new List<Coroutine>();

        overlay = transform.Find("NoInternetCanvas/Elements").GetComponent<CanvasGroup>();
        overlay.alpha = 0;
        overlay.blocksRaycasts = false;

        camera = transform.Find("NoInternetCamera").GetComponent<Camera>();
        camera.enabled = false;

        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);

        StartCoroutine(MonitorConnectivity());
    }

    // Shows the overlay when a game has started and there's no internet connection.
    private void OnInit()
    {
        if (!connected)
        {
            if (!ShouldShow()) return;
            ShowOverlay();
            StartCoroutine(WaitForConnectivity());
        }
    }

    // Can only start the game when there's an internet connection.
    public bool CanStartGame()
    {
        if (!App.RequireInternetConnection()) return true;
        // Also allows a start while the overlay is not blocking, since ShouldShow may have left it
        // hidden even when offline.
        return connected || !overlay.blocksRaycasts;
    }

    #region Connectivity check

    private IEnumerator MonitorConnectivity()
    {
        while (true)
        {
            if (!App.RequireInternetConnection())
            {
                yield return new WaitForSecondsRealtime(0.5f);
                continue;
            }

            // It's perhaps relative cheap to do this (it does have to make a request when there is internet, at least)
            // but it is still not perfect as a game can always do other types of requests to check for internet, or to
            // our own servers that are required to start the game.
            try
            {
                CheckConnectivity();
            }
            catch
            {
                // If starting the probes throws, count every site as answered and successful, so
                // the wait below ends at once and the device is treated as online.
                resultCount = WEBSITES.Length;
                successCount = WEBSITES.Length;
                failCount = 0;
            }

            // Stops waiting at the first success, without waiting for the other sites or their
            // timeouts; only when all fail does it wait for every result.
            while (successCount == 0 && resultCount < WEBSITES.Length)
            {
                yield return 0;
            }

            // A timeout or any result other than a connection error counts as success, so one
            // reachable site out of three is enough.
            connected = successCount > 0;
            try
            {
                // Probes still running after an early success are stopped here, so their late
                // results cannot change the counters of the next round.
                for (var i = 0; i < connectivityCheckCoroutines.Count; i++)
                {
                    StopCoroutine(connectivityCheckCoroutines[i]);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            connectivityCheckCoroutines.Clear();
            yield return new WaitForSecondsRealtime(connected ? CONNECTED_MONITOR_INTERVAL : DISCONNECTED_RETRY_INTERVAL);
        }
    }

    private IEnumerator WaitForConnectivity()
    {
        while (!connected)
        {
            yield return 0;
        }

        HideOverlay();
    }

    /// <summary>
    /// Resets the shared counters and starts one probe per site; the counters belong to the current
    /// round only.
    /// </summary>
    private void CheckConnectivity()
    {
        resultCount = 0; //success + failed
        successCount = 0;
        failCount = 0;

        for (int i = 0; i < WEBSITES.Length; i++)
        {
            var coroutine = StartCoroutine(CheckConnectivity(WEBSITES[i]));
            connectivityCheckCoroutines.Add(coroutine);
        }
    }

    private IEnumerator CheckConnectivity(string target)
    {
        using var webRequest = UnityWebRequest.Get(target);
        // Seconds; a dead network can hold a round for up to this long before every probe has
        // reported.
        webRequest.timeout = CONNECTION_TIMEOUT;
        yield return webRequest.SendWebRequest();

        if (webRequest.result == UnityWebRequest.Result.ConnectionError)
        {
            failCount++;
        }
        else
        {
            successCount++;
        }

        resultCount++;
    }

    #endregion

    #region Overlay

    private void ShowOverlay()
    {
        camera.enabled = true;
        overlay.blocksRaycasts = true;
        overlay.DOKill();
        overlay.DOFade(1, FADE_DURATION).SetEase(Ease.Linear).SetUpdate(true);
    }

    private void HideOverlay()
    {
        overlay.blocksRaycasts = false;
        overlay.DOKill();
        // The camera is turned off only after the fade, so the overlay stays visible while it
        // fades out; SetUpdate(true) lets the fade run when timeScale is 0.
        overlay.DOFade(0, FADE_DURATION).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() =>
        {
            camera.enabled = false;
        });
    }

    #endregion
    
    private bool ShouldShow()
    {
        var session = MessageManager.instance.AskInt("NoInterentPopupSession", 0);
        var level = MessageManager.instance.AskInt("NoInterentPopupLevel", 0);

        session = Mathf.Clamp(session, 0, 100);
        level = Mathf.Clamp(level, 0, 100);

        var sessionNumber = SessionManager.instance.GetSession();
        var levelNumber = MessageManager.instance.AskInt("CommonLevel");

        // A setting of n shows the overlay on every (n+1)th session, e.g. n=2 gives sessions 0, 3,
        // 6; 0 means every session. Clamped to 0..100 so the modulus is never zero.
        var sessionGood = sessionNumber % (session + 1) == 0;
        var levelGood = levelNumber % (level + 1) == 0;

        return sessionGood && levelGood;
    }
}
