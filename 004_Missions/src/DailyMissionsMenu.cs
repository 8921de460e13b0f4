/*
 * Drives the daily missions screen: on show it resets missions if a new batch is due, binds each
 * mission row, chooses a locked skin as the prize for the last row, and starts two coroutines, one
 * refreshing the countdown every real-time second and one polling readiness every frame. When
 * readiness turns on, or after a rewarded ad pays for a skip, ReshowMissions hides the rows,
 * resets the missions through the Daily singleton, rebinds rows and rewards, and shows them again.
 * Claims come back from rows through OnRewardClaimed, which grants the selected skin for the last
 * row and gems for any other row. The resetting flag and the reset button's raycast blocking keep
 * a second skip from starting while a reshow runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Utils;
using Meldarex.Framework;

public class DailyMissionsMenu : UiElement
{
    /// <summary>
    /// Assigned in InitElements, so OnShow must run before anything reads it.
    /// </summary>
    private CanvasGroup timeGroup;
    /// <summary>
    /// Parent of the mission rows; a row's child index is its mission index, and the last child is
    /// the row that can carry the skin prize.
    /// </summary>
    private Transform items;
    private Transform resetButton;
    /// <summary>
    /// Raycasts are turned off when a paid skip starts and turned back on at the end of
    /// ReshowMissions.
    /// </summary>
    private CanvasGroup resetGroup;

    /// <summary>
    /// Maps a row index to the skin shown as its prize; rebuilt by InitRewards, and OnRewardClaimed
    /// grants a skin only when the last row's index is present here.
    /// </summary>
    private Dictionary<int, SkinPrize> selectedSkinPrizes;
    /// <summary>
    /// Candidate skins for the prize row; built with a count of 1, so it holds at most one entry.
    /// </summary>
    private SkinPrize[] availableSkinPrizes;

    /// <summary>
    /// True from the rewarded-ad callback until ReshowMissions finishes; OnResetPressed ignores
    /// presses while it is set.
    /// </summary>
    private bool resetting = false;

    public override void OnShow()
    {
        // Stops coroutines from an earlier showing so only one clock and one readiness watcher run
        // at a time.
        StopAllCoroutines();

        resetting = false;

        // A due batch is reset before any row is bound, so InitElements and InitRewards read the
        // new missions rather than the expired ones.
        if (Daily.instance.DailyMissions.IsReady())
        {
            Daily.instance.DailyMissions.ResetMissions(false);
        }

        // InitElements must come first: it assigns items, resetButton and resetGroup, which
        // InitRewards and the coroutines use.
        InitElements();
        InitRewards();

        StartCoroutine(UpdateClock());
        StartCoroutine(WaitForReady());

        Daily.instance.DailyMissions.OnSeenMissions();

        Journey.Send("DailyMissionsMenu");
    }

    public override void OnHide()
    {
        // Stops the clock and the readiness watcher so nothing polls or reshows while the menu is
        // hidden.
        StopAllCoroutines();
    }

    public override bool HandleBackButton()
    {
        Hide();
        // Returning true reports the back press as handled after closing the menu.
        return true;
    }

    public void OnBackPressed()
    {
        Hide();
    }

    public void OnResetPressed()
    {
        if (resetting) return;

        // Nothing changes here directly; the skip only starts inside the callback handed to
        // ShowRewardedAd.
        AdManager.instance.ShowRewardedAd("daily-missions-skip-all", () =>
        {
            // Both the flag and the raycast block are set before the reshow starts, so taps during
            // its animation do nothing.
            resetting = true;

            resetGroup.blocksRaycasts = false;

            // The reshow resets the missions while they are hidden.
            StartCoroutine(ReshowMissions(true));
        }, null);
    }

    public void OnRewardClaimed(int index)
    {
        // The gem amount is the mission's GetReward applied to the config's base gem count; it is
        // computed for every claim but only used in the gem branch.
        int gemReward = Daily.instance.DailyMissions.GetMissionByIndex(index).GetReward(Daily.instance.DailyMissions.Config.GemCountBase);

        VibrationManager.Heavy();

        // give reward
        if (index == items.childCount - 1 && selectedSkinPrizes.ContainsKey(index))
        {
            SkinPrize prize = selectedSkinPrizes[index];

            // The skin is granted by setting the progress of its challenge in SkinsManager to 1,
            // which needs both the pack id and the skin id.
            SkinsManager.instance.FindChallenge(prize.packId, prize.skin.GetId()).SetProgress(1);

            ParticleSystem effect = transform.Find("Effects").Find("SkinEffect").GetComponent<ParticleSystem>();
            Vector3 skinSpot = items.GetChild(index).Find("Skin/Item").position;
            // The effect takes the skin's x and y but keeps its own z, so it stays at its depth
            // while appearing over the skin.
            effect.transform.position = new Vector3(skinSpot.x, skinSpot.y, effect.transform.position.z);
            effect.Emit(50);

            Journey.Send("DailyMissionsRewardBig");
        }
        else
        {
            int count = gemReward;
            // The 30 gem particles start at the row's gem icon; the actual gems are added by the
            // separate AddItem event on the next line.
            EventManager.instance.Call(new Events.UI.AddItemParticlesWorld(BasicItems.GEM, items.GetChild(index).GetComponent<DailyMissionItem>().GetGemPosition(), 30));
            EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, count));

            Analytics.SendEarnGems(count, Analytics.GemSource.DAILY_MISSION);

            Journey.Send("DailyMissionsRewardSmall");
        }
    }

    private void Hide()
    {
        UiManagerBase.main.Invoke("HideDailyMissionsMenu");
    }

    private void InitElements()
    {
        // Every lookup uses fixed child names, so renaming an object in the hierarchy makes these
        // calls fail with null references.
        timeGroup = transform.Find("Missions").Find("Time").GetComponent<CanvasGroup>();
        items = transform.Find("Missions").Find("Items");
        resetButton = transform.Find("ResetButton").transform;

        resetGroup = resetButton.GetComponent<CanvasGroup>();
        // Re-enables the reset button in case a hide interrupted a reshow that had disabled it.
        resetGroup.blocksRaycasts = true;

        CanvasGroup missionsGroup = transform.Find("Missions").GetComponent<CanvasGroup>();
        // Shows the missions group again if an earlier animation left it inactive or faded.
        if (!missionsGroup.gameObject.activeSelf || missionsGroup.alpha < 1) Ui.Show(missionsGroup);

        // kill any existing animation
        for (int i = 0; i < items.childCount; i++)
        {
            // Removes AnimatedUiElement components that ReshowMissions adds and kills row tweens,
            // restoring scale 1 so a menu hidden mid-animation reopens at normal size.
            AnimatedUiElement animatedUiElement = items.GetChild(i).GetComponent<AnimatedUiElement>();
            if (animatedUiElement != null) Destroy(animatedUiElement);

            items.GetChild(i).DOKill();
            items.GetChild(i).localScale = Vector3.one;
        }


        // Same cleanup for the countdown block, which ReshowMissions also animates.
        Transform time = transform.Find("Missions").Find("Time");
        AnimatedUiElement element = time.GetComponent<AnimatedUiElement>();
        if (element != null) Destroy(element);
        time.DOKill();
        time.localScale = Vector3.one;

        InitParts();
    }

    private void InitParts()
    {
        // items
        for (int i = 0; i < items.childCount; i++)
        {
            // Each row is bound to the mission with its own child index; children without a
            // DailyMissionItem are skipped.
            DailyMissionItem item = items.GetChild(i).GetComponent<DailyMissionItem>();

            if (item)
            {
                item.Init(i);
            }
        }
    }

    /// <summary>
    /// resetSpecial false keeps the skin model already under the prize row, with its spin, and only
    /// rebuilds the prize mapping; ReshowMissions passes false when a skip leaves the special
    /// mission in place.
    /// </summary>
    private void InitRewards(bool resetSpecial = true)
    {
        Transform itemsParent = transform.Find("Missions").Find("Items");

        // we need to know which skin was attached in which prize layout
        if (selectedSkinPrizes == null) selectedSkinPrizes = new Dictionary<int, SkinPrize>();
        else selectedSkinPrizes = new Dictionary<int, SkinPrize>();

        // only one big skin - rest are gems
        availableSkinPrizes = GetRandomLockedSkins(1, 1);

        DailyMissionsManager.SkinReward[] skins = Daily.instance.DailyMissions.Config.PrioritizedSkins;
        // The first locked skin in the config's PrioritizedSkins replaces the random candidate;
        // later entries are not checked.
        for (int i = 0; i < skins.Length; i++)
        {
            UnlockableSkin skin = SkinsManager.instance.FindSkin(skins[i].PackId, skins[i].SkinId);
            if (skin.IsLocked())
            {
                availableSkinPrizes[0] = new SkinPrize(skins[i].PackId, skin);
                break;
            }
        }

        int availableIndex = 0;
        // The loop starts at the last child, so only the last row is set up here: it becomes the
        // skin row when a candidate exists, otherwise it shows a gem count.
        for (int i = items.childCount - 1; i < items.childCount; i++)
        {
            Transform item = itemsParent.GetChild(i);

            IDailyMission mission = Daily.instance.DailyMissions.GetMissionByIndex(i);

            // True while a candidate skin is still unassigned; availableIndex advances after each
            // handled row.
            bool useSkin = availableIndex < availableSkinPrizes.Length;

            // disable prizes
            item.Find("Prize").gameObject.SetActive(!useSkin);

            // gem
            if (!useSkin)
            {
                // done
                if (mission.RewardCollected)
                {
                    // A collected gem row ends setup, leaving its prize visible but its gem icon
                    // and count untouched.
                    break;
                }

                // give gem
                item.Find("Prize/Gem").gameObject.SetActive(!useSkin);
                // The count text reads the last mission's reward, which is the row handled here,
                // prefixed with a plus sign.
                item.Find("Prize/Count").GetComponent<TextMeshProUGUI>().text = "+" + Daily.instance.DailyMissions.GetMissionByIndex(items.childCount - 1).GetReward(Daily.instance.DailyMissions.Config.GemCountBase);

            }
            // skin
            else
            {
                //update UI
                Transform skinParent = item.Find("Skin").Find("Item");

                // remove old
                while (resetSpecial && skinParent.childCount > 0)
                {
                    GameObject old = skinParent.GetChild(0).gameObject;
                    old.transform.SetParent(null);
                    Destroy(old);
                }

                // done
                if (mission.RewardCollected)
                {
                    break;
                }

                item.Find("Skin").gameObject.SetActive(useSkin);

                UnlockableSkin skin = availableSkinPrizes[availableIndex].skin;

                // The prize is recorded even when resetSpecial is false, so a kept model still
                // maps to a prize in OnRewardClaimed.
                selectedSkinPrizes.Add(i, new SkinPrize(availableSkinPrizes[availableIndex].packId, skin));

                if (resetSpecial)
                {

                    GameObject skinPrefab = Instantiate(skin.GetPrefab(), skinParent);
                    DGameObject.SetLayer(skinPrefab, "UI", true);

                    // The parent of the rows and the row itself are set to scale 1 while the model
                    // is fitted against SkinScaleHelper, so an animated scale does not distort the
                    // fit; both scales are restored afterwards.
                    Transform scaleFixHelper = itemsParent.parent;
                    Vector3 scaleOriginal = scaleFixHelper.localScale;
                    scaleFixHelper.localScale = new Vector3(1, 1, 1);

                    skinPrefab.transform.localEulerAngles = SkinsManager.instance.GetSkinPackMenuRotation(availableSkinPrizes[availableIndex].packId);

                    Vector3 originalSkinScale = item.localScale;
                    item.localScale = Vector3.one;
                    skinPrefab.transform.localScale = DMath.GetFitScale(skinPrefab, transform.Find("Helpers").Find("SkinScaleHelper").gameObject);
                    skinPrefab.transform.position = DMath.GetCenteredPosition(skinPrefab, skinPrefab.transform.parent.position);
                    item.localScale = originalSkinScale;

                    scaleFixHelper.localScale = scaleOriginal;

                    skinParent.DOKill();
                    // The model swings around y from -30 to +30 degrees over 4 seconds and back
                    // forever; SetUpdate(true) keeps the swing running when the time scale is 0.
                    float randomAngle = 60;
                    skinParent.localEulerAngles = new Vector3(0, -randomAngle / 2, 0);
                    skinParent.DOLocalRotate(new Vector3(0, randomAngle / 2, 0), 4.0f, RotateMode.Fast).SetEase(Ease.InOutSine).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);

                }
            }

            availableIndex++;
        }
    }

    private IEnumerator<WaitForSecondsRealtime> UpdateClock()
    {
        // The clock hand turns -90 degrees each second with an elastic ease; incremental loops add
        // each turn to the last so the hand keeps going round, on unscaled time.
        RectTransform clockObject = transform.Find("Missions").Find("Time").Find("Clock").Find("Hand").GetComponent<RectTransform>();
        clockObject.DOKill();
        clockObject.localEulerAngles = new Vector3(0, 0, 0);
        clockObject.DOLocalRotate(new Vector3(0, 0, -90), 1.0f, RotateMode.Fast).SetUpdate(true).SetLoops(-1, LoopType.Incremental).SetEase(Ease.OutElastic, 1.075f);

        TextMeshProUGUI clockText = transform.Find("Missions").Find("Time").Find("Text").GetComponent<TextMeshProUGUI>();

        while (true)
        {
            // Time left is measured from NextTime against the local clock on every tick.
            TimeSpan timeLeft = Daily.instance.DailyMissions.NextTime.Subtract(DateTime.Now);

            bool missionsReady = Daily.instance.DailyMissions.IsReady();

            string clockString = "";
            // Only the hours, minutes and seconds parts are shown, two digits each; 5 h 3 min 7 s
            // becomes "05:03:07", and whole days are not shown.
            clockString += timeLeft.Hours.ToString("D2");
            clockString += ":";
            clockString += timeLeft.Minutes.ToString("D2");
            clockString += ":";
            clockString += timeLeft.Seconds.ToString("D2");

            // The localized prefix falls back to the given English text if no localized string is
            // found.
            clockText.text = LocalizationUtils.GetLocalizedString("Meldarex.Framework.DailyMissions", "daily-missions.new", "New Missions In") + " " + clockString;

            yield return new WaitForSecondsRealtime(1);
        }
    }

    private IEnumerator<WaitForSecondsRealtime> WaitForReady()
    {
        // Reshows only on a change from not ready to ready, so missions that stay ready do not
        // restart the animation every frame. Example: wasReady false and IsReady true starts one
        // reshow, then wasReady becomes true.
        bool wasReady = Daily.instance.DailyMissions.IsReady();
        while (true)
        {
            if (Daily.instance.DailyMissions.IsReady() && wasReady) yield return null;
            else
            {
                if (Daily.instance.DailyMissions.IsReady() && !wasReady)
                {
                    StartCoroutine(ReshowMissions());
                }

                wasReady = Daily.instance.DailyMissions.IsReady();
                yield return null;
            }

        }
    }

    /// <summary>
    /// skip true is the paid skip. If the special row is not yet collected, a skip leaves that row,
    /// its skin and the countdown in place and only cycles the other rows; a timed reset or a skip
    /// after collecting cycles everything. Order: hide button, timer and rows, reset data, rebind,
    /// show them again, then clean up.
    /// </summary>
    private IEnumerator<WaitForSecondsRealtime> ReshowMissions(bool skip = false)
    {
        Transform itemsParent = transform.Find("Missions").Find("Items");

        int specialMission = Daily.instance.DailyMissions.GetSpecialMissionIndex();

        IDailyMission skinMission = Daily.instance.DailyMissions.GetMissionByIndex(specialMission);

        DailyMissionItem item = itemsParent.GetChild(specialMission).GetComponent<DailyMissionItem>();

        bool skinMissionClaimed = item.GetState() == DailyMissionItem.State.COLLECTED;

        // Reduces to !skip or skinMissionClaimed; a skip with the special row still open gives
        // false.
        bool refreshSpecialMission = !skip || (skip && skinMissionClaimed);

        Ui.PlayDisappearAnimation(resetButton);

        bool resetTime = !skip || (skip && skinMissionClaimed);

        Transform time = transform.Find("Missions").Find("Time");
        if (resetTime)
        {
            time.gameObject.AddComponent<AnimatedUiElement>();
            Ui.PlayDisappearAnimation(time);
            yield return new WaitForSecondsRealtime(0.1f);
        }


        // Filled in reverse, so index 0 holds the last row and rows disappear and reappear from
        // last to first. When the last row is left out, index 0 stays null, which is why the loops
        // below skip i == 0 unless refreshSpecialMission is set. Example: four rows without
        // refresh fill indices 3, 2, 1.
        AnimatedUiElement[] uiElements = new AnimatedUiElement[itemsParent.childCount];

        int counter = 0;
        for (int i = 0; i < itemsParent.childCount; i++)
        {
            if( i != itemsParent.childCount - 1 || refreshSpecialMission)
            {
                uiElements[itemsParent.childCount - 1 - counter] = itemsParent.GetChild(i).gameObject.AddComponent<AnimatedUiElement>();
                counter++;
            } 


        }

        for (int i = 0; i < uiElements.Length; i++)
        {
            if (i != 0 || refreshSpecialMission)
            {
                Ui.PlayDisappearAnimation(uiElements[i].transform);
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }

        // The data reset runs while the rows are hidden, so the new content arrives with the
        // appear animation.
        yield return new WaitForSecondsRealtime(0.2f);

        Daily.instance.DailyMissions.ResetMissions(skip);

        // InitRewards builds a new map, so clearing it here only drops the old selection.
        selectedSkinPrizes = null;

        InitParts();
        InitRewards(refreshSpecialMission);

        if (resetTime)
        {
            Ui.PlayAppearAnimation(time);
            yield return new WaitForSecondsRealtime(0.1f);
        }

        for (int i = 0; i < uiElements.Length; i++)
        {
            if (i != 0 || refreshSpecialMission)
            {
                Ui.PlayAppearAnimation(uiElements[i].transform);
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }

        Daily.instance.DailyMissions.OnSeenMissions();

        yield return new WaitForSecondsRealtime(0.5f);

        if (resetTime)
        {
            Destroy(time.GetComponent<AnimatedUiElement>());
        }

        // Removes the temporary animation components with the same index 0 rule used when they
        // were played.
        for (int i = 0; i < itemsParent.childCount; i++)
        {
            if (i != 0 || refreshSpecialMission)
            {
                Destroy(uiElements[i]);
            }
        }

            Ui.PlayAppearAnimation(resetButton);

        // Clearing the flag and re-enabling raycasts last lets the skip button work again only
        // after the reshow has fully finished.
        resetting = false;
        resetGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Collects every skin of every pack, shuffles the list with the given seed, then takes the
    /// first count locked skins in shuffled order; it returns fewer than count, possibly none, when
    /// there are not enough locked skins.
    /// </summary>
    private SkinPrize[] GetRandomLockedSkins(int count, int seed)
    {
        int skinPacks = SkinsManager.instance.GetSkinPackCount();

        List<SkinPrize> allSkinsList = new List<SkinPrize>();

        for (int i = 0; i < skinPacks; i++)
        {
            string packId = SkinsManager.instance.GetSkinPackId(i);
            int skins = SkinsManager.instance.GetSkinCount(packId);
            for (int j = 0; j < skins; j++)
            {
                allSkinsList.Add(new SkinPrize(packId, SkinsManager.instance.GetSkin(packId, j)));
            }
        }
        DRandom.Shuffle(allSkinsList, seed);

        List<SkinPrize> skins2 = new List<SkinPrize>();
        for (int i = 0; skins2.Count < count && i < allSkinsList.Count; i++)
        {
            if (allSkinsList[i].skin.IsLocked())
            {
                skins2.Add(allSkinsList[i]);
            }
        }

        return skins2.ToArray();
    }

    /// <summary>
    /// Keeps the pack id alongside the skin because SkinsManager lookups such as FindChallenge and
    /// GetSkinPackMenuRotation need both.
    /// </summary>
    private class SkinPrize
    {
        public readonly string packId;
        public readonly UnlockableSkin skin;

        public SkinPrize(string packId, UnlockableSkin skin)
        {
            this.packId = packId;
            this.skin = skin;
        }
    }
}
