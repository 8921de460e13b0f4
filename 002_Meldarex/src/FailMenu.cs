/*
 * Runs the level-failed screen. OnShow reads the Fail event data and fills the banner, progress
 * text, new-record display and decline button, for either a normal level or an active challenge.
 * In record mode it instead plays a stamp animation that restarts the scene. A second-chance panel
 * offers a rewarded-ad revive with a draining circle; revives are counted from each
 * Progression.Start and capped at two. Restart and the back button reload the scene and re-open
 * any active challenge.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System.Collections;

public class FailMenu : UiElement {
    const int MAX_REVIVE_USE_COUNT = 2;
    const float SECOND_CHANCE_TIMEOUT = 10;

    TextMeshProUGUI text;
    CanvasGroup secondChance;
    Tweener circleTweener;
    int reviveUseCount;

    bool challengeActive;
    GameObject banner;
    GameObject bannerText;
    GameObject failStamp;
    /// <summary>
    /// The stamp's laid-out z angle, read once and then used as the range for random tilts.
    /// </summary>
    float failStampAngle;
    CanvasGroup backgroundGroup;

    void Start() {
        EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);
        EventManager.instance.AddListener<Events.Progression.Revive>(this, OnRevive);
    }

    public void OnRestartPressed() {
        SceneTransitionManager.instance.RestartGameScene();
        if (ChallengesManager.instance.IsAnyChallengeActive()) {
            // The number goes to ShowChallengeAfterSceneLoad so the challenge opens again after
            // the reload; -1 skips this.
            int number = ChallengesManager.instance.GetActiveChallengeNumber();
            if (number != -1) {
                UiManagerBase.main.Invoke("ShowChallengeAfterSceneLoad", number);
            }
        }
    }

    public void OnAdButtonPressed() {
        string placement = ChallengesManager.instance.IsAnyChallengeActive()
            ? "challenge-second-chance"
            : "second-chance";

        // Revive is raised only from the ad's completion callback, but the countdown stops at once
        // either way.
        AdManager.instance.ShowRewardedAd(placement, () => {
            EventManager.instance.Call<Events.Progression.Revive>(null);
        });

        KillCircleAnimation();
        StopAllCoroutines();
    }

    public override void OnShow(object data) {
        // Stops any countdown or stamp coroutine left from a previous showing before new ones
        // start.
        StopAllCoroutines();
        challengeActive = ChallengesManager.instance.IsAnyChallengeActive();

        backgroundGroup = transform.Find("Background").GetComponent<CanvasGroup>();
        backgroundGroup.alpha = App.IsRecordMode() ? 0.2f : 1;

        banner = transform.Find("Banner").gameObject;
        bannerText = transform.Find("Banner/Texts").gameObject;
        bannerText.SetActive(false);

        // OnShowRequiresData returns true because this cast expects the Fail event as data.
        var fail = (Events.Progression.Fail)data;

        var title = bannerText.transform.Find("Text")
            .GetComponent<TextMeshProUGUI>();
        var levelNumber = bannerText.transform.Find("LevelNumber")
            .GetComponent<TextMeshProUGUI>();
        text = transform.Find("ProgressInfo")
            .GetComponent<TextMeshProUGUI>();

        if (!challengeActive) {
            title.text = LocalizationUtils.GetLocalizedString("Meldarex.Framework.CommonUI", "fail-menu.title", "Level\nFailed");
            levelNumber.text = LevelManager.instance.GetCommonLevelNumber().ToString();

            // Zero progress shows no text rather than "0% Completed"; e.g. 45 gives "45% "
            // followed by the localized word.
            if (fail.progressPercent == 0) {
                text.text = "";
            } else {
                text.text = fail.progressPercent.ToString() + "% " + LocalizationUtils.GetLocalizedString("Meldarex.Framework.CommonUI", "fail-menu.score", "Completed");
            }
        } else {
            title.text = "Challenge\nFailed";
            levelNumber.text = ChallengesManager.instance.GetActiveChallengeNumber().ToString();
            text.text = "";
        }

        // Caching on the first show only means later random tilts never feed back into the stored
        // base angle.
        if (failStamp == null) {
            failStamp = transform.Find("FailStamp").gameObject;
            failStampAngle = failStamp.transform.localEulerAngles.z;
        }
        failStamp.SetActive(App.IsRecordMode());
        if (App.IsRecordMode()) {
            StartCoroutine(ShowFailStamp());
        }

        KillCircleAnimation();
        ShowBanner();

        secondChance = transform.Find("SecondChance").GetComponent<CanvasGroup>();

        // When no revive is offered, the panel stays in place but is invisible and ignores clicks.
        bool showSecondChance = ShouldShowSecondChance(fail);
        secondChance.blocksRaycasts = showSecondChance;
        secondChance.alpha = showSecondChance ? 1 : 0;

        if (ShouldShowSecondChance(fail)) {
            StartCoroutine(UpdateAdButtonTimeout());
        }

        // The new-record display appears only for normal levels outside record mode; otherwise
        // both objects are hidden.
        if (!challengeActive && !App.IsRecordMode()) { 
            bool newRecord = ScoreManager.instance.IsHighscore();

            var recordTitle = transform.Find("NewRecordTitle");
            recordTitle.gameObject.SetActive(newRecord);

            var recordScore = transform.Find("NewRecordScore").GetComponent<TextMeshProUGUI>();
            recordScore.gameObject.SetActive(newRecord);
            if (newRecord) {
                recordScore.text = ScoreManager.instance.GetHighscore().ToString();
            }
        } else {
            transform.Find("NewRecordTitle").gameObject.SetActive(false);
            transform.Find("NewRecordScore").gameObject.SetActive(false);
        }
        if (challengeActive) {
            transform.Find("DeclineButton").Find("Text")
                .GetComponent<TextMeshProUGUI>().text = "Tap to go home";
        } else {
            transform.Find("DeclineButton").Find("Text")
                .GetComponent<TextMeshProUGUI>().text = LocalizationUtils.GetLocalizedString("Meldarex.Framework.CommonUI", "fail-menu.exit", "Tap to Restart");
        }
        if (App.IsRecordMode()) {
            transform.Find("DeclineButton").gameObject.SetActive(false);
            transform.Find("ProgressInfo").gameObject.SetActive(false);
        }
    }

    void ShowBanner() {
        if (App.IsRecordMode()) {
            banner.SetActive(false);
            return;
        }
        banner.SetActive(true);

        // The banner grows from zero to full size. SetUpdate(true) runs the tween on unscaled
        // time, so it plays even when timeScale is low.
        banner.transform.localScale = new Vector3(0, 0, 0);
        banner.transform.localEulerAngles = new Vector3(0, 0, 0);

        float dur = 0.25f;
        banner.transform.DOScale(1, dur).SetEase(Ease.InQuad).SetUpdate(true);

        bannerText.SetActive(true);
        Ui.PlayAppearAnimation(bannerText.transform);
    }

    IEnumerator ShowFailStamp() {
        failStamp.transform.DOKill();
        var canvasGroup = failStamp.GetComponent<CanvasGroup>();
        canvasGroup.DOKill();
        float baseScale = 2;
        float dur = 0.25f;
        // Tilts randomly within twice the stored angle either way.
        failStamp.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-failStampAngle * 2, failStampAngle * 2));
        failStamp.transform.localScale = new Vector3(baseScale, baseScale, baseScale);
        failStamp.GetComponent<CanvasGroup>().DOKill();
        // The stamp shrinks from 2x to 1x while fading in; the buzzer sounds 0.15 s in, and the
        // scene restarts 1.5 s after that.
        failStamp.transform.DOScale(1, dur).SetEase(Ease.InQuart).SetUpdate(true);
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, dur).SetEase(Ease.Linear).SetUpdate(true);
        yield return new WaitForSecondsRealtime(0.15f);
        AudioManager.Sfx.Play("fail-buzzer");
        yield return new WaitForSecondsRealtime(1.5f);
        SceneTransitionManager.instance.RestartGameScene();
    }

    public override bool OnShowRequiresData() {
        return true;
    }

    void OnStart() {
        reviveUseCount = 0;
    }

    void OnRevive() {
        reviveUseCount++;
    }

    /// <summary>
    /// Drains the circle from full to empty over 10 s of real time. It then fades the panel out and
    /// disables its clicks, unless the revive count has reached the cap.
    /// </summary>
    IEnumerator UpdateAdButtonTimeout() {
        var fill = secondChance.transform.Find("HeartGroup").Find("Circle").GetComponent<Image>();
        fill.fillAmount = 1;
        circleTweener = fill.DOFillAmount(0, SECOND_CHANCE_TIMEOUT).SetUpdate(true).SetEase(Ease.Linear);
        yield return new WaitForSecondsRealtime(SECOND_CHANCE_TIMEOUT);
            
        if (reviveUseCount >= MAX_REVIVE_USE_COUNT) {
            yield break;
        }

        secondChance.blocksRaycasts = false;
        secondChance.DOFade(0, 0.3f).SetUpdate(true);
    }

    void KillCircleAnimation() {
        // The reference is cleared only when a live tween is killed.
        if (circleTweener != null && circleTweener.IsActive()) {
            circleTweener.Kill();
            circleTweener = null;
        }
    }

    bool ShouldShowSecondChance(Events.Progression.Fail data) {
        if (App.IsRecordMode()) {
            return false;
        }
        return data.canRevive
            && reviveUseCount < MAX_REVIVE_USE_COUNT
            && AdManager.instance.IsRewardedAdReady();
    }

    /// <summary>
    /// The back button acts like restart and reports the press as handled.
    /// </summary>
    public override bool HandleBackButton() {
        OnRestartPressed();
        return true;
    }
}
