/*
 * Runs a daily-reward screen with one child under Rewards/Items per reward day, a claim button and
 * a countdown clock. Showing it sets the next claim time, binds the UI and fills each day with
 * gems or a locked skin. It then starts two coroutines: one redraws the countdown every second,
 * the other watches for a reward to become ready while the menu is open. Claiming pays out the day
 * at ClaimedRewardsCount, either by equipping its chosen skin or by adding gems through events,
 * then records the claim with nextTime and hides the menu two seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System;
using Events;
using Events.UI;
using Utils;
using Meldarex.Framework;
using DG.Tweening;
using Events.Skins;

public class DailyRewardMenu : UiElement {
    /// <summary>
    /// Pairs a skin with the pack it belongs to, since the skin calls here take both a pack id and
    /// a skin id.
    /// </summary>
    private class SkinPrize {
        public string packId;
        public UnlockableSkin skin;

        public SkinPrize(string packId, UnlockableSkin skin) {
            this.packId = packId;
            this.skin = skin;
        }
    }

    private CanvasGroup claimButton;
    private CanvasGroup timeGroup;
    private Transform items;
    /// <summary>
    /// Deadline for the next claim; the clock counts down to it and OnClaimPressed hands it to
    /// OnClaim.
    /// </summary>
    private DateTime nextTime;
    /// <summary>
    /// Maps a reward-day index to the skin shown on that day; a skin day with no entry falls back
    /// to gems, and null means no choice has been made yet.
    /// </summary>
    private Dictionary<int, SkinPrize> selectedSkinPrizes;
    private SkinPrize[] availableSkinPrizes;

    public override void OnShow() {
        // nextTime must be set before the clock coroutine starts reading it.
        SetNextTime();

        // Stops the loops of an earlier show, so a reopened menu does not run a second clock or
        // readiness watcher.
        StopAllCoroutines();
        InitElements();
        InitRewards();
        StartCoroutine(UpdateClock());
        StartCoroutine(WaitForReady());
    }

    public override void OnHide() {
        StopAllCoroutines();
    }

    public void OnBackPressed() {
        Hide();
    }

    public void OnClaimPressed() {
        SetClaimButton(false);

        // Claims count up from the first day, so the number already claimed is the index of the
        // next unclaimed day, e.g. two claimed means child 2, the third day.
        int index = Daily.instance.DailyReward.ClaimedRewardsCount;
        items.GetChild(index).GetComponent<DailyRewardItem>().OnSelected();

        DailyReward.RewardData rewardData = Daily.instance.DailyReward.Config.Rewards[index];

        VibrationManager.Heavy();

        // A skin day pays its skin only if InitRewards found a locked skin for it; otherwise it
        // drops to the gem branch below with the day's count.
        if (rewardData.type == DailyReward.RewardType.SKIN && selectedSkinPrizes.ContainsKey(index)) {
            SkinPrize prize = selectedSkinPrizes[index];
            SkinsManager.instance.FindChallenge(prize.packId, prize.skin.GetId()).SetProgress(1);
            SkinsManager.instance.SetCurrentSkin(prize.packId, prize.skin.GetId());

            ParticleSystem fx = transform.Find("Effects").Find("SkinEffect").GetComponent<ParticleSystem>();
            Vector3 pos = items.GetChild(index).Find("Skin/Item").position;
            // Takes x and y from the skin holder but keeps the effect's own z depth.
            fx.transform.position = new Vector3(pos.x, pos.y, fx.transform.position.z);
            fx.Emit(50);
        }
        else {
            // Gem days and fallen-back skin days both pay rewardData.count; any other type pays
            // nothing. The particle burst uses a third of it, rounded down by integer division,
            // e.g. 100 gems emit 33.
            int count = 0;
            if (rewardData.type == DailyReward.RewardType.GEM) {
                count = rewardData.count;
            }
            else if (rewardData.type == DailyReward.RewardType.SKIN) {
                count = rewardData.count;
            }

            EventManager.instance.Call(new AddItemParticlesWorld(BasicItems.GEM, items.GetChild(index).GetComponent<DailyRewardItem>().GetGemPosition(), count / 3));
            // This AddItem event is also what gem-collecting daily missions listen for.
            EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, count));

            Analytics.SendEarnGems(count, Analytics.GemSource.DAILY);
        }

        Daily.instance.DailyReward.OnClaim(nextTime);

        // On the last day there is no next reward to count down to, so the timer is hidden.
        if (items.childCount-1 == index) {
            Ui.Hide(timeGroup, false, true, 1f);
        }
        StartCoroutine(HideAfterDelay());
    }

    private void Hide() {
        UiManagerBase.main.Invoke("HideDailyRewardMenu");
    }

    private IEnumerator HideAfterDelay() {
        yield return new WaitForSecondsRealtime(2f);
        Hide();
    }

    private void SetNextTime() {
        
        // When a claim is possible now, the next one is timed from the present, waitHours ahead
        // (e.g. 24 hours) or 20 seconds in test mode; otherwise the stored NextTime is used.
        if (Daily.instance.DailyReward.IsReady()) {
            if (Daily.instance.DailyReward.Config.testMode) {
                nextTime = DateTime.Now.AddSeconds(20);
            }
            else {
                nextTime = DateTime.Now.AddHours((double)Daily.instance.DailyReward.Config.waitHours);
            }

            if (Daily.instance.DailyReward.IsReadyAgain()) {
                Daily.instance.DailyReward.OverrideSetReady();
            }
        }
        else {
            nextTime = Daily.instance.DailyReward.NextTime;
        }
    }

    private void InitElements() {
        claimButton = transform.Find("ClaimButton").GetComponent<CanvasGroup>();
        timeGroup = transform.Find("Rewards/Time").GetComponent<CanvasGroup>();
        items = transform.Find("Rewards/Items");

        // With every day claimed there is nothing left to claim or wait for, so the button and
        // timer are hidden.
        if (Daily.instance.DailyReward.ClaimedRewardsCount == items.childCount) {
            claimButton.gameObject.SetActive(false);
            timeGroup.gameObject.SetActive(false);
        }

        InitParts();

        SetClaimButton(Daily.instance.DailyReward.IsReady());
    }

    private void InitParts() {
        for (int i = 0; i < items.childCount; i++) {
            DailyRewardItem item = items.GetChild(i).GetComponent<DailyRewardItem>();
            if (item) {
                item.Init(i);
            }
        }
    }

    private void InitRewards() {
        Transform items = transform.Find("Rewards/Items");
        DailyReward.RewardData[] rewards = Daily.instance.DailyReward.Config.Rewards;

        for (int i = 0; i < rewards.Length; i++) {
            Transform item = items.GetChild(i);

            // A skin day that fell back to gems on an earlier show keeps its gems.
            item.Find("Gem").gameObject.SetActive(rewards[i].type == DailyReward.RewardType.GEM || (selectedSkinPrizes != null && !selectedSkinPrizes.ContainsKey(i)));

            if (rewards[i].type == DailyReward.RewardType.GEM) {
                item.Find("Gem/Count").GetComponent<TextMeshProUGUI>().text = rewards[i].count.ToString();
            }
        }

        // Skins are picked on the first show and whenever a reward is ready, so a menu reopened
        // while waiting keeps showing the same skins.
        if (selectedSkinPrizes == null || Daily.instance.DailyReward.IsReady()) {
            selectedSkinPrizes = new Dictionary<int, SkinPrize>();

            int count = 0;
            for (int i = 0; i < rewards.Length; i++) {
                if (rewards[i].type == DailyReward.RewardType.SKIN) {
                    count++;
                }
            }

            int seed = 1;
            // The draw can return fewer prizes than skin days, or none, when few locked skins
            // remain.
            availableSkinPrizes = GetRandomLockedSkins(count, seed);

            DailyReward.SkinReward[] prioritizedSkins = Daily.instance.DailyReward.Config.PrioritizedSkins;
            // Only the first prioritized skin that is still locked is used; the loop stops after
            // it.
            for (int i = 0; i < prioritizedSkins.Length; i++) {
                UnlockableSkin skin = SkinsManager.instance.FindSkin(prioritizedSkins[i].PackId, prioritizedSkins[i].SkinId);

                if (skin.IsLocked() && availableSkinPrizes.Length > 0) {
                    // The first locked prioritized skin replaces the first random pick, which
                    // takes its place if it was picked later too. With no skin days there are no
                    // picks to replace.
                    int picked = Array.FindIndex(availableSkinPrizes, prize => prize.skin == skin);
                    if (picked > 0) {
                        availableSkinPrizes[picked] = availableSkinPrizes[0];
                    }
                    availableSkinPrizes[0] = new SkinPrize(prioritizedSkins[i].PackId, skin);
                    break;
                }
            }

            int skinCounter = 0;
            for (int i = 0; i < rewards.Length; i++) {
                if (rewards[i].type == DailyReward.RewardType.SKIN) {
                    Transform item = items.GetChild(i);

                    // Skin days are matched to prizes in order. Once the prizes run out, later
                    // skin days show gems instead and get no entry in selectedSkinPrizes; e.g.
                    // with three skin days and two prizes, the third skin day shows its gem count.
                    bool skinPrize = skinCounter < availableSkinPrizes.Length;

                    item.Find("Gem").gameObject.SetActive(!skinPrize);
                    item.Find("Skin").gameObject.SetActive(skinPrize);

                    if (!skinPrize) {
                        item.Find("Gem/Count").GetComponent<TextMeshProUGUI>().text = rewards[i].count.ToString();
                    }
                    else {
                        Transform itemHolder = item.Find("Skin/Item");

                        // clean up
                        while (itemHolder.childCount > 0) {
                            GameObject destroy = itemHolder.GetChild(0).gameObject;
                            destroy.transform.SetParent(null);
                            Destroy(destroy);
                        }

                        UnlockableSkin skin = availableSkinPrizes[skinCounter].skin;
                        GameObject prize = Instantiate(skin.GetPrefab(), itemHolder);
                        DGameObject.SetLayer(prize, "UI", true);

                        // The fit scale and centering are computed with the Rewards container at
                        // unit scale, and its scale is restored afterwards.
                        Vector3 parentScale = items.parent.localScale;
                        items.parent.localScale = Vector3.one;

                        prize.transform.localEulerAngles = SkinsManager.instance.GetSkinPackMenuRotation(availableSkinPrizes[skinCounter].packId);
                        prize.transform.localScale = DMath.GetFitScale(prize, transform.Find("Helpers/SkinScaleHelper").gameObject);
                        prize.transform.position = DMath.GetCenteredPosition(prize, prize.transform.parent.position);

                        items.parent.localScale = parentScale;

                        selectedSkinPrizes.Add(i, new SkinPrize(availableSkinPrizes[skinCounter].packId, skin));
                    }

                    skinCounter++;
                }
            }
        }
    }

    private IEnumerator UpdateClock() {
        RectTransform clockHand = transform.Find("Rewards/Time/Clock/Hand").GetComponent<RectTransform>();

        clockHand.DOKill();

        clockHand.localEulerAngles = new Vector3(0, 0, 0);
        // The hand turns a quarter turn each second, adding to its angle on every loop, and
        // SetUpdate(true) makes it ignore the time scale.
        clockHand.DOLocalRotate(new Vector3(0, 0, -90), 1f, RotateMode.Fast).SetUpdate(true).SetLoops(-1, LoopType.Incremental).SetEase(Ease.OutElastic, 1.075f);

        TextMeshProUGUI clockText = transform.Find("Rewards/Time").Find("Text").GetComponent<TextMeshProUGUI>();
        clockText.color = Color.white;

        while (true) {

            string text = "";
            // Only the hours, minutes and seconds parts of the remaining span are shown, each
            // padded to two digits, e.g. 1 h 2 min 3 s reads 01:02:03.
            TimeSpan time = nextTime.Subtract(DateTime.Now);

            Daily.instance.DailyReward.IsReady();

            text = time.Hours.ToString("D2") + ":" + time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");
            clockText.color = Color.white;
            clockText.text = "Next Reward In " + text;

            
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    /// <summary>
    /// Polls readiness every frame and reacts when it turns from false to true while the menu is
    /// open.
    /// </summary>
    private IEnumerator WaitForReady() {
        bool wasReady = Daily.instance.DailyReward.IsReady();

        while (true) {
            if (Daily.instance.DailyReward.IsReady() && wasReady) {
                if (Daily.instance.DailyReward.IsReadyAgain()) {
                    SetNextTime();
                }
                yield return 0;
            }
            else {
                // Readiness has just arrived: the rewards and button are hidden, and after 0.4 s
                // the days are reset and selectedSkinPrizes is cleared so InitRewards draws new
                // skins, then everything is shown again with the button enabled.
                if (Daily.instance.DailyReward.IsReady() && !wasReady) {
                    CanvasGroup rewards = transform.Find("Rewards").GetComponent<CanvasGroup>();

                    Ui.Hide(rewards, false, true, 1f);
                    if (claimButton.gameObject.activeSelf) {
                        Ui.Hide(claimButton, false, true, 1f);
                    }

                    yield return new WaitForSecondsRealtime(0.4f);

                    Daily.instance.DailyReward.ResetRewards();
                    selectedSkinPrizes = null;
                    InitParts();
                    InitRewards();
                    Ui.Show(rewards, false, true, 1f);
                    Ui.Show(claimButton, false, true, 1f);

                    SetClaimButton(true);

                    SetNextTime();
                }
                wasReady = Daily.instance.DailyReward.IsReady();
                yield return 0;
            }
        }
    }

    /// <summary>
    /// A disabled button shows its Overlay; an enabled one shows its LightMask instead.
    /// </summary>
    private void SetClaimButton(bool active) {
        claimButton.interactable = active;
        claimButton.transform.Find("Overlay").gameObject.SetActive(!active);
        claimButton.transform.Find("LightMask").gameObject.SetActive(active);
    }

    /// <summary>
    /// Collects every skin of every pack, shuffles them with the seed and keeps the first count
    /// that are locked, in shuffled order. The result is shorter than count when fewer locked skins
    /// exist, and empty when count is zero.
    /// </summary>
    private SkinPrize[] GetRandomLockedSkins(int count, int seed) {
        int packCount = SkinsManager.instance.GetSkinPackCount();

        List<SkinPrize> skinsList = new List<SkinPrize>();
        for (int i = 0; i < packCount; i++) {
            string packId = SkinsManager.instance.GetSkinPackId(i);
            int skinCount = SkinsManager.instance.GetSkinCount(packId);
            for (int j = 0; j < skinCount; j++) {
                skinsList.Add(new SkinPrize(packId, SkinsManager.instance.GetSkin(packId, j)));
            }
        }
        DRandom.Shuffle(skinsList, seed);

        List<SkinPrize> result = new List<SkinPrize>();
        for (int i = 0; result.Count < count && i < skinsList.Count; i++) {
            if (skinsList[i].skin.IsLocked()) {
                result.Add(skinsList[i]);
            }
        }

        return result.ToArray();
    }
}
