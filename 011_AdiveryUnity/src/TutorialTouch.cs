/*
 * Shows an animated touch hint for the tutorial, driven by the events registered in Start. The
 * hint is hidden at start and on Init, appears and follows a looping path when progression starts,
 * and is hidden shortly after the player starts, with its movement stopped a second later.
 */
using System.Collections;
using UnityEngine;

using CoreEvents = Events.Core;

using DG.Tweening;


using PlayerEvents = Events.Game;

public class TutorialTouch : MonoBehaviour
{
    Transform touch;
    Vector3 initialPosition;

    private void Start()
    {
        EventManager.instance.AddListener<CoreEvents.Init>(this, OnInit);

        EventManager.instance.AddListener<Events.Progression.Start>(this, OnPlay);
        EventManager.instance.AddListener<PlayerEvents.PlayerStart>(this, OnPlayerStart);

        touch = transform.Find("Touch");
        initialPosition = touch.localPosition;
        Ui.MakeInvisible(GetComponent<CanvasGroup>());
    }

    void OnInit()
    {
        // Cancels a pending hide from OnPlayerStartInternal.
        StopAllCoroutines();
        Ui.MakeInvisible(GetComponent<CanvasGroup>());
    }

    void OnPlay()
    {
        Ui.Show(GetComponent<CanvasGroup>());
        touch.DOKill();
        touch.localPosition = initialPosition;
        var loop = transform.Find("Loop").GetComponent<RectTransform>();
        float width = loop.sizeDelta.x;
        // The path height is three quarters of the Loop width, for example 150 for a width of 200.
        float height = 0.75f * width;
        var centralPointLocal = touch.localPosition;
        // Six points make two cubic Bézier segments, out by width to the right and back to the
        // start; each lap takes 2 s, repeats forever and ignores time scale.
        Vector3[] pathLocal = new Vector3[]
        {
            centralPointLocal + new Vector3(width, 0, 0),
            Vector3.down * height,
            Vector3.up * height,
            centralPointLocal,
            Vector3.down * height,
            Vector3.up * height,
        };
        touch.DOLocalPath(pathLocal, 2, PathType.CubicBezier, PathMode.Ignore).SetLoops(-1).SetUpdate(true).SetEase(Ease.Linear);
    }

    void OnPlayerStart()
    {
        StartCoroutine(OnPlayerStartInternal());
    }

    IEnumerator OnPlayerStartInternal()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        Ui.Hide(GetComponent<CanvasGroup>());
        yield return new WaitForSecondsRealtime(1);
        touch.DOKill();
    }
}
