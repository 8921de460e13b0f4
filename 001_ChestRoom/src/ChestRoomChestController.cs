/*
 * Animates one selectable chest in a chest-room menu with DOTween. The chest spins in after a
 * staggered delay, then loops an idle rotation and a squash breathe; when it is picked, a
 * key-and-lid sequence plays sounds, effects and haptics before the model shrinks away. Init must
 * run first: it locates the child transforms and records their starting values once, and on later
 * calls it kills running sequences and restores those values. OnClick stops the idle loops, while
 * OnOtherClick and OnOtherClickOver pause and resume idle rotation on chests that were not chosen.
 * Every tween uses independent update, so it runs regardless of Time.timeScale.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class ChestRoomChestController : MonoBehaviour
{


    /// <summary>
    /// Length of the tweens that ease the chest back to its recorded rotation or scale, also reused
    /// as the squash length when the key turns.
    /// </summary>
    private const float ANIMATION_RETURN_DURATION = 0.2f;

    /// <summary>
    /// Per-slot stagger in seconds; the appear wait is indexInMenu times this, so slot 3 waits 0.09
    /// s.
    /// </summary>
    private const float ELEMENT_DELAY = 0.03f;

    /// <summary>
    /// Used only as a time in OnClick, both as an offset back from the sequence end and as the
    /// lid-swing length of 0.1 s.
    /// </summary>
    private const float BREATHE_SCALE_CHANGE = 0.1f;

    private Sequence appearSequence;

    private Sequence chestRotateSequence;

    private Sequence chestBreatheSequence;

    private Sequence openSequence;

    private Transform model;

    private Transform chest;

    private Transform chestTop;

    private Transform chestBottom;

    private Transform closedChest;

    private Transform key;

    private Transform shadow;

    /// <summary>
    /// Set on the first Init so later calls restore the recorded transforms instead of capturing
    /// values left changed by earlier animations.
    /// </summary>
    private bool initialized;

    private Vector3 initialKeyPosition;

    private Vector3 initialKeyAngles;

    private Vector3 initialChestPosition;

    private Vector3 initialChestAngles;

    private Vector3 initialChestScale;

    private Vector3 initialChestTopPosition;

    private Vector3 initialChestTopAngles;

    private Vector3 initialModelPosition;

    private Vector3 initialModelAngles;

    private Vector3 initialModelScale;

    private Vector3 initialShadowScale;

    private GameObject effects;

    private GameObject defaultEffect;

    private GameObject specialEffect;

    /// <summary>
    /// True once this chest is chosen; the idle-animation entry points check it and return, so no
    /// loop restarts on an opened chest.
    /// </summary>
    private bool clicked;

    private int indexInMenu;

    private Tween returnRotationTween;

    /// <summary>
    /// Holds either the scale reset from StopBreathing or the rotate-back from OnOtherClick, so
    /// starting one kills the other.
    /// </summary>
    private Tween returnScaleTween;

    public void Init(int indexInMenu)
    {
        this.indexInMenu = indexInMenu;

        model = transform.Find("Button/Model");
        chest = model.Find("Chest");
        chestTop = chest.Find("Top");
        chestBottom = chest.Find("Bottom");
        closedChest = chest.Find("Closed");
        key = model.Find("Key");
        shadow = transform.Find("Button/Shadow");

        if(!initialized)
        {
            initialKeyPosition = key.localPosition;
            initialKeyAngles = key.localEulerAngles;
            initialChestPosition = chest.localPosition;
            initialChestAngles = chest.localEulerAngles;
            initialChestScale = chest.localScale;
            initialChestTopPosition = chestTop.localPosition;
            initialChestTopAngles = chestTop.localEulerAngles;
            initialModelPosition = model.localPosition;
            initialModelAngles = model.localEulerAngles;
            initialModelScale = model.localScale;
            initialShadowScale = shadow.localScale;
            initialized = true;
        }
        else
        {
            // Kill before restoring so no running tween overwrites the restored values on its next
            // update.
            appearSequence?.Kill();
            chestRotateSequence?.Kill();
            chestBreatheSequence?.Kill();
            openSequence?.Kill();

            key.localPosition = initialKeyPosition;
            key.localEulerAngles = initialKeyAngles;
            chest.localPosition = initialChestPosition;
            chest.localEulerAngles = initialChestAngles;
            chest.localScale = initialChestScale;
            chestTop.localPosition = initialChestTopPosition;
            chestTop.localEulerAngles = initialChestTopAngles;
            model.localPosition = initialModelPosition;
            model.localEulerAngles = initialModelAngles;
            model.localScale = initialModelScale;
            shadow.localScale = initialShadowScale;
        }

        // The key starts hidden and lowered to local y -274; OnClick grows it and brings it back
        // to its recorded height.
        key.localScale = new Vector3(0f, 0f, 0f);
        var position = key.localPosition;
        position.y = -274f;
        key.localPosition = position;
        clicked = false;

        // Only the closed mesh shows until click; OnClick swaps in the separate top and bottom so
        // the lid can swing.
        chestTop.gameObject.SetActive(false);
        chestBottom.gameObject.SetActive(false);
        closedChest.gameObject.SetActive(true);

        PlayAppearAnimation();

        effects = transform.Find("Effects").gameObject;
        effects.SetActive(false);
        defaultEffect = effects.transform.Find("Default").gameObject;
        specialEffect = effects.transform.Find("Special").gameObject;
    }

    public float OnClick(bool specialReward)
    {
        clicked = true;
        VibrationManager.Selection();

        StopAppearAnimation();
        StopRotating();
        StopBreathing();

        chestTop.gameObject.SetActive(true);
        chestBottom.gameObject.SetActive(true);
        closedChest.gameObject.SetActive(false);

        // Timeline: the key grows and rises from 0 to 0.25 s, slides in until 0.55 s, the key
        // sound plays at 0.6 s, the key turns until 0.75 s, then the chest squashes from 0.77 to
        // 0.97 s while the key dips 6 units.
        openSequence = DOTween.Sequence();

        openSequence.Append(key.DOScale(1f, 0.25f));
        openSequence.Insert(0f, key.DOLocalMoveY(initialKeyPosition.y, 0.25f));
        openSequence.Append(key.DOLocalMove(new Vector3(-15.7f, initialKeyPosition.y, -80.8f), 0.3f).SetEase(Ease.InQuad));
        openSequence.AppendInterval(0.05f);
        openSequence.AppendCallback(() =>
        {
            AudioManager.Sfx.Play("chest-room", "key");
        });
        openSequence.Append(key.DOLocalRotate(new Vector3(0f, 0f, 90f), 0.15f).SetEase(Ease.InQuad));
        openSequence.AppendInterval(0.02f);
        openSequence.Append(chest.DOScaleY(0.8f, ANIMATION_RETURN_DURATION));
        openSequence.Insert(openSequence.Duration() - ANIMATION_RETURN_DURATION, key.DOLocalMoveY(initialKeyPosition.y - 6f, ANIMATION_RETURN_DURATION));
        // The shake starts at 0.87 s and lasts 0.4 s, stretching the sequence to 1.27 s, so the
        // reward sound inserted next at Duration() minus 0.1 plays at 1.17 s.
        openSequence.Insert(openSequence.Duration() - BREATHE_SCALE_CHANGE, chest.DOShakePosition(0.4f, 2f, 30, 90f, false, false));

        if(specialReward)
        {
            openSequence.InsertCallback(openSequence.Duration() - BREATHE_SCALE_CHANGE, () =>
            {
                AudioManager.Sfx.Play("chest-room", "special");
            });
        }
        else
        {
            openSequence.InsertCallback(openSequence.Duration() - BREATHE_SCALE_CHANGE, () =>
            {
                AudioManager.Sfx.Play("chest-room", "gem");
            });
        }

        // Sent as soon as OnClick runs, not when the sequence reaches this point.
        Journey.Send("ChestRoomChestOpen");

        var duration = BREATHE_SCALE_CHANGE;
        // The lid swings open from 1.27 to 1.37 s while the chest unsquashes and the key returns;
        // the key's shrink from 1.32 to 1.47 s sets where the effects callback lands.
        openSequence.Append(chestTop.DOLocalRotate(new Vector3(-100f, 0f, 0f), duration, RotateMode.LocalAxisAdd).SetEase(Ease.InQuad));
        openSequence.Insert(openSequence.Duration() - duration, chest.DOScaleY(1f, duration));
        openSequence.Insert(openSequence.Duration() - duration, key.DOLocalMoveY(initialKeyPosition.y, duration));
        openSequence.Insert(openSequence.Duration() - duration / 2f, key.DOScale(0f, 0.15f));
        openSequence.AppendCallback(() =>
        {
            defaultEffect.SetActive(true);
            specialEffect.SetActive(specialReward);
            effects.SetActive(true);
            VibrationManager.Heavy();
        });
        // Hold after the effects start; a special reward adds 0.1 s, so the model begins shrinking
        // at 1.82 s or 1.92 s.
        openSequence.AppendInterval(0.35f);

        if(specialReward)
        {
            openSequence.AppendInterval(BREATHE_SCALE_CHANGE);
        }

        var modelDuration = 0.3f;
        // Over 0.3 s the model shrinks, spins a full turn and drops 70 units while the shadow
        // shrinks with it.
        openSequence.Append(model.DOScale(0f, modelDuration));
        openSequence.Insert(openSequence.Duration() - modelDuration, model.DOLocalRotate(new Vector3(0f, 360f, 0f), modelDuration, RotateMode.LocalAxisAdd));
        openSequence.Insert(openSequence.Duration() - modelDuration, model.DOLocalMoveY(initialModelPosition.y - 70f, modelDuration));
        openSequence.Insert(openSequence.Duration() - modelDuration, shadow.DOScale(0f, modelDuration));
        openSequence.SetUpdate(true);

        // Returns seconds from the click until the model starts vanishing, 1.82 or 1.92, not the
        // full sequence length.
        return openSequence.Duration() - modelDuration;
    }

    public void OnOtherClick()
    {
        if(clicked)
        {
            return;
        }

        // While the appear spin runs it alone drives rotation; the idle loops start only when it
        // completes.
        if(appearSequence != null && appearSequence.IsActive())
        {
            return;
        }

        // Only rotation is reset; breathing keeps running on the chest that was not chosen.
        chestRotateSequence?.Kill();
        returnScaleTween?.Kill();
        returnScaleTween = chest.DOLocalRotate(initialChestAngles, ANIMATION_RETURN_DURATION).SetUpdate(true);
    }

    public void OnOtherClickOver()
    {
        if(clicked)
        {
            return;
        }

        // The idle loops restart only if stopped, and rotation resumes with a stagger offset
        // through the delayed flag.
        if(chestRotateSequence == null || !chestRotateSequence.IsActive())
        {
            PlayRotateAnimation(true);
        }

        if(chestBreatheSequence == null || !chestBreatheSequence.IsActive())
        {
            PlayBreatheAnimation();
        }
    }

    private void PlayAppearAnimation()
    {
        StartCoroutine(PlayAppearAnimationInternal());
    }
    private IEnumerator PlayAppearAnimationInternal()
    {
        // Zero scale hides the chest during the stagger wait; the realtime wait matches tweens
        // that ignore timeScale.
        chest.localScale = new Vector3(0f, 0f, 0f);
        yield return new WaitForSecondsRealtime(indexInMenu * ELEMENT_DELAY);
        // Ends at 95% width and 105% height, the same squash PlayBreatheAnimation starts from, so
        // breathing begins without a jump.
        var startScale = initialChestScale;
        startScale.x *= 0.95f;
        startScale.y *= 1.05f;
        appearSequence = DOTween.Sequence();
        var duration = 0.7f;
        appearSequence.Append(chest.DOScale(startScale, duration));
        appearSequence.Insert(appearSequence.Duration() - duration, chest.DOLocalRotate(new Vector3(0f, -360f, 0f), duration, RotateMode.LocalAxisAdd));
        appearSequence.SetUpdate(true);
        appearSequence.OnComplete(OnAppearAnimationComplete);
    }

    private void StopAppearAnimation()
    {
        appearSequence?.Kill();
    }

    private void OnAppearAnimationComplete()
    {
        PlayRotateAnimation(false);
        PlayBreatheAnimation();
    }

    private void PlayRotateAnimation(bool delayed)
    {
        // Kill before the clicked check so a call after selection still stops any leftover loop.
        chestRotateSequence?.Kill();

        if(clicked)
        {
            return;
        }

        // One 3.2 s cycle: wait 1 s, wind up -30 degrees, spin +390 with OutQuart for a net full
        // turn, then wait 1 s; it loops forever.
        chestRotateSequence = DOTween.Sequence();
        chestRotateSequence.AppendInterval(1f);
        chestRotateSequence.Append(chest.DOLocalRotate(new Vector3(0f, -30, 0f), ANIMATION_RETURN_DURATION, RotateMode.LocalAxisAdd));
        chestRotateSequence.Append(chest.DOLocalRotate(new Vector3(0f, 390f, 0f), 1f, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuart));
        chestRotateSequence.AppendInterval(1f);
        chestRotateSequence.SetLoops(-1);
        chestRotateSequence.SetUpdate(true);

        if(delayed)
        {
            // Jumps into the cycle and plays; slot 2 starts 0.18 s in and slot 8 at 0, so resumed
            // chests turn in a staggered order.
            chestRotateSequence.Goto((8 - indexInMenu) * ELEMENT_DELAY, true);
        }
    }

    private void StopRotating()
    {
        chestRotateSequence?.Kill();
        returnRotationTween?.Kill();
        // Kept in its own field so a repeat call replaces the rotate-back rather than stacking
        // another one.
        returnRotationTween = chest.DOLocalRotate(initialChestAngles, ANIMATION_RETURN_DURATION).SetUpdate(true);
    }

    private void PlayBreatheAnimation()
    {
        // Each axis moves from its start to the opposite squash in 1 s and yoyos back, giving a 2
        // s loop where width and height change in opposite directions.
        var duration = 2f;
        var startScale = initialChestScale;
        startScale.x *= 0.95f;
        startScale.y *= 1.05f;
        chest.localScale = startScale;
        chestBreatheSequence = DOTween.Sequence();
        chestBreatheSequence.Insert(0f, chest.DOScaleX(1.05f * initialChestScale.x, duration / 2f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutSine));
        chestBreatheSequence.Insert(0f, chest.DOScaleY(0.95f * initialChestScale.y, duration / 2f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutSine));

        chestBreatheSequence.SetLoops(-1);
        chestBreatheSequence.SetUpdate(true);
    }

    private void StopBreathing()
    {
        chestBreatheSequence?.Kill();
        returnScaleTween?.Kill();
        // Eases scale back to the recorded value; killing returnScaleTween also drops any
        // rotate-back from OnOtherClick, while StopRotating's own tween still restores rotation in
        // OnClick.
        returnScaleTween = chest.DOScale(initialChestScale, ANIMATION_RETURN_DURATION).SetUpdate(true);
    }
}
