/*
 * Shows the player's gem count in the HUD and animates its changes. Inventory events reach
 * OnGemChanged, which only records the new count and some flags, and Update applies them once per
 * frame. A change of one is written at once with a text pop, a larger rise waits for the first
 * absorbed gem particle or a two-second timeout before tweening, and a larger fall tweens at once.
 * Init must run first, since it caches the text, the icon and their base scales.
 */
using DG.Tweening;
using Events;
using TMPro;
using Events.Core;
using Events.Progression;
using UnityEngine;
using UnityEngine.UI;
using Events.UI;

public class GemGroup : UiElement
{
    public static GemGroup instance;

    public const float APPEAR_SPEED = 3f;

    private const float MAX_PARTICLE_WAIT = 2.0f;

    private const float GEM_PITCH_STEP = 0.02f;

    private const float GEM_PITCH_TIMEOUT = 0.5f;

    private const float GEM_SOUND_MIN_INTERVAL = 0.03f;

    private const float GEM_SCALE_MIN_INTERVAL = 0.03f;

    private const float GEM_PARTICLE_VIBRATE_MIN_INTERVAL = 0.05f;

    private static readonly Vector3 ADD_GEM_TEXT_SCALE = new Vector3(1.2f, 1.2f, 1f);

    private static readonly Vector3 GEM_ABSORB_SCALE = new Vector3(1.15f, 1.15f, 1f);

    private float currentGemPitch = 1f;

    private bool listenersInitialized;

    private TextMeshProUGUI text;

    private GameObject icon;

    private Vector3 initialTextScale;

    private Vector3 initialIconScale;

    private Tweener countScaleTweener;

    private Tweener gemScaleTweener;

    private Tweener countTweener;

    private long count;

    private long tweeningCount;

    private bool countChanged;

    private bool countIncreased;

    private bool largeCountChange;

    private bool waitingForParticles;

    private float particleWaitStartTime;

    private long countAfterAnimation;

    private float lastGemPitchTime;

    private float lastGemSoundTime;

    private float lastGemParticleVibrateTime;

    private float lastScaleTime;

    /// <summary>
    /// Listeners are added only once even if Init runs again; later calls just re-read the base
    /// scales and reset the display through OnInit.
    /// </summary>
    public void Init()
    {
        if (instance == null)
        {
            Singleton.Singleton.SetInstance(this, ref instance);
        }
        initialTextScale = base.transform.Find("Text").localScale;
        initialIconScale = base.transform.Find("Icon").localScale;
        if (!listenersInitialized)
        {
            listenersInitialized = true;
            EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
            EventManager.instance.AddListener<AddItem>(this, OnAddGems);
            EventManager.instance.AddListener<ItemCountChanged>(this, OnGemCountChanged);
            EventManager.instance.AddListener<ItemParticleAbsorbed>(this, OnItemAbsorbed);
        }
        OnInit();
    }

    /// <summary>
    /// Resets the display to the inventory count without animation and drops any pending particle
    /// wait or running count tween, so no state from before an Init event carries over.
    /// </summary>
    private void OnInit()
    {
        count = InventoryManager.instance.GetGemCount();
        text = base.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        text.text = count.ToString();
        icon = base.transform.Find("Icon").gameObject;
        countChanged = false;
        countTweener?.Kill();
        countScaleTweener?.Kill();
        waitingForParticles = false;
        particleWaitStartTime = 0f;
        countAfterAnimation = count;
        currentGemPitch = 1f;
    }

    private void Update()
    {
        // This timeout check runs even when nothing changed this frame, so a large rise still
        // animates about two real seconds after it was recorded if no gem particle arrives.
        if (waitingForParticles && GameTime.RealTimeSinceStart - particleWaitStartTime > 2f)
        {
            waitingForParticles = false;
            AnimateCount();
        }
        if (!countChanged)
        {
            return;
        }
        // Several changes in one frame collapse into one pass: count holds the latest value, but
        // the flags describe only the last change. From 10, a rise to 11 shows 11 at once with a
        // pop, a rise to 50 starts the particle wait, and a fall to 4 tweens at once.
        if (!largeCountChange)
        {
            countTweener.Kill();
            waitingForParticles = false;
            text.text = count.ToString();
        }
        else
        {
            countAfterAnimation = count;
            if (countIncreased)
            {
                if (!waitingForParticles)
                {
                    waitingForParticles = true;
                    particleWaitStartTime = GameTime.RealTimeSinceStart;
                }
            }
            else
            {
                countTweener.Kill();
                waitingForParticles = false;
                AnimateCount();
            }
        }
        // Completing the previous pop first returns the text to its base scale, so two scale
        // tweens never run on it together.
        if (countScaleTweener != null && countScaleTweener.IsActive())
        {
            countScaleTweener.Complete();
            countScaleTweener = null;
        }
        if (countIncreased && !largeCountChange)
        {
            text.transform.localScale = ADD_GEM_TEXT_SCALE;
            countScaleTweener = text.transform.DOScale(initialTextScale, 0.2f).SetUpdate(isIndependentUpdate: true).SetEase(Ease.Linear);
        }
        countChanged = false;
    }

    public bool IsShowing()
    {
        return base.gameObject.activeSelf;
    }

    public void Show()
    {
        Ui.Show(GetComponent<CanvasGroup>());
        // Re-reading the inventory lets a count that changed while the group was hidden be applied
        // by the next Update.
        OnGemChanged(InventoryManager.instance.GetGemCount());
    }

    public void Hide()
    {
        Ui.Hide(GetComponent<CanvasGroup>());
    }

    public void ForceFinishAnimations()
    {
        // AnimateCount targets its count tweens at the text, so this jumps a running count
        // animation to its final value.
        text.DOComplete();
    }

    public void OnPlusClicked()
    {
        UiManagerBase.main.Invoke("ShowShop");
    }

    private void OnAddGems(AddItem data)
    {
        if (data.count == 1)
        {
            PlayGemCollectSound();
            PlayGemScaleAnimation();
        }
    }

    private void OnGemCountChanged(ItemCountChanged data)
    {
        long newCount = data.count;
        OnGemChanged(newCount);
    }

    private void OnGemChanged(long newCount)
    {
        countIncreased = count < newCount;
        // The long difference is compared as a float, so only a gap of two or more counts as
        // large.
        largeCountChange = Mathf.Abs(count - newCount) > 1f;
        count = newCount;
        countChanged = true;
    }

    private void OnItemAbsorbed(ItemParticleAbsorbed data)
    {
        if (data.id != BasicItems.GEM)
        {
            return;
        }
        PlayGemCollectSound();
        PlayGemScaleAnimation();
        // The first absorbed particle ends the wait started in Update and starts the count tween;
        // later particles leave the running tween alone.
        if (waitingForParticles)
        {
            waitingForParticles = false;
            AnimateCount();
        }
        if (GameTime.RealTimeSinceStart - lastGemParticleVibrateTime > 0.05f)
        {
            lastGemParticleVibrateTime = GameTime.RealTimeSinceStart;
            VibrationManager.Selection();
        }
    }

    private void PlayGemCollectSound()
    {
        // Pitch climbs by 0.02 per played sound and falls back to 1 after half a second without
        // one, except on bonus levels, where it keeps climbing. Ten quick pickups play pitches
        // 1.00 up to 1.18. Sounds less than 0.03 seconds apart are dropped without raising the
        // pitch.
        if (GameTime.RealTimeSinceStart - lastGemPitchTime > 0.5f && !LevelManager.instance.IsBonusLevel())
        {
            currentGemPitch = 1f;
        }
        if (GameTime.RealTimeSinceStart - lastGemSoundTime > 0.03f)
        {
            lastGemPitchTime = GameTime.RealTimeSinceStart;
            AudioManager.Sfx.Play("gem-pickup")?.SetPitch(currentGemPitch);
            currentGemPitch += 0.02f;
            lastGemSoundTime = GameTime.RealTimeSinceStart;
        }
    }

    private void PlayGemScaleAnimation()
    {
        if (!(GameTime.RealTimeSinceStart - lastScaleTime > 0.03f))
        {
            return;
        }
        // Finishing the running pop keeps two scale tweens from fighting over the icon before the
        // new pop starts from the enlarged scale.
        if (gemScaleTweener?.IsActive() ?? false)
        {
            gemScaleTweener.Complete();
            gemScaleTweener = null;
        }
        icon.transform.localScale = GEM_ABSORB_SCALE;
        gemScaleTweener = icon.transform.DOScale(initialIconScale, 0.05f).SetUpdate(isIndependentUpdate: true).SetEase(Ease.Linear);
        lastScaleTime = GameTime.RealTimeSinceStart;
    }

    private void AnimateCount()
    {
        // Starting from the number on screen lets an interrupted tween continue from what the
        // player sees; rises take 0.75 seconds and falls 0.4.
        tweeningCount = int.Parse(text.text);
        countTweener?.Kill();
        countTweener = DOTween.To(() => tweeningCount, delegate(long x)
        {
            tweeningCount = x;
        }, countAfterAnimation, countIncreased ? 0.75f : 0.4f).OnUpdate(delegate
        {
            text.text = tweeningCount.ToString();
        }).SetUpdate(isIndependentUpdate: true).SetEase(Ease.OutQuad)
            .SetTarget(text);
    }
}
