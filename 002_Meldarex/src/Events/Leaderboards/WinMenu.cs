/*
 * Runs the end-of-level win screen. On each show it looks up its child widgets by path, hides and
 * resets them, animates the banner and the optional perfect-run badge, and then starts one of
 * three coroutines: a quick restart for a replayed challenge, a quick restart for zero-reward
 * record mode, or the reward flow. The reward flow shows either a plain reward button or a
 * rewarded-ad claim button with a swinging pointer whose angle sets the gem multiplier. The button
 * handlers grant the gems and then move on to the leaderboards, the chest room offer, the skin
 * menu or a scene restart. Press flags stop gems from being granted twice, and coroutines poll
 * nextButtonPressed while they wait for the next button.
 */
using System.Collections;
using DG.Tweening;
using Events.Progression;
using UnityEngine;
using TMPro;
using Events;

public class WinMenu : UiElement
{
    /// <summary>
    /// All widget references are filled in OnShow, not in Start, so they are null until the menu
    /// has been shown once.
    /// </summary>
    private CanvasGroup background;
    private GameObject banner;
    private GameObject texts;
    private GameObject perfect;
    private GameObject rewardButton;
    private GameObject nextButton;
    private GameObject claimButton;
    private GameObject claimNoThanksButton;
    private GameObject multiplier;
    private GameObject multiplierPointer;
    private CanvasGroup perfectReward;

    private bool rewardsButtonPressed;
    private bool claimButtonPressed;
    private bool adRewardClaimed;
    private bool nextButtonPressed;
    /// <summary>
    /// Set by ShowReward only when the Win reward is positive, and read by OnRewardPressedInternal
    /// and OnOscillatorUpdate.
    /// </summary>
    private int levelRewardGems;
    
    private CanvasGroup chestRoomOffer;
    private CanvasGroup noAdsOffer;
    private CanvasGroup instagramOffer;
    private CanvasGroup leaderboards;

    private bool shouldShowChestRoom;
    private bool wasChallenge;
    private bool wasPerfect;

    /// <summary>
    /// OnShow does not reset this flag, so after the first acceptance every later press is ignored
    /// for the life of this component.
    /// </summary>
    private bool instagramOfferAcceptedOnce;

    /// <summary>
    /// OnApplicationPause sets this flag and OpenInstagram reads it to tell whether the app link
    /// took the player out of the game.
    /// </summary>
    private bool gameLostFocus;
    
    /// <summary>
    /// Stays 1 until the oscillator runs, then holds 2, 3 or 5. It is applied only when the ad
    /// claim succeeds.
    /// </summary>
    private int oscillatorMultiplier = 1;
    
    void Start()
    {
        // The listener is registered once for the component's lifetime, so the handler must cope
        // with firing before OnShow has assigned noAdsOffer.
        EventManager.instance.AddListener<Events.Monetization.NoAdsPurchased>(this, OnNoAdsPurchased);
    }
    
    public override void OnShow(object data)
    {
        // Cancels any sequence left from an earlier show, so two reward flows or next-button waits
        // cannot run side by side.
        StopAllCoroutines();

        wasChallenge = ChallengesManager.instance.IsAnyChallengeActive();
        
        background = transform.Find("Background").GetComponent<CanvasGroup>();

        banner = transform.Find("Banner").gameObject;
            
        texts = transform.Find("Banner/Texts").gameObject;
        texts.SetActive(false);
        
        TextMeshProUGUI header = texts.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI number = texts.transform.Find("LevelNumber").GetComponent<TextMeshProUGUI>();

        if (!wasChallenge)
        {
            header.text = LocalizationUtils.GetLocalizedString("Meldarex.Framework.CommonUI", "win-menu.title", "Level\nComplete");
            number.text = (LevelManager.instance.GetCommonLevelNumber() - 1).ToString();
        }
        else
        {
            header.text = "Challenge\nComplete";
            number.text = ChallengesManager.instance.GetActiveChallengeNumber().ToString();
        }
        
        ShowBanner();

        StartCoroutine(ShowBannerText());
            
        perfect = transform.Find("Perfect").gameObject;
        perfect.SetActive(false);

        // Throws if the payload is not a Win. OnShowRequiresData returns true, which requests that
        // a payload be supplied.
        Win winData = (Win)data;
        
        // This is recorded even for challenges. The badge appears only on non-challenge levels,
        // but ShowLeaderboards still plays its disappear animation whenever this is true.
        wasPerfect = winData.perfect;
        
        if (winData.perfect && !wasChallenge)
        {
            StartCoroutine(ShowPerfect(winData));
        }

        // Resets the press guards for this show. instagramOfferAcceptedOnce is deliberately left
        // alone.
        rewardsButtonPressed = false;
        claimButtonPressed = false;
        adRewardClaimed = false;

        rewardButton = transform.Find("RewardButton").gameObject;
        rewardButton.SetActive(false);

        claimButton = transform.Find("ClaimButton").gameObject;
        claimButton.SetActive(false);
        
        claimNoThanksButton = transform.Find("ClaimNoThanksButton").gameObject;
        claimNoThanksButton.SetActive(false);

        multiplier = transform.Find("Multiplier").gameObject;
        multiplierPointer = multiplier.transform.Find("Pointer").gameObject;
        multiplier.SetActive(false);

        nextButton = transform.Find("NextButton").gameObject;
        nextButton.SetActive(false);
        // Re-enables the next button in case a previous show left it non-interactable.
        nextButton.GetComponent<UnityEngine.UI.Button>().interactable = true;

        nextButtonPressed = false;

        chestRoomOffer = transform.Find("ChestRoomOffer").GetComponent<CanvasGroup>();
        chestRoomOffer.gameObject.SetActive(false);
        
        // The chest room decision is taken once at show time. Every later branch reads this cached
        // value rather than asking again.
        shouldShowChestRoom = ChestRoomManager.instance.IsChestAvailable();

        if (App.IsRecordMode())
        {
            shouldShowChestRoom = false;
        }
        
        noAdsOffer = transform.Find("NoAdsOffer").GetComponent<CanvasGroup>();
        noAdsOffer.gameObject.SetActive(false);
        
        instagramOffer = transform.Find("InstagramOffer").GetComponent<CanvasGroup>();
        instagramOffer.gameObject.SetActive(false);

        leaderboards = transform.Find("Leaderboards").GetComponent<CanvasGroup>();
        leaderboards.gameObject.SetActive(false);

        // The branches are checked in order. A replayed challenge wins over record mode, and
        // record mode skips rewards only when the reward is zero.
        if (wasChallenge && !ChallengesManager.instance.WasCurrentChallengeFinishedForFirstTime())
        {
            StartCoroutine(OnChallengeFinishedAgain());
        }
        else if (App.IsRecordMode() && winData.reward == 0)
        {
            StartCoroutine(SkipRewards());
        }
        else
        {
            StartCoroutine(ShowReward(winData));
        }
    }

    public override bool OnShowRequiresData()
    {
        return true;
    }

    void ShowBanner()
    {
        // Starts from zero scale so the banner pops in. SetUpdate(true) makes the tween ignore
        // Time.timeScale, matching the realtime waits used elsewhere.
        banner.transform.localScale = new Vector3(0f, 0f, 0f);
        banner.transform.localEulerAngles = new Vector3(0f, 0f, 0f);

        float time = 0.25f;
        banner.transform.DOScale(1f, time).SetEase(Ease.InQuad).SetUpdate(true);
    }

    IEnumerator ShowBannerText()
    {
        // The background stays transparent until 0.7 s in, after the banner text has appeared.
        background.alpha = 0f;
        
        yield return new WaitForSecondsRealtime(0.5f);
        
        texts.SetActive(true);
        Ui.PlayAppearAnimation(texts.transform);

        yield return new WaitForSecondsRealtime(0.2f);
        
        Ui.FadeIn(background, 0.5f, false);
    }

    IEnumerator ShowPerfect(Win winData)
    {
        yield return new WaitForSecondsRealtime(0.4f);
        
        perfectReward = perfect.transform.Find("Reward").GetComponent<CanvasGroup>();
        perfectReward.gameObject.SetActive(true);
    
        TextMeshProUGUI perfectRewardText;
        perfectRewardText = perfectReward.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        
        perfectRewardText.text = "+" + winData.perfectReward.ToString();
    
        perfectReward.alpha = 0f;
        perfectReward.DOFade(1f, 0.5f).SetDelay(0.3f);
        
        perfect.SetActive(true);
        
        Ui.PlayAppearAnimation(perfect.transform);
    }

    IEnumerator ShowReward(Win data)
    {
        yield return new WaitForSecondsRealtime(0.8f);

        // The two side offers exclude each other, and no-ads is checked first. Neither appears
        // when the chest room offer is due or the level was a challenge.
        if (!shouldShowChestRoom && !wasChallenge && OfferManager.instance.ShouldShowSmallNoAdsOffer())
        {
            ShowNoAdsOffer();
        }
        else if (!shouldShowChestRoom && !wasChallenge && OfferManager.instance.ShouldShowInstagramOffer())
        {
            ShowInstagramOffer();
        }
        
        yield return new WaitForSecondsRealtime(0.1f);
        
        if (data.reward > 0)
        {
            // Perfect-run gems are folded into the base payout here, so every reward button shows
            // the combined amount.
            levelRewardGems = data.reward + (data.perfect ? data.perfectReward : 0);
            
            // With ads and the multiplier enabled, the player gets the claim and no-thanks pair.
            // Otherwise a single plain reward button carries the base amount.
            if (App.AreAdsEnabled() && CommonUi.instance.ShouldShowLevelRewardsMultiplier())
            {
                // If no rewarded ad is ready, the claim button and multiplier are skipped and only
                // the no-thanks button appears.
                if (AdManager.instance.IsRewardedAdReady())
                {
                    yield return new WaitForSecondsRealtime(0.2f);
            
                    RectTransform rotator = multiplierPointer.GetComponent<RectTransform>();

                    // Kills any pointer tween left from an earlier show before starting a new one.
                    rotator.DOKill();

                    float distance = 25f;

                    // The pointer starts at +25 degrees and yoyos endlessly between +25 and -25
                    // with one-second legs, calling OnOscillatorUpdate each tween update.
                    rotator.localEulerAngles = new Vector3(0f, 0f, distance);

                    // Primes the multiplier and labels for the starting angle before the first
                    // tween update. At 25 degrees this gives 2x.
                    OnOscillatorUpdate();
                    
                    rotator.DOLocalRotate(new Vector3(0f, 0f, -distance), 1f)
                        .SetUpdate(true)
                        .SetEase(Ease.InOutQuad)
                        .SetLoops(-1, LoopType.Yoyo)
                        .OnUpdate(OnOscillatorUpdate);

                    claimButton.SetActive(true);
                    Ui.PlayAppearAnimation(claimButton.transform);
            
                    multiplier.SetActive(true);
                    Ui.PlayAppearAnimation(multiplier.transform);
                
                    yield return new WaitForSecondsRealtime(0.5f);
                    
                    // If the ad was already watched during the 0.5 s wait, the no-thanks button is
                    // never shown.
                    if (adRewardClaimed)
                    {
                        yield break;
                    }
                }
                
                claimNoThanksButton.transform.Find("RewardGroup/Text").GetComponent<TextMeshProUGUI>().text = levelRewardGems.ToString();
                Ui.Show(claimNoThanksButton.GetComponent<CanvasGroup>(), true, false, 0.5f);
            }
            else
            {
                rewardButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = levelRewardGems.ToString();
                
                rewardButton.SetActive(true);
                Ui.PlayAppearAnimation(rewardButton.transform);
            }
        }
        else if (shouldShowChestRoom && !wasChallenge)
        {
            ShowChestRoomOffer();
        }
        else
        {
            nextButton.SetActive(true);
            Ui.PlayAppearAnimation(nextButton.transform);

            // Polls once per frame until OnNextPressed sets the flag.
            while (!nextButtonPressed)
            {
                yield return 0;
            }
            
            SceneTransitionManager.instance.RestartGameScene();
        }
    }

    IEnumerator OnBonusComplete()
    {
        yield return new WaitForSecondsRealtime(1.5f);
        
        SceneTransitionManager.instance.RestartGameScene();
    }

    public void OnGetRewardsPressed()
    {
        // Ignores repeated presses so the base reward is granted only once per show.
        if (rewardsButtonPressed)
        {
            return;
        }
        
        rewardsButtonPressed = true;
        
        StartCoroutine(OnRewardPressedInternal(false));
    }

    /// <summary>
    /// claimed is true only when called from the ad success callback, which applies the oscillator
    /// multiplier.
    /// </summary>
    IEnumerator OnRewardPressedInternal(bool claimed)
    {
        int reward = (claimed ? oscillatorMultiplier : 1);
        
        EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, levelRewardGems * reward));
        Analytics.SendEarnGems(levelRewardGems * reward, wasChallenge ? Analytics.GemSource.CHALLENGE_REWARD : Analytics.GemSource.LEVEL_REWARD);
        
        if (wasPerfect && !wasChallenge)
        {
            // Particle count scales with the multiplier: 5 * (1 + (m - 1) / 2), so 1x gives 5, 2x
            // gives 7 (7.5 truncated) and 5x gives 15.
            EventManager.instance.Call(new Events.UI.AddItemParticlesWorld(BasicItems.GEM, perfectReward.transform.position, (int)(5 * (1f + (reward - 1) / 2f))));
            perfectReward.DOFade(0f, 0.5f);
        }

        // Longer waits are used for larger multiplied payouts so the particles can finish. At 5x
        // this is 0.1 + 5 * 0.2 = 1.1 s; unclaimed it is 0.
        float extraWait = claimed ? (0.1f + this.oscillatorMultiplier * 0.2f) : 0f;
        
        // This repeats ShowReward's condition so the widgets hidden here are the same set that was
        // shown. Particles come from the claim button after an ad, otherwise from no-thanks, with
        // 30 * (1 + (m - 1) / 2) particles, for example 60 at 3x.
        if (App.AreAdsEnabled() && CommonUi.instance.ShouldShowLevelRewardsMultiplier())
        {
            EventManager.instance.Call(new Events.UI.AddItemParticlesWorld(BasicItems.GEM, claimed ? claimButton.transform.position : claimNoThanksButton.transform.position, (int)(30 * (1f + (reward - 1) / 2f))));
            
            Ui.Hide(claimNoThanksButton.GetComponent<CanvasGroup>(), true, false, 1f);
            
            Ui.PlayDisappearAnimation(claimButton.transform);
            Ui.PlayDisappearAnimation(multiplier.transform);

            multiplierPointer.GetComponent<RectTransform>().DOKill();
        }
        else
        {
            EventManager.instance.Call(new Events.UI.AddItemParticlesWorld(BasicItems.GEM, rewardButton.transform.position, 30));
            
            Ui.PlayDisappearAnimation(rewardButton.transform);
        }

        if (noAdsOffer.gameObject.activeSelf)
        {
            Ui.PlayDisappearAnimation(noAdsOffer.transform);
        }

        // When leaderboards are enabled they appear after the gem animation.
        if (CommonUi.instance.Config.showLeaderboards)
        {
            if (instagramOffer.gameObject.activeSelf)
            {
                Ui.PlayDisappearAnimation(instagramOffer.transform);
            }

            yield return new WaitForSecondsRealtime(1.5f + extraWait);

            ShowLeaderboards();

            // When the chest room offer will follow, there is no next button here; the offer
            // itself moves the player on.
            if (!shouldShowChestRoom || wasChallenge)
            {
                yield return new WaitForSecondsRealtime(2f);

                nextButton.SetActive(true);
                Ui.PlayAppearAnimation(nextButton.transform);

                while (!nextButtonPressed)
                {
                    yield return 0;
                }

                Ui.PlayDisappearAnimation(nextButton.transform);
            }
        }

        // The chest room wait adds 0.7 s when leaderboards were shown. For example, 3x with
        // leaderboards gives 0.8 + 0.7 + 0.7 = 2.2 s.
        if (shouldShowChestRoom && !wasChallenge)
        {
            yield return new WaitForSecondsRealtime(0.8f + extraWait + (CommonUi.instance.Config.showLeaderboards ? 0.7f : 0f));
            
            ShowChestRoomOffer();
        }
        else if (MessageManager.instance.AskBool("IsAnyProgressSkinAvailable") && !wasChallenge)
        {
            yield return new WaitForSecondsRealtime(1.6f + extraWait);

            UiManagerBase.main.Invoke("ShowSpecialSkinProgressMenu");
        }
        else
        {
            // With leaderboards enabled, this branch is reached only after the player pressed
            // next, so the restart happens at once.
            if (!CommonUi.instance.Config.showLeaderboards)
            {
                yield return new WaitForSecondsRealtime(1.6f + extraWait);
            }
            
            SceneTransitionManager.instance.RestartGameScene();
        }
    }

    public void OnClaimPressed()
    {
        // A claim is ignored once the base reward was taken or while an ad request is pending.
        if (rewardsButtonPressed || claimButtonPressed)
        {
            return;
        }
        
        claimButtonPressed = true;
        
        // Stopping the pointer freezes oscillatorMultiplier at the value last computed, and that
        // value is what the ad pays out.
        multiplierPointer.GetComponent<RectTransform>().DOKill();
        
        // The first callback marks the ad as claimed and grants the multiplied gems. The second
        // clears the pending flag so the claim button can be pressed again.
        AdManager.instance.ShowRewardedAd(
            "level-reward-multiplier",
            () => 
            {
                adRewardClaimed = true;
        
                StartCoroutine(OnRewardPressedInternal(true));
            }, 
            () =>
            {
                claimButtonPressed = false;
            });
    }

    public void OnNextPressed()
    {
        nextButtonPressed = true;
    }
    
    IEnumerator OnChallengeFinishedAgain()
    {
        yield return new WaitForSecondsRealtime(1.7f);
        
        SceneTransitionManager.instance.RestartGameScene();
    }

    IEnumerator SkipRewards()
    {
        yield return new WaitForSecondsRealtime(1.7f);

        SceneTransitionManager.instance.RestartGameScene();
    }

    void ShowChestRoomOffer()
    {
        Ui.Show(chestRoomOffer, false, true, 1f);
    }

    public void OnChestRoomButtonPressed()
    {
        Ui.Hide(chestRoomOffer, false, true, 1f);
        UiManagerBase.main.Invoke("ShowChestRoomMenu");
    }

    public void OnNoAdsOfferAccepted()
    {
        IapManager.instance.BuyNoAds("SmallOffer");
    }

    void ShowNoAdsOffer()
    {
        OfferManager.instance.OnShowSmallNoAdsOffer();
        
        noAdsOffer.gameObject.SetActive(true);
        Ui.Show(noAdsOffer, false, true, 1f);
    }
    
    void OnNoAdsPurchased()
    {
        // The event can arrive before the first OnShow, when noAdsOffer is still null.
        if (noAdsOffer != null && noAdsOffer.gameObject.activeSelf)
        {
            noAdsOffer.gameObject.SetActive(false);
        }
    }

    public void OnInstagramOfferAccepted()
    {
        // Only the first acceptance grants gems and opens the profile.
        if (instagramOfferAcceptedOnce)
        {
            return;
        }
        
        instagramOfferAcceptedOnce = true;
        
        StartCoroutine(OnInstagramOfferAcceptedInternal());
    }

    IEnumerator OnInstagramOfferAcceptedInternal()
    {
        Analytics.SendInstagram();
        OfferManager.instance.OnInstagramOfferAccepted();

        StartCoroutine(OpenInstagram());

        yield return new WaitForSecondsRealtime(0.3f);
        
        // A fixed 50 gems is granted 0.3 s in, while OpenInstagram runs alongside and whether or
        // not the app opens.
        int reward = 50;
        
        EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, reward));
        EventManager.instance.Call(new Events.UI.AddItemParticlesWorld(BasicItems.GEM, instagramOffer.transform.GetChild(0).position, 30));

        instagramOffer.transform.GetChild(0).GetComponent<AnimatedUiElement>().Disappear(false);
        
        Analytics.SendEarnGems(reward, Analytics.GemSource.SOCIAL);
    }

    void ShowInstagramOffer()
    {
        OfferManager.instance.OnShowInstagramOffer();
        
        Ui.Show(instagramOffer, false, true, 1f);
    }

    /// <summary>
    /// Tries the app link first. If the game has not paused within one second, it assumes the app
    /// did not open and falls back to the web profile.
    /// </summary>
    IEnumerator OpenInstagram()
    {
        gameLostFocus = false;
        
        Application.OpenURL("instagram://user?username=" + App.GetInstagramId());

        yield return new WaitForSecondsRealtime(1f);

        if (!gameLostFocus)
        {
            Application.OpenURL("https://www.instagram.com/" + App.GetInstagramId() + "/");
        }
    }

    /// <summary>
    /// On mobile, Unity calls this with true when another app takes the foreground, which is how
    /// OpenInstagram detects that the app link worked.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            gameLostFocus = true;
        }
    }

    void OnOscillatorUpdate()
    {
        // localEulerAngles reports 0 to 360 degrees, so values above 180 are mapped to negative
        // ones. For example, 335 becomes -25.
        float rotation = multiplierPointer.GetComponent<RectTransform>().localEulerAngles.z;

        if (rotation > 180f)
        {
            rotation = rotation - 360f;
        }

        float abs = Mathf.Abs(rotation);

        // Angle bands set the multiplier: |angle| up to 6 gives 5x, up to 18 gives 3x, and
        // anything else gives 2x. For example, 10 degrees gives 3x.
        if (abs <= 6)
        {
            this.oscillatorMultiplier = 5;
        }
        else if (abs <= 18)
        {
            this.oscillatorMultiplier = 3;
        }
        else
        {
            this.oscillatorMultiplier = 2;
        }
        
        Transform texts = multiplier.transform.Find("Texts");

        for (int i = 0; i < texts.childCount; i++)
        {
            Transform child = texts.GetChild(i);
            TextMeshProUGUI text = child.GetComponent<TextMeshProUGUI>();

            // Labels are picked by name substring. The 2x and 3x labels must also contain "L" for
            // positive angles or "R" for negative ones, while the centre 5x label has no side.
            bool shouldBeActive = child.name.Contains(this.oscillatorMultiplier.ToString());

            if (this.oscillatorMultiplier != 5)
            {
                string side = (rotation >= 0 ? "L" : "R");
                shouldBeActive &= child.name.Contains(side);
            }

            // Colors change only when a label switches state, judged by whether it is white now.
            // This avoids reassigning colors on every tween update.
            if (shouldBeActive && text.color == Color.white)
            {
                if (this.oscillatorMultiplier == 5)
                {
                    text.color = new Color(252f/255f, 183f/255f, 101f/255f);
                }
                else
                {
                    text.color = new Color(250f/255f, 238f/255f, 99f/255f);
                }
            }
            else if (!shouldBeActive && text.color != Color.white)
            {
                text.color = Color.white;
            }
        }

        // The claim label shows the multiplied total. For example, 40 gems at 3x shows "+120".
        claimButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "+" + (this.levelRewardGems * this.oscillatorMultiplier).ToString();
    }

    void ShowLeaderboards()
    {
        Ui.Show(leaderboards, false, true, 1f);
        // Init is called before OnShow on the same Leaderboards component.
        leaderboards.GetComponent<Leaderboards>().Init();
        leaderboards.GetComponent<Leaderboards>().OnShow();
        
        // Hides the perfect badge so it does not overlap the leaderboards.
        if (wasPerfect)
        {
            Ui.PlayDisappearAnimation(perfect.transform);
        }
    }
}

namespace Events.Leaderboards
{
    public class AddScore : IGameEvent
    {
        public readonly int score;
    }
}
