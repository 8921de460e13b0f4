/*
 * Drives the wheel screen. On show it builds the buttons, wheel angle and prize slots from
 * Roulette's state, then runs a countdown clock and a watcher that rebuilds the wheel when the
 * timer comes due. A free spin is offered only while no slot has been won this cycle and starts a
 * new cycle in Roulette; rewarded-ad extra spins stay in the same cycle. Both kinds of spin pick a
 * not-yet-won slot by weight, rotate the wheel onto it, record it and pay out gems or a skin. The
 * wheel's start angle and the offered skins are seeded from WaitCycleCount, and
 * lastWaitCycleRotationSet and selectedSkinPrizes keep that layout between shows.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Random = System.Random;

#pragma warning disable 0414

public class RouletteMenu : UiElement
{
    /// <summary>
    /// True from OnSpinStart to OnSpinEnd; it swallows the back button and holds back the clock and
    /// the ready watcher.
    /// </summary>
    private bool spinning;
    /// <summary>
    /// -1 marks the designed emission rate as not yet captured; the first InitElements reads it so
    /// SetHaloParticlesEmission can restore it after setting 0.
    /// </summary>
    private float initialHaloParticlesRate = -1.0f;
    /// <summary>
    /// The cycle whose random start angle is currently applied; -1 makes the first InitParts set
    /// the angle.
    /// </summary>
    private int lastWaitCycleRotationSet = -1;

    private CanvasGroup spinButton;
    private CanvasGroup extraSpinButton;
    private CanvasGroup timeGroup;
    private CanvasGroup backButton;
    private CanvasGroup rotationEffects;

    private Transform rotary;

    private ParticleSystem haloParticles;
    /// <summary>
    /// GetParticles fills at most this array's length of 100 when the halo is switched off.
    /// </summary>
    private ParticleSystem.Particle[] haloParticlesCache;

    /// <summary>
    /// Red and white blinking loop shown while the timer is due; it is killed on hide and when a
    /// countdown resumes.
    /// </summary>
    private Sequence clockColorSequence;

    /// <summary>
    /// Maps a slot index to the skin offered there; a SKIN slot missing from it shows its gem
    /// count. It is null before the first InitRewards and after the ready watcher clears it.
    /// </summary>
    private Dictionary<int, SkinPrize> selectedSkinPrizes;
    /// <summary>
    /// Locked skins drawn for this cycle, at most one for each SKIN slot.
    /// </summary>
    private SkinPrize[] availableSkinPrizes;

    private class SkinPrize
    {
        public string packId;
        public UnlockableSkin skin;

        public SkinPrize(string packId, UnlockableSkin skin)
        {
            this.packId = packId;
            this.skin = skin;
        }
    }

    public override void OnShow()
    {
        // Stops any clock or watcher left from an earlier show, so reopening never runs two of
        // each.
        this.StopAllCoroutines();

        // InitElements must come first because InitRewards uses the rotary transform that it looks
        // up.
        this.InitElements();
        this.InitRewards();

        this.spinning = false;

        this.StartCoroutine(this.UpdateClock());

        this.SetHaloParticlesEmission(true);

        this.StartCoroutine(this.WaitForReady());

        Journey.Send("RouletteMenu");
    }

    public override void OnHide()
    {
        this.StopAllCoroutines();

        this.SetHaloParticlesEmission(false);

        this.clockColorSequence.Kill();
        this.clockColorSequence = null;
    }

    public override bool HandleBackButton()
    {
        // During a spin the press is consumed without closing the menu, so the payout at the end
        // of the spin is not cut short.
        if (this.spinning)
        {
            return true;
        }

        this.Hide();
        return true;
    }

    public void OnBackPressed()
    {
        this.Hide();
    }

    public void OnSpinPressed()
    {
        // The free spin is allowed only before any slot is won this cycle. Spin runs SpinInternal
        // up to its first yield right away, so it sees zero wins and advances
        // lastWaitCycleRotationSet in step with the count that OnNormalSpin then increments.
        if (Roulette.instance.GetUsedRewardsCount() > 0)
        {
            return;
        }

        this.Spin();

        Ui.Hide(this.spinButton);
        Roulette.instance.OnNormalSpin();

        Journey.Send("RouletteSpin");
    }

    public void OnExtraSpinPressed()
    {
        // Extra spins need at least one win and at most maxAdSpins wins; with maxAdSpins 2 they
        // are allowed at 1 or 2 wins, so a cycle can pay out three slots. The button is hidden and
        // the spin started only in the ad reward callback.
        if (Roulette.instance.GetUsedRewardsCount() == 0
            || Roulette.instance.GetUsedRewardsCount() > Roulette.instance.Config.maxAdSpins)
        {
            return;
        }

        AdManager.instance.ShowRewardedAd(
            "roulette",
            () => {
                Ui.Hide(this.extraSpinButton);
                this.Spin();
            });
    }


    private void Hide()
    {
        UiManagerBase.main.Invoke("HideRouletteMenu");
    }

    private void InitElements()
    {
        this.spinButton = transform.Find("SpinButton").GetComponent<CanvasGroup>();
        this.extraSpinButton = transform.Find("ExtraSpinButton").GetComponent<CanvasGroup>();
        this.timeGroup = transform.Find("Time").GetComponent<CanvasGroup>();
        this.backButton = transform.Find("BackButton").GetComponent<CanvasGroup>();

        Ui.Show(this.backButton);
        Ui.Show(this.timeGroup);

        this.rotary = this.transform.Find("Roulette/Parts");
        this.rotationEffects = this.rotary.Find("Effects").GetComponent<CanvasGroup>();
        this.InitParts();

        this.haloParticles = transform.Find("Roulette/Base/ParticleSystem").GetComponent<ParticleSystem>();
        // The -1 check makes the designed rate and the particle buffer be captured only on the
        // first show.
        if (this.initialHaloParticlesRate == -1.0f)
        {
            this.initialHaloParticlesRate = this.haloParticles.emission.rateOverTime.constant;
            this.haloParticlesCache = new ParticleSystem.Particle[100];
        }

        int rewardsUsed = Roulette.instance.GetUsedRewards().Length;

        // If the timer is due but slots are still marked from the last cycle, they are cleared so
        // the free spin can land on any slot.
        if (Roulette.instance.IsReady() && rewardsUsed > 0)
        {
            Roulette.instance.ResetRewards();
            rewardsUsed = 0;
        }

        // When ready, only the free spin button shows. While waiting, the extra spin button shows
        // only under the ad limit with ads enabled, and the free spin button is always hidden.
        if (Roulette.instance.IsReady())
        {
            Ui.Show(this.spinButton);
            this.extraSpinButton.gameObject.SetActive(false);
        }
        else
        {
            if (rewardsUsed <= Roulette.instance.Config.maxAdSpins)
            {
                if (AdManager.instance.AreAdsEnabled())
                {
                    Ui.Show(this.extraSpinButton);
                }
                else
                {
                    this.extraSpinButton.gameObject.SetActive(false);
                }
                this.spinButton.gameObject.SetActive(false);
            }
            else
            {
                this.spinButton.gameObject.SetActive(false);
                this.extraSpinButton.gameObject.SetActive(false);
            }
        }
    }

    private void InitParts()
    {
        // The angle is rerolled only when the cycle count changes, so reopening in the same cycle
        // keeps the wheel where the last spin stopped. The same count always seeds the same k in
        // 0..7, and the angle is 22.5 + 45k, so k = 2 gives 112.5 degrees.
        if (this.lastWaitCycleRotationSet != Roulette.instance.WaitCycleCount)
        {
            var rng = new Random(Roulette.instance.WaitCycleCount);
            this.rotary.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 22.5f + rng.Next(0, 8) * 45.0f);

            this.lastWaitCycleRotationSet = Roulette.instance.WaitCycleCount;
        }

        // Each slot greys itself if Roulette lists it as won; children without a RoulettePart,
        // such as Effects, are skipped.
        for (int i = 0; i < this.rotary.childCount; ++i)
        {
            var part = this.rotary.GetChild(i).GetComponent<RoulettePart>();
            if (part)
            {
                part.Init(i);
            }
        }

        this.rotationEffects.DOKill();
        this.rotationEffects.alpha = 0.0f;
    }

    private void InitRewards()
    {
        var rotary = this.transform.Find("Roulette/Parts");
        var prizes = Roulette.instance.Config.GetPrizes();

        // Prize i in the config is drawn on child i of Parts, so the wheel's child order must
        // match the prize array.
        for (int i = 0; i < prizes.Length; ++i)
        {
            var part = rotary.GetChild(i);

            // A skin slot that fell back to gems on an earlier show keeps its gems.
            part.Find("Gem").gameObject.SetActive(prizes[i].type == Roulette.PrizeType.GEM || (this.selectedSkinPrizes != null && !this.selectedSkinPrizes.ContainsKey(i)));
            if (prizes[i].type == Roulette.PrizeType.GEM)
            {
                part.Find("Gem/Count").GetComponent<TextMeshProUGUI>().text = prizes[i].count.ToString();
            }
        }

        // Skins are picked again only on first use or when the timer is due; otherwise the earlier
        // picks stay, so a reopened menu shows the same skins.
        if (this.selectedSkinPrizes == null || Roulette.instance.IsReady())
        {
            this.selectedSkinPrizes = new Dictionary<int, SkinPrize>();

            int skinPrizeCount = 0;
            for (int i = 0; i < prizes.Length; ++i)
            {
                if (prizes[i].type == Roulette.PrizeType.SKIN)
                {
                    ++skinPrizeCount;
                }
            }

            // After a free spin the count has already risen, so one is taken off to get back the
            // seed used when the cycle was ready. At count 4 and ready the seed is 4; after the
            // spin the count is 5, not ready, and the seed is again 4.
            int seed = Roulette.instance.WaitCycleCount;
            if (!Roulette.instance.IsReady())
            {
                --seed;
            }

            this.availableSkinPrizes = this.GetRandomLockedSkins(skinPrizeCount, seed);

            int skinIndex = 0;
            for (int i = 0; i < prizes.Length; ++i)
            {
                if (prizes[i].type == Roulette.PrizeType.SKIN)
                {
                    var prize = rotary.GetChild(i);

                    // If fewer locked skins exist than SKIN slots, the remaining slots fall back
                    // to their configured gem count.
                    bool hasSkin = skinIndex < this.availableSkinPrizes.Length;

                    prize.Find("Gem").gameObject.SetActive(!hasSkin);
                    prize.Find("Skin").gameObject.SetActive(hasSkin);

                    if (!hasSkin)
                    {
                        prize.Find("Gem/Count").GetComponent<TextMeshProUGUI>().text = prizes[i].count.ToString();
                    }
                    else
                    {
                        var itemTransform = prize.Find("Skin/Item");

                        // Each old model is unparented before Destroy because Destroy only takes
                        // effect at the end of the frame; without that, childCount would never
                        // drop and the loop would not end.
                        while (itemTransform.childCount > 0)
                        {
                            var item = itemTransform.GetChild(0).gameObject;

                            item.transform.SetParent(null);
                            Destroy(item);
                        }

                        var skin = this.availableSkinPrizes[skinIndex].skin;

                        var skinObject = Instantiate(skin.GetPrefab(), itemTransform);
                        DGameObject.SetLayer(skinObject, "UI", recursive: true);

                        // The wheel container is set to unit scale for a moment so the fit scale
                        // and centring measure the model without that scale, then the scale is put
                        // back.
                        var previousScale = this.rotary.parent.localScale;
                        this.rotary.parent.localScale = new Vector3(1.0f, 1.0f, 1.0f);

                        skinObject.transform.localEulerAngles = SkinsManager.instance.GetSkinPackMenuRotation(this.availableSkinPrizes[skinIndex].packId);
                        skinObject.transform.localScale = DMath.GetFitScale(skinObject, this.transform.Find("Helpers/SkinScaleHelper").gameObject);
                        skinObject.transform.position = DMath.GetCenteredPosition(skinObject, skinObject.transform.parent.position);

                        this.rotary.parent.localScale = previousScale;

                        this.selectedSkinPrizes.Add(
                            i,
                            new SkinPrize(
                                this.availableSkinPrizes[skinIndex].packId,
                                skin
                            )
                        );
                    }

                    // The index advances for every SKIN slot, including ones that fell back to
                    // gems, so skins are taken in slot order.
                    ++skinIndex;
                }
            }
        }
    }

    private void Spin()
    {
        EventManager.instance.Call<Events.Roulette.Spin>(null);
        this.StartCoroutine(this.SpinInternal());
    }

    private IEnumerator SpinInternal()
    {
        // The free spin moves the expected cycle ahead with the WaitCycleCount that it bumps, so
        // reopening keeps the wheel where it stopped; ad spins stay in the same cycle.
        if (Roulette.instance.GetUsedRewardsCount() == 0)
        {
            ++this.lastWaitCycleRotationSet;
        }

        this.OnSpinStart();

        // Won slots get weight 0 so they cannot be picked again; the others use their configured
        // chance. For chances 10, 30, 60 with slot 1 won, the weights passed to DRandom.Index are
        // 10, 0, 60.
        var weights = new List<float>();
        for (int i = 0; i < Roulette.instance.Config.GetPrizes().Length; ++i)
        {
            weights.Add(Roulette.instance.IsRewardAvailable(i)
                ? Roulette.instance.Config.GetPrizes()[i].chance
                : 0.0f
            );
        }

        float rotateTime = 5.0f;

        int index = DRandom.Index(weights.ToArray());

        this.rotary.DOKill();
        // The target is three backward turns plus 45 degrees per slot, so index 2 ends at -990.
        // FastBeyond360 makes the tween travel the full turns, and SetUpdate(true) makes it ignore
        // time scale, like the realtime wait below.
        this.rotary.DOLocalRotate(new Vector3(0.0f, 0.0f, -1080.0f + index * 45.0f), rotateTime, RotateMode.FastBeyond360)
            .SetUpdate(true)
            .SetEase(Ease.InOutQuart);

        this.rotationEffects.DOKill();
        this.rotationEffects.alpha = 0.0f;
        // With rotateTime 5, the effect waits 1 second, fades in over 1.5 seconds, then fades out
        // over 1.5 seconds.
        this.rotationEffects.DOFade(1.0f, rotateTime / 2.0f - 1.0f)
            .SetUpdate(true)
            .SetEase(Ease.InQuart)
            .SetDelay(1.0f)
            .OnComplete(() => {
                this.rotationEffects.DOFade(0.0f, rotateTime / 2.0f - 1.0f)
                    .SetUpdate(true)
                    .SetEase(Ease.OutQuart);
            });

        yield return new WaitForSecondsRealtime(rotateTime);

        // The slot is marked only after the wheel stops, so a reopened menu during the spin still
        // offers it.
        this.rotary.GetChild(index).GetComponent<RoulettePart>().OnSelected();
        Roulette.instance.OnSelected(index);

        var prize = Roulette.instance.Config.GetPrizes()[index];

        VibrationManager.Heavy();

        // A SKIN slot with a picked skin completes that skin's challenge and bursts particles at
        // the model. Every other outcome, including a SKIN slot that fell back to gems, pays its
        // count in gems.
        if (prize.type == Roulette.PrizeType.SKIN && this.selectedSkinPrizes.ContainsKey(index))
        {
            var skinPrize = this.selectedSkinPrizes[index];
            SkinsManager.instance.FindChallenge(skinPrize.packId, skinPrize.skin.GetId()).SetProgress(1);
            var effect = this.transform.Find("Effects").Find("SkinEffect").GetComponent<ParticleSystem>();
            var position = this.rotary.GetChild(index).Find("Skin/Item").position;
            effect.transform.position = new Vector3(position.x, position.y, effect.transform.position.z);
            effect.Emit(50);
        }
        else
        {
            int itemCount = 0;
            if (prize.type == Roulette.PrizeType.GEM)
            {
                itemCount = prize.count;
            }
            else if (prize.type == Roulette.PrizeType.SKIN)
            {
                itemCount = prize.count;
            }

            var position = this.rotary.GetChild(index).GetComponent<RoulettePart>().GetGemPosition();

            // Integer division sets the particle count to a third of the gems, so 30 gems give 10
            // particles and fewer than 3 gems give none.
            EventManager.instance.Call(
                new Events.UI.AddItemParticlesWorld(
                    BasicItems.GEM,          
                    position,
                    itemCount / 3
                )
            );

            EventManager.instance.Call(
                new Events.Progression.AddItem(
                    BasicItems.GEM,
                    itemCount
                )
            );

            Analytics.SendEarnGems(itemCount, Analytics.GemSource.ROULETTE);
        }

        yield return new WaitForSecondsRealtime(0.5f);

        this.OnSpinEnd();

        // This uses the same limit as OnExtraSpinPressed, so the button returns only while another
        // ad spin would be accepted.
        if (Roulette.instance.GetUsedRewardsCount() <= Roulette.instance.Config.maxAdSpins && AdManager.instance.AreAdsEnabled())
        {
            Ui.Show(this.extraSpinButton);
        }
    }

    private void OnSpinStart()
    {
        this.spinning = true;

        Ui.Hide(this.backButton);
        Ui.Hide(this.timeGroup);
    }

    private void OnSpinEnd()
    {
        this.spinning = false;

        Ui.Show(this.backButton);
        Ui.Show(this.timeGroup);
    }

    private IEnumerator UpdateClock()
    {
        var hand = this.transform.Find("Time/Clock/Hand").GetComponent<RectTransform>();

        hand.DOKill();
        hand.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        // The clock hand steps 90 degrees each second in an endless incremental loop that ignores
        // time scale.
        hand.DOLocalRotate(new Vector3(0.0f, 0.0f, -90.0f), 1.0f)
            .SetUpdate(true)
            .SetLoops(-1, LoopType.Incremental)
            .SetEase(Ease.OutElastic, 1.075f);

        var clockText = this.transform.Find("Time").Find("Text").GetComponent<TextMeshProUGUI>();

        this.clockColorSequence.Kill();
        this.clockColorSequence = null;
        clockText.color = Color.white;

        while (true)
        {
            var text = "";
            DateTime time = Roulette.instance.NextTime;

            // Once due, the clock reads zero and a 0.5-second looping sequence toggles the text
            // between red and white; it is built only if none is running.
            if (DateTime.Compare(time, DateTime.Now) < 0)
            {
                text = "00:00:00";

                if (this.clockColorSequence == null || !this.clockColorSequence.active)
                {
                    this.clockColorSequence = DOTween.Sequence();
                    this.clockColorSequence.AppendInterval(0.5f);
                    this.clockColorSequence.InsertCallback(0.0f, () => {
                        if (clockText.color == Color.red)
                        {
                            clockText.color = Color.white;
                        }
                        else
                        {
                            clockText.color = Color.red;
                        }
                    });
                    this.clockColorSequence.SetLoops(-1);
                    this.clockColorSequence.SetUpdate(true);
                }
            }
            else
            {
                // The countdown waits until any spin has finished before updating.
                while (this.spinning)
                {
                    yield return 0;
                }

                if (this.clockColorSequence != null && this.clockColorSequence.active)
                {
                    this.clockColorSequence.Kill();
                    this.clockColorSequence = null;
                    clockText.color = Color.white;
                }

                var diff = time.Subtract(DateTime.Now);
                // If the timer came due between the two checks, the clock shows zero rather than a
                // negative span.
                if (Roulette.instance.IsReady())
                {
                    diff = new TimeSpan(0, 0, 0);
                }

                // Each part is padded to two digits, so 5 h 3 min 9 s reads 05:03:09.
                text = diff.Hours.ToString("D2") + ":" + diff.Minutes.ToString("D2") + ":" + diff.Seconds.ToString("D2");
                clockText.color = Color.white;
            }

            clockText.text = text;

            yield return new WaitForSecondsRealtime(1.0f);
        }
    }

    private void SetHaloParticlesEmission(bool active)
    {
        // The emission module is a struct view on the system, so the changed rate only takes
        // effect once it is assigned back.
        var emission = this.haloParticles.emission;

        var rateOverTime = emission.rateOverTime;
        rateOverTime.constant = (active ? this.initialHaloParticlesRate : 0.0f);

        emission.rateOverTime = rateOverTime;

        // When switching off, live particles are given 0.1 seconds to live so they vanish quickly
        // instead of running out their full lifetime.
        if (!active)
        {
            int particleCount = this.haloParticles.GetParticles(this.haloParticlesCache, this.haloParticlesCache.Length);

            for (int i = 0; i < particleCount; ++i)
            {
                this.haloParticlesCache[i].remainingLifetime = 0.1f;
            }

            this.haloParticles.SetParticles(this.haloParticlesCache, particleCount);
        }
    }

    /// <summary>
    /// Acts only when the timer turns from pending to due while the menu is open. It waits for any
    /// spin to finish, plus half a second if one was running. It then hides the wheel and buttons
    /// and clears the wins. It also forces a new angle and new skins before showing the wheel again
    /// with the free spin button.
    /// </summary>
    private IEnumerator WaitForReady()
    {
        bool wasReady = Roulette.instance.IsReady();

        while (true)
        {
            if (Roulette.instance.IsReady() && wasReady)
            {
                yield return 0;
                continue;
            }

            if (Roulette.instance.IsReady() && !wasReady)
            {
                bool wasSpinning = this.spinning;

                while (this.spinning)
                {
                    yield return 0;
                }

                if (wasSpinning)
                {
                    yield return new WaitForSecondsRealtime(0.5f);
                }

                var roulette = transform.Find("Roulette").GetComponent<CanvasGroup>();
                Ui.Hide(roulette);

                if (this.spinButton.gameObject.activeSelf)
                {
                    Ui.Hide(this.spinButton);
                }

                if (this.extraSpinButton.gameObject.activeSelf)
                {
                    Ui.Hide(this.extraSpinButton);
                }

                yield return new WaitForSecondsRealtime(0.4f);

                Roulette.instance.ResetRewards();

                // Making the cached cycle differ from WaitCycleCount makes InitParts roll the
                // angle for the current count.
                --this.lastWaitCycleRotationSet;

                // Clearing the map makes InitRewards pick skins again, using the current count as
                // the seed because the timer is now due.
                this.selectedSkinPrizes = null;
                this.InitParts();
                this.InitRewards();

                Ui.Show(roulette);
                Ui.Show(this.spinButton);
            }

            wasReady = Roulette.instance.IsReady();

            yield return 0;
        }
    }

    /// <summary>
    /// Gathers every skin of every pack in pack order, shuffles them with the seed, and takes the
    /// first count that are still locked. The result is shorter than count, or empty, when too few
    /// locked skins exist.
    /// </summary>
    private SkinPrize[] GetRandomLockedSkins(int count, int seed)
    {
        int packCount = SkinsManager.instance.GetSkinPackCount();
        var skins = new List<SkinPrize>();

        for (int i = 0; i < packCount; ++i)
        {
            var packId = SkinsManager.instance.GetSkinPackId(i);

            int skinCount = SkinsManager.instance.GetSkinCount(packId);
            for (int j = 0; j < skinCount; ++j)
            {
                skins.Add(new SkinPrize(packId, SkinsManager.instance.GetSkin(packId, j)));
            }
        }

        DRandom.Shuffle(skins, seed);

        var prizes = new List<SkinPrize>();

        for (int i = 0; prizes.Count < count && i < skins.Count; ++i)
        {
            if (skins[i].skin.IsLocked())
            {
                prizes.Add(skins[i]);
            }
        }

        return prizes.ToArray();
    }
}
