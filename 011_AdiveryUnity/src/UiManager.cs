/*
 * Decides which menus and HUD groups are on screen, reacting to the core and progression events
 * registered in Init. OnInit records whether a challenge or a bonus level is running and builds
 * the matching start screen, then opens any challenge that a previous win left pending. The public
 * Show/Hide pairs swap the start screen for a menu and toggle the VortexAdManager ad. The win and
 * fail paths hide the in-game HUD and open result menus after realtime delays. The recorded flags,
 * levelOver and the pending challenge number are shared across these handlers, so OnInit must run
 * before the win, fail and revive paths use them.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meldarex.Framework.CommonUI;
using UnityEngine;

public class UiManager : UiManagerBase
{
    public static UiManager instance;

    /// <summary>
    /// Scene-set switches that guard most Show/Hide calls for their element; a false flag leaves
    /// that element alone in the guarded calls.
    /// </summary>
    [SerializeField] private bool hasGemGroup;
    [SerializeField] private bool hasKeyGroup;
    [SerializeField] private bool hasScoreGroup;
    [SerializeField] private bool hasProgressBar;

    private GemGroup gemGroup;
    private KeyGroup keyGroup;

    /// <summary>
    /// Recorded in OnInit so later handlers see the mode the level started in. wasBonusLevel is
    /// assigned only outside challenges, so during a challenge it keeps its earlier value.
    /// </summary>
    private bool wasBonusLevel;
    private bool wasChallenge;
    /// <summary>
    /// Shared by ShowBonusLevelIndicator and OnWinInternal: whichever hides the bonus indicator
    /// first sets it, and the other then skips its hide.
    /// </summary>
    private bool bonusLevelIndicatorDisappeared;

    /// <summary>
    /// Set by a win and cleared in OnInit; while it is true, closing the skins menu restarts the
    /// scene instead of returning to the start menu.
    /// </summary>
    private bool levelOver = false;

    /// <summary>
    /// -1 means nothing is pending; any other value is a 1-based challenge number, so 3 opens
    /// GetChallenge(2).
    /// </summary>
    private int challengeToShowAfterSceneLoad = -1;

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);

        // The provider passes includeInactive true, so it finds the skins menu even while that
        // menu is hidden.
        if (MessageManager.instance)
            MessageManager.instance.Listen("SkinsMenu", () => GetComponentInChildren<SkinsMenu>(true).gameObject);
    }

    protected override void Init()
    {
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Core.PreInit>(this, OnPreInit);
        EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);
        EventManager.instance.AddListener<Events.Progression.Fail>(this, OnFail);
        EventManager.instance.AddListener<Events.Progression.Win>(this, OnWin);
        EventManager.instance.AddListener<Events.Progression.Revive>(this, OnRevive);
    }

    private void OnInit()
    {
        // Activate some of the game interface.
        canvas.transform.Find("Inventory").gameObject.SetActive(true);
        canvas.transform.Find("InventoryEffects").gameObject.SetActive(true);

        gemGroup = canvas.transform.Find("Inventory").Find("Gems").GetComponent<GemGroup>();
        keyGroup = canvas.transform.Find("Inventory").Find("Keys").GetComponent<KeyGroup>();
        gemGroup.Init();
        keyGroup.Init();

        // Both groups start hidden, and the branches below re-show only what each mode needs.
        gemGroup.Hide();
        keyGroup.Hide();

        wasChallenge = ChallengesManager.instance.IsAnyChallengeActive();

        if (!wasChallenge)
        {
            wasBonusLevel = LevelManager.instance.IsBonusLevel();
            if (!wasBonusLevel)
            {
                // On a normal level the start screen comes from OnRoadMapHide; it is called here
                // only when the road map should not appear, and otherwise nothing here shows the
                // start menu.
                if (!RoadMap.instance.ShouldBeVisible())
                    OnRoadMapHide();
            }
            else
            {
                // A bonus level gets the timed indicator plus gems and score, but no start menu.
                StartCoroutine(ShowBonusLevelIndicator());
                if (hasGemGroup) gemGroup.Show();
                if (hasKeyGroup) keyGroup.Hide();
                if (hasScoreGroup) Show<ScoreGroup>(false, false);
            }
        }
        else
        {
            if (hasKeyGroup) keyGroup.Hide();
            if (hasProgressBar) Show<ProgressBar>(false, false);
            // The challenge start menu appears after the default 0.3 s delay, and only if the game
            // is still READY_TO_PLAY by then.
            ShowChallengeStartMenu();

            EventManager.instance.Call<Events.UI.WorldNoLongerOccluded>(null);
        }

        if (challengeToShowAfterSceneLoad != -1)
        {
            ShowChallengesMenu();
            // The stored number is 1-based, so 1 is subtracted for the 0-based challenge index.
            // Details open only for a challenge that has never been finished; the list menu opens
            // either way.
            if (!ChallengesManager.instance.GetChallenge(challengeToShowAfterSceneLoad - 1).IsFinishedOnce())
            {
                Get<ChallengesMenu>().ShowChallenge(challengeToShowAfterSceneLoad - 1);
            }
            // Reset so the pending challenge opens only once.
            challengeToShowAfterSceneLoad = -1;
        }

        levelOver = false;
    }

    private void OnPreInit()
    {
        // Level 1 hides the extra-blocks button and level 2 or later shows it; the path must match
        // the hierarchy.
        bool isActive = LevelManager.instance.GetCommonLevelNumber() > 1;
        transform.Find("Canvas/StartMenu/ExtraBlocksButton").gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Each Show/Hide menu pair below hides StartMenu and LevelNumberIndicator and the ad while the
    /// menu is open; the Hide side restores the start menu with no delay and shows the ad again.
    /// </summary>
    public void ShowSettingsMenu()
    {
        Hide<StartMenu>();
        Hide<LevelNumberIndicator>();
        Show<SettingsMenu>();
        VortexAdManager.instance.HideAd();
    }

    public void HideSettingsMenu()
    {
        ShowStartMenu(0f);
        Show<LevelNumberIndicator>();
        Hide<SettingsMenu>();
        VortexAdManager.instance.ShowAd();
    }

    public void ShowSkinsMenu()
    {
        // Skins can be opened from the win screen, so WinMenu is hidden too. TimeCount is shown
        // only after non-bonus wins, hence the bonus guard.
        Hide<WinMenu>(false, false);
        Hide<StartMenu>(false, false);
        Hide<LevelNumberIndicator>(false, false);
        if (!wasBonusLevel) Hide<TimeCount>(false, false);

        VortexAdManager.instance.HideAd();

        if (hasProgressBar) Hide<ProgressBar>(false, false);
        if (hasScoreGroup) Hide<ScoreGroup>(false, false);

        Show<SkinsMenu>();

        if (!gemGroup.IsShowing()) gemGroup.Show();
        if (hasKeyGroup && keyGroup.IsShowing()) keyGroup.Hide();
    }

    public void HideSkinsMenu()
    {
        // After a win there is no start screen to return to, so the scene is restarted instead.
        if (levelOver)
        {
            SceneTransitionManager.instance.RestartGameScene();
            return;
        }

        ShowStartMenu(0f);
        Show<LevelNumberIndicator>();
        Hide<SkinsMenu>(false, false);
        VortexAdManager.instance.ShowAd();

        if (hasProgressBar) Show<ProgressBar>(false, false);
        if (hasScoreGroup) Show<ScoreGroup>(false, false);
        // Keys stay hidden on bonus levels, matching the bonus branch of OnInit.
        if (hasKeyGroup && !wasBonusLevel) keyGroup.Show();

        if (gemGroup.IsShowing()) gemGroup.Hide();
    }

    public void ShowChallengesMenu()
    {
        Hide<StartMenu>(false);
        Hide<LevelNumberIndicator>(false);
        Show<ChallengesMenu>(false, false);
        if (hasKeyGroup && keyGroup.IsShowing()) keyGroup.Hide();
        // Paired with the WorldNoLongerOccluded call in HideChallengesMenu; the two must stay
        // balanced.
        EventManager.instance.Call<Events.UI.WorldOccluded>(null);
    }

    public void HideChallengesMenu()
    {
        // If StartMenu is still active, only its appear animation is replayed instead of showing
        // it again.
        if (!IsActive<StartMenu>())
        {
            ShowStartMenu(0f);
            Show<LevelNumberIndicator>();
        }
        else
        {
            Ui.PlayAppearAnimation(Get<StartMenu>().transform);
        }

        Hide<ChallengesMenu>(false, false);
        if (hasKeyGroup) keyGroup.Show();
        EventManager.instance.Call<Events.UI.WorldNoLongerOccluded>(null);
    }

    public void ShowRouletteMenu()
    {
        Hide<StartMenu>();
        Show<RouletteMenu>(true);
        Hide<LevelNumberIndicator>();
        VortexAdManager.instance.HideAd();

        if (hasKeyGroup && keyGroup.IsShowing()) keyGroup.Hide();
        if (!gemGroup.IsShowing()) gemGroup.Show();
    }

    public void HideRouletteMenu()
    {
        ShowStartMenu(0f);
        Hide<RouletteMenu>();
        Show<LevelNumberIndicator>();
        VortexAdManager.instance.ShowAd();

        if (hasKeyGroup) keyGroup.Show();
    }

    /// <summary>
    /// Replaces the win screen in the same way ShowSkinsMenu does, hiding the progress bar, score
    /// and timer.
    /// </summary>
    public void ShowChestRoomMenu()
    {
        Show<ChestRoomMenu>(false, false);
        if (hasGemGroup) gemGroup.Show();
        if (hasKeyGroup) keyGroup.Hide();

        if (hasProgressBar) Hide<ProgressBar>(false, false);
        if (hasScoreGroup) Hide<ScoreGroup>(false, false);

        Hide<WinMenu>(false, false);

        if (!wasBonusLevel) Hide<TimeCount>(false, false);
    }

    public void ShowDailyMissionsMenu()
    {
        Hide<StartMenu>();
        Hide<LevelNumberIndicator>();
        if (keyGroup.IsShowing()) keyGroup.Hide();
        VortexAdManager.instance.HideAd();
        Show<DailyMissionsMenu>(true);
    }

    public void HideDailyMissionsMenu()
    {
        ShowStartMenu(0f);
        Show<LevelNumberIndicator>();
        if (!keyGroup.IsShowing()) keyGroup.Show();
        VortexAdManager.instance.ShowAd();
        Hide<DailyMissionsMenu>();
    }

    public void ShowDailyRewardMenu()
    {
        Hide<StartMenu>();
        Hide<LevelNumberIndicator>();
        if (keyGroup.IsShowing()) keyGroup.Hide();
        VortexAdManager.instance.HideAd();
        Show<DailyRewardMenu>(true);
    }

    public void HideDailyRewardMenu()
    {
        ShowStartMenu(0f);
        Show<LevelNumberIndicator>();
        if (!keyGroup.IsShowing()) keyGroup.Show();
        VortexAdManager.instance.ShowAd();
        Hide<DailyRewardMenu>();
    }

    public void ShowShop()
    {
        Hide<StartMenu>();
        Hide<LevelNumberIndicator>();
        Show<BuiltInShopMenu>();
        VortexAdManager.instance.HideAd();
    }

    public void HideShop()
    {
        ShowStartMenu(0f);
        Show<LevelNumberIndicator>();
        Hide<BuiltInShopMenu>();
        VortexAdManager.instance.ShowAd();
    }

    private void ShowWinMenu(Events.Progression.Win data)
    {
        if (hasProgressBar) Hide<ProgressBar>(true, false);
        if (hasScoreGroup) Hide<ScoreGroup>(true, false);
        // The win event data is handed on to WinMenu.
        Show<WinMenu>(true, true, 1, data);

        Hide<LevelNumberIndicator>(false);

        // Challenges finish without the gem and key counters.
        if (!wasChallenge)
        {
            if (hasGemGroup && !gemGroup.IsShowing()) gemGroup.Show();
            if (hasKeyGroup && !keyGroup.IsShowing()) keyGroup.Show();
        }
    }

    public void ShowMessage(string message)
    {
        Show<MessageBox>().ShowMessage(message);
    }

    public void ShowVerbalReward(int tier)
    {
        Show<VerbalReward>().ShowMessage(tier);
        // The score group adds the praise's bonus points, even while it is not on screen.
        Get<ScoreGroup>().ShowVerbalReward(tier);
    }

    public void OnAdRequested()
    {
        // Hide uses the same arguments as Show, so the overlay closes the same way it opened.
        Show<WaitOverlay>(true, false, 2.5f);
    }

    public void OnAdRequestOver()
    {
        Hide<WaitOverlay>(true, false, 2.5f);
    }

    /// <summary>
    /// Uses new rather than override, so callers holding a UiManagerBase reference get the base
    /// check. The game can start only when the base check passes and every stacked element is one
    /// of the four start-screen types; an open SettingsMenu on the stack gives false.
    /// </summary>
    public new bool CanStartGame()
    {
        if (!UiManagerBase.CanStartGame())
            return false;

        foreach (UiElement obj in stack)
        {
            if (!IsElementOfType<StartMenu>(obj) && !IsElementOfType<ChallengeStartMenu>(obj) &&
                !IsElementOfType<LevelNumberIndicator>(obj) && !IsElementOfType<BonusLevelGroup>(obj))
                return false;
        }

        return true;
    }

    public bool HandleBackButtonPress()
    {
        // Walks from the top of the stack down; the first element that handles the press stops the
        // search. An empty stack returns false.
        for (int i = stack.Count - 1; i >= 0; i--)
        {
            if (stack[i].HandleBackButton())
                return true;
        }

        return false;
    }

    public void ShowChallengeAfterSceneLoad(int challengeNumber)
    {
        // Consumed and cleared by the next OnInit.
        challengeToShowAfterSceneLoad = challengeNumber;
    }

    public void OnRoadMapHide()
    {
        // Uses the default 0.3 s delay, unlike the menu-closing paths.
        ShowStartMenu();
        Show<LevelNumberIndicator>();
        if (hasProgressBar) Show<ProgressBar>(false, false);
        if (hasScoreGroup) Show<ScoreGroup>(false, false);
        if (hasGemGroup) gemGroup.Show();
        if (hasKeyGroup) keyGroup.Show();
    }

    private void OnStart()
    {
        StartCoroutine(OnStartInternal());
    }

    private void OnWin(Events.Progression.Win data)
    {
        OnWinInternal(data);
    }

    private void OnFail(Events.Progression.Fail data)
    {
        StartCoroutine(OnDeathInternal(data));
    }

    private void OnRevive()
    {
        // In a challenge only the fail menu closes. Otherwise the in-game HUD returns, and keys
        // and gems are shown without checking the has flags.
        if (wasChallenge)
        {
            Hide<FailMenu>();
        }
        else
        {
            Show<InGameMenu>(true, false);
            Show<LevelNumberIndicator>(false);
            Hide<FailMenu>();

            keyGroup.Show();
            gemGroup.Show();
        }
    }

    private IEnumerator OnStartInternal()
    {
        // Reads the live challenge and bonus state rather than the recorded flags.
        if (!ChallengesManager.instance.IsAnyChallengeActive())
        {
            Hide<StartMenu>(false);

            if (!LevelManager.instance.IsBonusLevel())
            {
                // Realtime wait, unaffected by Time.timeScale. If the game leaves PLAYING within
                // the half second, the in-game menu is never shown.
                yield return new WaitForSecondsRealtime(0.5f);

                if (GameManager.instance.GetState() == GameManager.State.PLAYING)
                    Show<InGameMenu>(true, false);
            }
        }
        else
        {
            Hide<ChallengeStartMenu>(false);
        }
    }

    private void OnWinInternal(Events.Progression.Win data)
    {
        // Set first so that closing skins from the win screen restarts the scene.
        levelOver = true;

        Hide<InGameMenu>(true, false);

        // Hides the bonus indicator early if the win lands within its 2 s display window.
        if (wasBonusLevel && !bonusLevelIndicatorDisappeared)
        {
            Hide<BonusLevelGroup>(false, false);
            bonusLevelIndicatorDisappeared = true;
        }

        ShowFlash();

        if (ChallengesManager.instance.IsAnyChallengeActive())
        {
            ChallengesManager.instance.SetTryOver();
            int challengeNumber = ChallengesManager.instance.GetActiveChallengeNumber();
            // -1 from GetActiveChallengeNumber means there is nothing to reopen.
            if (challengeNumber != -1) ShowChallengeAfterSceneLoad(challengeNumber);
        }

        if (wasBonusLevel)
        {
            ShowBonusWinMenu();
        }
        else
        {
            ShowWinMenu(data);
            // Shown only after non-bonus wins, which is why the skins and chest menus guard their
            // TimeCount hide with wasBonusLevel.
            Show<TimeCount>(false);
        }
    }

    private void ShowFlash()
    {
        CanvasGroup flash = Get<Flash>().GetComponent<CanvasGroup>();
        flash.gameObject.SetActive(true);
        flash.alpha = 0.75f;
        // Fades alpha from 0.75 to 0 over 0.3 s linearly. SetUpdate(true) runs the tween on
        // unscaled time, so it still plays while the game is paused; the object is deactivated
        // when the fade ends.
        DOTween.To(() => flash.alpha, x => flash.alpha = x, 0f, 0.3f).SetUpdate(true).SetEase(Ease.Linear)
            .OnComplete(() => { flash.gameObject.SetActive(false); });
    }

    private IEnumerator OnDeathInternal(Events.Progression.Fail data)
    {
        // The HUD is removed at once, and the fail menu follows after 0.6 s of real time.
        Hide<InGameMenu>(true, false);
        Hide<LevelNumberIndicator>(true, false);

        keyGroup.Hide();
        gemGroup.Hide();

        yield return new WaitForSecondsRealtime(0.6f);

        if (wasChallenge)
        {
            Show<FailMenu>(true, true, 1, data);
        }
        else
        {
            Show<FailMenu>(true, true, 1, data);
        }
    }

    private IEnumerator ShowBonusLevelIndicator()
    {
        // Cleared at the start so a fresh indicator can be hidden by either this coroutine or a
        // win.
        bonusLevelIndicatorDisappeared = false;

        yield return new WaitForSecondsRealtime(0.2f);
        Show<BonusLevelGroup>();
        // The indicator stays for about 2 s unless a win hides it first.
        yield return new WaitForSecondsRealtime(2f);

        if (!bonusLevelIndicatorDisappeared)
        {
            Hide<BonusLevelGroup>(false);
            bonusLevelIndicatorDisappeared = true;
        }
    }

    private void ShowStartMenu(float delay = 0.3f)
    {
        // The delay is passed through to Show; the menu-closing paths pass 0 to show the start
        // menu at once.
        Show<StartMenu>(false, true, 1, delay);
    }

    private void ShowChallengeStartMenu(float delay = 0.3f)
    {
        StartCoroutine(ShowChallengeStartMenuInternal(delay));
    }

    private IEnumerator ShowChallengeStartMenuInternal(float delay)
    {
        // A delay of 0 or less skips the wait entirely.
        if (delay > 0) yield return new WaitForSecondsRealtime(delay);
        // Checked after the wait, so the menu is not shown if play has already begun.
        if (GameManager.instance.GetState() != GameManager.State.READY_TO_PLAY) yield break;
        Show<ChallengeStartMenu>();
    }

    private void ShowBonusWinMenu()
    {
        // Bonus wins use BonusWinMenu instead of WinMenu and get no TimeCount.
        if (hasScoreGroup) Hide<ScoreGroup>(true, false);
        Show<BonusWinMenu>(true);
    }

    public void ShowSpecialSkinProgressMenu()
    {
        // Hidden first so the timer does not stay under the skin progress menu.
        Hide<TimeCount>(false);
        Show<ProgressSkinsMenu>(true);
    }
}
