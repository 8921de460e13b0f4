/*
 * Drives scale and rotation tweens for a UI element: an elastic grow on Appear, a quick shrink on
 * Disappear, a press bounce on OnToggle, and a looping pulse (HIGH) or wobble (SUPER) chosen by
 * importance. These methods share one DOTween sequence plus a separate hold tweener, so each new
 * animation kills the previous one first, and currentSequenceType records which kind is running so
 * press and release can kill or pause it. When clickable, a nested ClickHandler is added on
 * enable; it shrinks the element while pressed and, a frame after release, fires the child
 * Button's onClick if the button did not fire itself. Importance animations requested while
 * Ui.IsActive reports the object inactive wait until OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimatedUiElement : MonoBehaviour
{
    public enum Importance { NORMAL, HIGH, SUPER }
    /// <summary>
    /// Records which animation owns sequence; HIGH and SUPER are endless loops, so a press pauses
    /// them instead of killing them.
    /// </summary>
    private enum SequenceType { APPEAR, DISAPPEAR, TOGGLE, HIGH, SUPER }
    public bool DoAppear { get { return doAppear; } set { doAppear = value; } }
    [SerializeField]
    private Importance importance = Importance.NORMAL;
    [SerializeField]
    private bool doAppear = true;
    [SerializeField]
    private bool clickable = false;
    /// <summary>
    /// Every new animation kills whatever sequence is stored here before replacing it.
    /// </summary>
    private Sequence sequence = null;
    /// <summary>
    /// Press and release scale tween, kept apart from sequence so a paused loop can resume after
    /// release.
    /// </summary>
    private Tweener holdTweener = null;
    /// <summary>
    /// Captured only when the ClickHandler is first added, and restored on some later enables.
    /// </summary>
    private Vector3 initialScale;
    private SequenceType currentSequenceType;
    private Button button;
    /// <summary>
    /// Set by the button's own onClick; CheckClick reads it so a single release never triggers two
    /// clicks.
    /// </summary>
    private bool buttonClickHandled;

    private void OnEnable()
    {
        // Resets scale to 1 and rotation to 0, so an element disabled mid-tween does not come back
        // half scaled or tilted.
        KillAnimation();
        // Setup runs only while no ClickHandler exists, so in practice just on the first enable.
        if (clickable && gameObject.GetComponent<ClickHandler>() == null)
        {
            gameObject.AddComponent<ClickHandler>();

            initialScale = transform.localScale;

            button = GetComponentInChildren<Button>();
            if (button != null)
            {
                button.onClick.AddListener(OnButtonClick);
            }
            buttonClickHandled = false;
        }
        else if (clickable && GetComponent<EventTrigger>() != null)
        {
            // Reached only when a ClickHandler already exists and an EventTrigger is present; it
            // restores the scale captured at first setup.
            transform.localScale = initialScale;
        }
        // A PlayImportanceAnimation call made while inactive set this flag, so the loop starts now
        // instead.
        if (waitingToPlayAnimation)
        {
            waitingToPlayAnimation = false;
            PlayImportanceAnimation();
        }
    }

    /// <summary>
    /// Starts from zero width and height and springs back to 1, with Y taking 0.6 s and X 0.66 s,
    /// so the width settles slightly after the height; Z stays 1.
    /// </summary>
    public void Appear(bool force = false)
    {
        if (!doAppear && !force)
        {
            return;
        }
        sequence?.Kill();
        holdTweener?.Kill();
        transform.localScale = new Vector3(0, 0, 1);
        transform.localEulerAngles = new Vector3(0, 0, 0);
        sequence = DOTween.Sequence();
        float duration = 0.6f;
        var elasticEase = Ui.GetElasticEase();
        sequence.Append(transform.DOScaleY(1, duration).SetEase(elasticEase));
        sequence.Join(transform.DOScaleX(1, duration * 1.1f).SetEase(elasticEase));
        sequence.SetUpdate(true);
        if (importance != Importance.NORMAL)
        {
            // For HIGH or SUPER the loop starts at 0.33 s (0.6 × 0.55), partway through the grow;
            // PlayImportanceAnimation kills this sequence and snaps the scale to 1.
            sequence.InsertCallback(duration * .55f, PlayImportanceAnimation);
        }
        currentSequenceType = SequenceType.APPEAR;
    }

    /// <summary>
    /// Shrinks all three axes to 0 over 0.16 s with a back-in ease.
    /// </summary>
    public void Disappear(bool force = false)
    {
        if (!doAppear && !force)
        {
            return;
        }
        holdTweener?.Kill();
        sequence?.Kill();
        sequence = DOTween.Sequence();
        sequence.Append(transform.DOScale(0, 0.16f).SetEase(Ease.InBack));
        sequence.SetUpdate(true);
        currentSequenceType = SequenceType.DISAPPEAR;
    }

    /// <summary>
    /// Applies the same gating as Appear, then stops all tweens and collapses X and Y at once
    /// without animation.
    /// </summary>
    public void SetInvisible(bool force = false)
    {
        if (!doAppear && !force)
        {
            return;
        }
        holdTweener?.Kill();
        sequence?.Kill();
        transform.localScale = new Vector3(0, 0, 1);
    }

    /// <summary>
    /// Restarts the importance animation when the level changes or when no sequence is active, so
    /// repeated calls with the same level leave a running loop alone. With NORMAL it only stops the
    /// sequence and resets the transform.
    /// </summary>
    public void SetImportance(Importance importance)
    {
        if (this.importance != importance || sequence == null || (sequence != null && !sequence.IsActive()))
        {
            this.importance = importance;
            PlayImportanceAnimation();
        }
    }

    /// <summary>
    /// Dips to 0.9 in 0.075 s, then springs back to 1 over 0.4 s; for HIGH or SUPER the loop
    /// resumes once the bounce completes.
    /// </summary>
    public void OnToggle()
    {
        sequence?.Kill();
        sequence = DOTween.Sequence();
        sequence.Append(transform.DOScale(0.9f, 0.075f));
        sequence.Append(transform.DOScale(1f, 0.4f).SetEase(Ui.GetElasticEase()));
        sequence.SetUpdate(true);
        if (importance != Importance.NORMAL)
        {
            sequence.OnComplete(PlayImportanceAnimation);
        }
        currentSequenceType = SequenceType.TOGGLE;
    }

    public void KillAnimation()
    {
        holdTweener?.Kill();
        sequence?.Kill();
        transform.localScale = new Vector3(1, 1, 1);
        transform.localEulerAngles = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Called by ClickHandler on pointer down; the press is ignored when the parent has a
    /// CanvasGroup that is not interactable.
    /// </summary>
    private void OnHold()
    {
        if (transform.parent.GetComponent<CanvasGroup>() != null && !transform.parent.GetComponent<CanvasGroup>().interactable)
        {
            return;
        }
        // One-shot animations are dropped, and looping ones are paused so that OnRelease can
        // restart them.
        switch (currentSequenceType)
        {
            case SequenceType.APPEAR:
            case SequenceType.DISAPPEAR:
            case SequenceType.TOGGLE:
                sequence?.Kill();
                break;
            case SequenceType.HIGH:
            case SequenceType.SUPER:
                sequence?.Pause();
                break;
        }
        holdTweener?.Kill();
        holdTweener = GetComponent<RectTransform>().DOScale(0.9f, 0.1f).SetEase(Ease.OutQuad).SetUpdate(true);
    }

    /// <summary>
    /// Has no interactable check, so a release always scales the element back to 1.
    /// </summary>
    private void OnRelease()
    {
        switch (currentSequenceType)
        {
            case SequenceType.APPEAR:
            case SequenceType.DISAPPEAR:
            case SequenceType.TOGGLE:
                sequence?.Kill();
                break;
            case SequenceType.HIGH:
            case SequenceType.SUPER:
                // Replays the paused loop from its beginning, including its opening interval.
                sequence?.Restart(true);
                break;
        }
        holdTweener?.Kill();
        holdTweener = GetComponent<RectTransform>().DOScale(1, 0.1f).SetEase(Ease.OutQuad).SetUpdate(true);
    }

    private void PlayImportanceAnimation()
    {
        sequence?.Kill();
        // While inactive it only sets the flag, and OnEnable starts the animation later.
        if (!Ui.IsActive(gameObject))
        {
            waitingToPlayAnimation = true;
            return;
        }
        ResetTransform();
        sequence = DOTween.Sequence();
        // Each 1.35 s pass waits 1 s, then pulses to 1.1 and back over 0.35 s, repeating forever.
        if (importance == Importance.HIGH)
        {
            float pulseDuration = 0.35f;
            float interval = 1f;
            float scaleOffset = 0.1f;
            Ease ease = Ease.InOutQuad;
            sequence.AppendInterval(interval);
            sequence.Append(transform.DOScale(1 + scaleOffset, pulseDuration / 2).SetEase(ease));
            sequence.Append(transform.DOScale(1, pulseDuration / 2).SetEase(ease));
            sequence.SetLoops(-1, LoopType.Restart);
            sequence.SetUpdate(true);
            currentSequenceType = SequenceType.HIGH;
            return;
        }
        // The rotations add up: +5, −10, +10, −10, +5 degrees, 0.14 s each, which sums to zero so
        // every pass ends at its starting angle. One pass lasts 1.4 s (0.35 + 0.7 + 0.35).
        if (importance == Importance.SUPER)
        {
            float shakeDuration = 0.7f;
            float interval = 0.7f;
            float scaleOffset = 0.075f;
            float angle = -10f;
            Ease ease = Ease.OutQuad;
            sequence.AppendInterval(interval / 2);
            sequence.Append(transform.DOLocalRotate(new Vector3(0, 0, -angle / 2), shakeDuration / 5, RotateMode.LocalAxisAdd).SetEase(ease));
            sequence.Append(transform.DOLocalRotate(new Vector3(0, 0, angle), shakeDuration / 5, RotateMode.LocalAxisAdd).SetEase(ease));
            sequence.Append(transform.DOLocalRotate(new Vector3(0, 0, -angle), shakeDuration / 5, RotateMode.LocalAxisAdd).SetEase(ease));
            sequence.Append(transform.DOLocalRotate(new Vector3(0, 0, angle), shakeDuration / 5, RotateMode.LocalAxisAdd).SetEase(ease));
            sequence.Append(transform.DOLocalRotate(new Vector3(0, 0, -angle / 2), shakeDuration / 5, RotateMode.LocalAxisAdd).SetEase(ease));
            sequence.AppendInterval(interval / 2);
            // Grows to 1.075 from 0.175 s to 0.35 s, finishing exactly when the shake begins.
            sequence.Insert(interval / 4, transform.DOScale(1 + scaleOffset, interval / 4).SetEase(ease));
            // Duration is read before SetLoops, so it covers one pass (1.4 s): the scale returns
            // to 1 from 1.05 s to 1.225 s, just after the shake ends.
            sequence.Insert(sequence.Duration(true) - interval / 2, transform.DOScale(1, interval / 4).SetEase(ease));
            sequence.SetLoops(-1, LoopType.Restart);
            sequence.SetUpdate(true);
            currentSequenceType = SequenceType.SUPER;
        }
    }

    private void ResetTransform()
    {
        transform.localScale = new Vector3(1, 1, 1);
        transform.localEulerAngles = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Stops the tweens without resetting the transform; OnEnable resets it.
    /// </summary>
    private void OnDisable()
    {
        sequence?.Kill();
        holdTweener?.Kill();
    }

    private void OnButtonClick()
    {
        buttonClickHandled = true;
    }

    /// <summary>
    /// Added at runtime to the same object; it forwards pointer down and up to the owner and fires
    /// the button's click when the button did not fire it itself.
    /// </summary>
    private class ClickHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private AnimatedUiElement owner;
        private Vector2 pointerDownPosition;

        public void OnPointerDown(PointerEventData eventData)
        {
            CheckOwner();
            owner.OnHold();
            // Plays on every press, even when OnHold ignored it.
            AudioManager.Sfx.Play("click");
            owner.buttonClickHandled = false;
            if (owner.button != null)
            {
                // Removing before adding keeps the listener registered for this press without
                // stacking up duplicates.
                owner.button.onClick.RemoveListener(owner.OnButtonClick);
                owner.button.onClick.RemoveListener(owner.OnButtonClick);
                owner.button.onClick.AddListener(owner.OnButtonClick);
            }
            pointerDownPosition = eventData.position;
            // Cancels a CheckClick still pending from an earlier release.
            StopAllCoroutines();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            CheckOwner();
            owner.OnRelease();
            if (owner.button != null && owner.button.interactable)
            {
                StopAllCoroutines();
                StartCoroutine(CheckClick(eventData.position));
            }
        }

        private void CheckOwner()
        {
            if (owner == null)
            {
                owner = GetComponent<AnimatedUiElement>();
            }
        }

        /// <summary>
        /// Waits one frame so the Button's own onClick, if it fires on this release, can set
        /// buttonClickHandled first. Only otherwise does it invoke onClick, and only if the pointer
        /// moved less than 5 screen units, since larger moves count as drags.
        /// </summary>
        private IEnumerator CheckClick(Vector2 position)
        {
            yield return 0;
            if (owner.button != null && !owner.buttonClickHandled)
            {
                // check for minimum drag distance
                if (Vector2.Distance(pointerDownPosition, position) < 5)
                {
                    owner.button.onClick.Invoke();
                }
                owner.buttonClickHandled = true;
            }
        }
    }

    /// <summary>
    /// Set when PlayImportanceAnimation runs while inactive, and cleared by OnEnable.
    /// </summary>
    private bool waitingToPlayAnimation;
}
