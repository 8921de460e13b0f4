/*
 * Keeps an ad icon in step with whether a rewarded ad is ready. On enable it looks up its optional
 * child images the first time, re-applies the current state with a forced refresh, then asks the
 * ad manager every 0.2 seconds of real time. A change of state swaps the main icon for the
 * inactive icon and fades a loading spinner in or out, turning it while loading. The rotation
 * coroutine and the fade tween are kept in fields so each new state can stop the previous ones
 * first.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AdIcon : MonoBehaviour
{
    private const float LOADING_ICON_FADE_DURATION = 0.075f;

    Image icon;
    Image inactiveIcon;
    Image loadingIcon;
    bool hasInactiveIcon;
    bool hasLoadingIcon;
    /// <summary>
    /// Last applied state; SetState compares against it and skips unchanged states unless forced.
    /// </summary>
    State state;
    bool initialized;

    /// <summary>
    /// Handle of the running rotation so StopRotationCoroutine can stop it; null when no spinner is
    /// turning.
    /// </summary>
    Coroutine loadingIconRotationCoroutine;
    Tween loadingFadeTween;
    
    enum State
    {
        AVAILABLE, LOADING
    }

    void OnEnable()
    {
        CheckInit();

        // Clears any earlier polling loop so re-enabling never runs two monitors at once.
        StopAllCoroutines();
        // The spinner stopped with the object too, so the current state is shown again.
        SetState(state, true);
        StartCoroutine(MonitorAdAvailability());
    }

    void CheckInit()
    {
        if (initialized) return;

        icon = GetComponent<Image>();
        Transform inactiveIconTransform = transform.Find("InactiveIcon");
        // Both child images are optional; the flags let SetState skip whichever is absent.
        hasInactiveIcon = inactiveIconTransform != null;
        if (hasInactiveIcon)
        {
            inactiveIcon = inactiveIconTransform.GetComponent<Image>();
            Utils.DGameObject.SetActive(inactiveIcon.gameObject, true);
        }

        Transform loadingIconTransform = transform.Find("LoadingIcon");
        hasLoadingIcon = loadingIconTransform != null;
        if (hasLoadingIcon)
        {
            loadingIcon = transform.Find("LoadingIcon").GetComponent<Image>();
            Utils.DGameObject.SetActive(loadingIcon.gameObject, true);
        }

        if (!hasInactiveIcon && !hasLoadingIcon)
        {
            Debug.LogError("AdIcon has no inactive icon or loading icon at \"" + Utils.DGameObject.GetFullName(this.gameObject) + "\"");
        }

        // Forced so the icons and the spinner alpha take the available look at once, with no fade.
        SetState(State.AVAILABLE, true);

        initialized = true;
    }

    IEnumerator MonitorAdAvailability()
    {
        // Real-time waits keep the polling going even when the time scale is zero.
        yield return new WaitForSecondsRealtime(0.1f);

        while (true)
        {
            bool isAvailable = AdManager.instance.IsRewardedAdReady();

            State state = isAvailable ? State.AVAILABLE : State.LOADING;
            SetState(state);

            yield return new WaitForSecondsRealtime(0.2f);
        }

    }

    void SetState(State state, bool forceRefresh = false)
    {
        // Unchanged states return here, so the repeated poll only does work when readiness flips.
        if (this.state == state && !forceRefresh) return;

        this.state = state;

        if (hasInactiveIcon)
        {
            SetImageEnabled(icon, state == State.AVAILABLE);
            SetImageEnabled(inactiveIcon, state == State.LOADING);
        }

        if (hasLoadingIcon)
        {
            // When going to available the spinner stays enabled here so its fade-out can play; the
            // tween's completion disables it.
            if (state == State.LOADING || forceRefresh)
            {
                SetImageEnabled(loadingIcon, state == State.LOADING);
                ResetLoadingRotation();
            }

            // Stopping first keeps at most one rotation running; a new one starts below only for
            // LOADING.
            StopRotationCoroutine();

            if (!forceRefresh)
            {
                loadingFadeTween = loadingIcon.DOFade(state == State.LOADING ? 1 : 0, LOADING_ICON_FADE_DURATION).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() =>
                {
                    // Checks the state this call set, so a finished fade-out hides the spinner and
                    // resets its angle.
                    if (state == State.AVAILABLE)
                    {
                        SetImageEnabled(loadingIcon, state == State.LOADING);
                        ResetLoadingRotation();
                    }
                });
            }
            else
            {
                // A forced refresh sets the alpha directly, so it matches the enabled state
                // without a tween.
                Color c = loadingIcon.color;
                c.a = state == State.LOADING ? 1 : 0;
                loadingIcon.color = c;
            }

            
            
            if (state == State.LOADING)
            {
                loadingIconRotationCoroutine = StartCoroutine(RotateLoadingIcon());
            }
        }
    }

    IEnumerator RotateLoadingIcon()
    {
        while (true)
        {
            Vector3 r = loadingIcon.transform.localEulerAngles;
            // Steps 45 degrees every 0.1 s: eight positions per turn, a full turn each 0.8
            // seconds.
            r.z -= 45;
            loadingIcon.transform.localEulerAngles = r;
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    void StopRotationCoroutine()
    {
        try
        {
            if (loadingIconRotationCoroutine != null)
            {
                StopCoroutine(loadingIconRotationCoroutine);
            }
        }
        catch (System.Exception)
        {
            // ignored
        }
        // Cleared even if stopping threw, so a later call does not stop an old handle.
        loadingIconRotationCoroutine = null;
    }

    void ResetLoadingRotation()
    {
        loadingIcon.transform.localEulerAngles = Vector3.zero;
        // Also kills a running fade so it cannot later overwrite the alpha.
        loadingFadeTween?.Kill();
    }

    static void SetImageEnabled(Image target, bool enabled)
    {
        if (target.enabled != enabled)
        {
            target.enabled = enabled;
        }
    }
}
