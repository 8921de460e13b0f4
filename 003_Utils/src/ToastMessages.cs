/*
 * Shows one pooled toast at a time. Each new message cancels the previous display coroutine, fades
 * out any toast still on screen, then slides a fresh one up, holds it, fades it and returns it to
 * the pool. Timing uses realtime waits and tweens with SetUpdate(true), so toasts keep running
 * even at timeScale zero. A looping coroutine enables the canvas and its camera only while the
 * child count shows a toast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ToastMessages : ObjectPool
{

    public static ToastMessages instance;

    private const float APPEAR_DURATION = 0.25f;

    private const float STAY_DURATION = 1f;

    private const float DISAPPEAR_DURATION = 0.25f;

    private const float FORCE_DISAPPEAR_DURATION = 0.15f;

    private Camera camera;

    private Canvas canvas;

    private List<Coroutine> messageCoroutines;

    protected override void Init()
    {
        Singleton.Singleton.SetInstance(this, ref instance);

        // Expects the camera somewhere under the grandparent and the Canvas on the direct parent;
        // both start disabled.
        camera = transform.parent.parent.GetComponentInChildren<Camera>();
        canvas = transform.parent.GetComponent<Canvas>();
        camera.enabled = false;
        canvas.enabled = false;

        messageCoroutines = new List<Coroutine>();

        StartCoroutine(UpdateVisibility());
    }

    public void ShowMessage(string message)
    {
        // Stopping the old coroutine means its toast never reaches its own Recycle call, so the
        // loop in ShowMessageInternal fades and recycles it instead.
        StopMessageCoroutines();
        var coroutine = StartCoroutine(ShowMessageInternal(message));
        messageCoroutines.Add(coroutine);
    }

    private IEnumerator ShowMessageInternal(string message)
    {
        for (var i = 0; i < transform.childCount; i++)
        {
            // Children without a ReusableObject are skipped; each remaining child fades out in
            // 0.15 s and is recycled in the tween's completion callback.
            if (transform.GetChild(i).GetComponent<ReusableObject>() == null) continue;
            var t = transform.GetChild(i).gameObject;
            var toastCanvasGroup = t.GetComponent<CanvasGroup>();
            toastCanvasGroup.DOKill();
            toastCanvasGroup.DOFade(0, FORCE_DISAPPEAR_DURATION).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() => { Recycle(t); });
        }

        var newObject = GetToastMessage(transform);
        var text = newObject.transform.Find("Text")
            .GetComponent<TextMeshProUGUI>();
        text.text = message;
        // Forcing the mesh update makes textBounds reflect the new text in this same frame.
        text.ForceMeshUpdate();
        var panel = newObject.transform.Find("Panel")
            .GetComponent<RectTransform>();
        var textBounds = text.textBounds;
        // Adds 10 units of padding on each side horizontally and 5 vertically, so text of 200 by
        // 30 gives a 220 by 40 panel.
        panel.sizeDelta = new Vector2(textBounds.size.x + 20, textBounds.size.y + 10);

        var canvasGroup = newObject.GetComponent<CanvasGroup>();
        canvasGroup.DOKill();
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, APPEAR_DURATION).SetEase(Ease.Linear).SetUpdate(true);

        float initialAnchor = 0;
        float finalAnchor = 100;

        var trans = newObject.GetComponent<RectTransform>();
        trans.DOKill();
        trans.anchoredPosition = new Vector2(trans.anchoredPosition.x, initialAnchor);
        // The toast slides from anchored y 0 to 100 while it fades in, both over 0.25 s, so its
        // full life is 0.25 + 1 + 0.25 = 1.5 s before recycling.
        trans.DOAnchorPos3DY(finalAnchor, APPEAR_DURATION).SetEase(Ease.OutQuart).SetUpdate(true);

        yield return new WaitForSecondsRealtime(APPEAR_DURATION);
        yield return new WaitForSecondsRealtime(STAY_DURATION);

        canvasGroup.DOFade(0, DISAPPEAR_DURATION).SetEase(Ease.Linear).SetUpdate(true);

        yield return new WaitForSecondsRealtime(DISAPPEAR_DURATION);

        Recycle(newObject);
    }

    private GameObject GetToastMessage(Transform parent)
    {
        return GetObject("toast-message", parent);
    }

    private IEnumerator UpdateVisibility()
    {
        while (true)
        {
            // A single child counts as empty, so the display turns on only with two or more
            // children. The camera.enabled checks make each branch run once per change, and a
            // count of 0 leaves the current state as it is.
            if (transform.childCount > 1 && !camera.enabled)
            {
                camera.enabled = true;
                canvas.enabled = true;
            }
            else if (transform.childCount == 1 && camera.enabled)
            {
                camera.enabled = false;
                canvas.enabled = false;
            }

            yield return 0;
        }
    }

    private void StopMessageCoroutines()
    {
        for (var i = 0; i < messageCoroutines.Count; i++)
        {
            try
            {
                // Each stop is wrapped in a try block so that one failure does not keep the list
                // from being cleared.
                StopCoroutine(messageCoroutines[i]);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        messageCoroutines.Clear();
    }
}
