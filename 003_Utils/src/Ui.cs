/*
 * Static helpers that show and hide canvas groups, either at once, by a linear fade, or after the
 * child AnimatedUiElement animations. The fade and instant helpers kill the group's running tweens
 * first, so a newer call overrides one still playing. Hiding ends in SetActive, which disables a
 * Canvas on the object when there is one instead of deactivating it. Fade times scale with the
 * alpha still to cover, and every tween runs on unscaled time.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public static class Ui
{
    public static void Show(CanvasGroup group, bool fade = false, bool animated = true, float fadeSpeed = 1)
    {
        if (fade)
        {
            FadeIn(group, fadeSpeed);
        }
        else
        {
            MakeVisible(group);
        }

        if (animated)
        {
            PlayAppearAnimation(group.transform);
        }
    }

    public static void Hide(CanvasGroup group, bool fade = false, bool animated = true, float fadeSpeed = 1)
    {
        // Hide the UI immediately if there's no animation
        if (!fade && !animated)
        {
            MakeInvisible(group);
            return;
        }

        // With no fade, the placeholder ends in a FadeOut at speed 1000, which takes at most 0.2 /
        // 1000 = 0.0002 s.
        if (fade)
        {
            FadeOut(group, fadeSpeed);
        }
        else
        {
            // Use a dummy tween so that we can get an OnComplete callback and hide the UI after the animations are over.
            // It targets the group, so a Show before it ends kills it with the group's tweens.
            DOTween.To(() => 0f, (x) => {}, 0f, 0.2f).SetTarget(group).SetUpdate(true).OnComplete(() => FadeOut(group, 1000));

        }

        if (animated)
        {
            // Runs alongside the fade or placeholder, so the group stays visible while its
            // children animate out.
            PlayDisappearAnimation(group.transform);
        }
    }

    public static void FadeIn(CanvasGroup group, float speed = 1, bool nonInteractableTillFullyActive = false)
    {
        // Killing first keeps a pending FadeOut from later deactivating a group that is being
        // shown.
        group.DOKill();

        // A hidden group starts from alpha 0 so the fade runs its full length; a visible one fades
        // on from where it is.
        if (!IsActive(group.gameObject))
        {
            group.alpha = 0;
            SetActive(group.gameObject, true);
        }
        group.blocksRaycasts = true;
        group.interactable = !nonInteractableTillFullyActive;

        // Example: from alpha 0.4 at speed 1 the fade takes 0.6 * 0.2 = 0.12 s; at speed 2, 0.06
        // s.
        var tween = group.DOFade(1, (1 - group.alpha) * 0.2f / speed).SetEase(Ease.Linear).SetUpdate(true);
            
        if (nonInteractableTillFullyActive)
        {
            tween.OnComplete(() => group.interactable = true);
        }
    }

    public static void FadeOut(CanvasGroup group, float speed = 1)
    {
        group.DOKill();
        // Raycasts stop at once, so a fading group no longer catches input.
        group.blocksRaycasts = false;

        // Deactivation waits for the fade; a FadeIn before then kills the tween and cancels it.
        group.DOFade(0f, group.alpha * 0.2f / speed).SetEase(Ease.Linear).SetUpdate(true)
            .OnComplete(() => { SetActive(group.gameObject, false); });
    }

    public static void MakeVisible(CanvasGroup group)
    {
        group.DOKill();

        SetActive(group.gameObject, true);
        group.alpha = 1;
        group.blocksRaycasts = true;
    }

    public static void MakeInvisible(CanvasGroup group)
    {
        group.DOKill();

        SetActive(group.gameObject, false);
        group.alpha = 0;
        group.blocksRaycasts = false;
    }

    public static void PlayAppearAnimation(Transform parent)
    {
        AnimateElements(parent, true);
    }

    public static void PlayDisappearAnimation(Transform parent)
    {
        AnimateElements(parent, false);
    }

    public static bool IsActive(GameObject element)
    {
        // Make sure the gameobject is active. The parent canvases might not be active.
        if (!element.gameObject.activeInHierarchy)
        {
            return false;
        }

        // Only the nearest Canvas on the object or its parents is checked, which is how SetActive
        // hides objects that carry a Canvas; with none, the object counts as active.
        Canvas parentCanvas = element.GetComponentInParent<Canvas>();
        return !parentCanvas || parentCanvas.enabled;
    }

    public static void SetActive(GameObject element, bool active)
    {
        // Activate the gameobject
        if (active && !element.gameObject.activeSelf)
        {
            element.gameObject.SetActive(true);
        }

        // Don't deactivate the gameobject. Instead, disable its canvas.
        Canvas canvas = element.GetComponent<Canvas>();
        // The layer switches with the canvas: UI while shown, Default while hidden.
        if (canvas)
        {
            if (canvas.enabled != active)
            {
                canvas.enabled = active;
                Utils.DGameObject.SetLayer(canvas.gameObject, active ? "UI" : "Default", true);
            }
        }
        else if (!active && element.gameObject.activeSelf)
        {
            element.gameObject.SetActive(false);
        }
    }

    public static bool IsPointerOverGameObject()
    {
        if (IsPointerOverUIObject())
        {
            return true;
        }

        return false;
    }

    public static AnimationCurve GetElasticEase()
    {
        return App.GetUiElasticEase();
    }

    private static bool IsPointerOverUIObject()
    {
        // Raycasts through every raycaster at the mouse position; any hit counts as over UI.
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        var raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raycastResults);
        return raycastResults.Count > 0;
    }

    private static void AnimateElements(Transform parent, bool appear)
    {
        // Only active children are found, and the check below also skips disabled components and
        // ones under a disabled Canvas.
        var elements = parent.GetComponentsInChildren<AnimatedUiElement>();
        for (int i = 0; i < elements.Length; i++)
        {
            // Only animate the elements that are supposed to be animated in
            if (!IsAnimatedElementActive(elements[i])) continue;

            if (appear)
            {
                elements[i].Appear(false);
            }
            else
            {
                elements[i].Disappear(false);
            }
        }
    }

    private static bool IsAnimatedElementActive(AnimatedUiElement element)
    {
        return element && element.enabled && IsActive(element.gameObject);
    }
}
