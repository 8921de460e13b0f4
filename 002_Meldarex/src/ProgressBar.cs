/*
 * Drives a level progress bar. At Start and on each core Init event, it sets the current and next
 * level labels and places a highscore percentage marker along the fill. Active challenges and
 * highscores below 10% keep the marker hidden. Level progress events then tween the fill amount
 * toward the new value.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : UiElement {

    const float HIGHSCORE_MIN_Y = -35;
    const float HIGHSCORE_MAX_Y = -17;
    const float HIGHSCORE_CURVED_PROGRESS_RATIO = 0.134f;
    const float HIGHSCORE_CIRCLE_CENTER_PROGRESS_RATIO = 0.065f;

    Image fill;
    RectTransform highscoreMarker;
    TextMeshProUGUI highscorePercentage;
    int highscore;
    
    CanvasGroup highscoreGroup;
    Tweener fillTweener;
    
    void Start() {
        fill = transform.Find("Fill").GetComponent<Image>();
        fill.fillAmount = 0;
        highscoreMarker = transform.Find("HighscoreMarker").GetComponent<RectTransform>();
        highscorePercentage = highscoreMarker.Find("Rectangle").Find("Text").GetComponent<TextMeshProUGUI>();
        highscoreGroup = highscoreMarker.GetComponent<CanvasGroup>();
        
        // Listeners are added once here. The direct OnInit call below fills the bar before any
        // Init event arrives.
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Progression.LevelProgressChanged>(this, OnLevelProgressChange);
        
        OnInit();
    }
    
    void OnInit() {
        fill.fillAmount = 0;
        int nextLevel;
        if (ChallengesManager.instance.GetActiveChallenge() != null) {
            nextLevel = ChallengesManager.instance.GetActiveChallengeNumber();
            transform.Find("CurrentLevel").GetComponent<TextMeshProUGUI>().text = nextLevel.ToString();
            transform.Find("NextLevel").GetComponent<TextMeshProUGUI>().text = (nextLevel + 1).ToString();
            highscore = 0;
            // During a challenge, no highscore applies, so the marker group is made transparent
            // instead of positioned.
            highscoreGroup.alpha = 0;
        } else {
            var levelHighscore = LevelManager.instance.GetCurrentLevelMaxProgressPercent();
            if (levelHighscore >= 10) {
                highscore = levelHighscore;
                highscoreGroup.alpha = 1;
            } else {
                highscore = 0;
                highscoreGroup.alpha = 0;
            }
            var progress = levelHighscore / 100f;
            var fillWidth = fill.GetComponent<RectTransform>().rect.width;
            // Places the marker relative to the fill's centre. For example, width 400 at 50% gives
            // -200 + 200 = 0, the middle of the fill.
            var desiredX = -fillWidth / 2 + fillWidth * progress;
            // A 0.01-second tween moves the marker almost instantly.
            highscoreMarker.DOAnchorPosX(desiredX, 0.01f);
            UpdateHighscoreText();
            transform.Find("CurrentLevel").GetComponent<TextMeshProUGUI>().text = LevelManager.instance.GetLevelNumber().ToString();
            transform.Find("NextLevel").GetComponent<TextMeshProUGUI>().text = (LevelManager.instance.GetLevelNumber() + 1).ToString();
        }
    }
    
    void OnLevelProgressChange(Events.Progression.LevelProgressChanged data) {
        // Any running fill tween is killed first, so two tweens never fight over fillAmount.
        if (fillTweener?.IsActive() ?? false) {
            fillTweener.Kill();
            fillTweener = null;
        }
        // SetUpdate(true) makes the tween ignore Unity's time scale.
        fillTweener = fill.DOFillAmount(data.progress, 0.3f).SetUpdate(true);
    }

    void UpdateHighscoreText() {
        highscorePercentage.text = highscore + "%";
    }
    
    // Returns the value between "a" (when t == 0) and "b" (when t == 1) using a weighted curved function depending on which value is greater
    static float GetCurvedInterpolation(float a, float b, float t) {
        // When a > b, the fourth root makes the value leave a quickly. Otherwise t^4 makes it
        // leave a slowly. At t = 0.5 the weights are about 0.84 and 0.0625.
        if (a > b) {
            return a + Mathf.Sqrt(Mathf.Sqrt(t)) * (b - a);
        }
        return a + Mathf.Pow(t, 4) * (b - a);
    }

    // Computes the highscore marker y for the given progress percent
    static float GetHighscoreMarkerY(float progress) {
        var highscoreMarkerY = HIGHSCORE_MAX_Y;
        // Within 0.134 of either end, y dips from -17 to -35 at the 0.065 point and rises back.
        // Between those zones it stays at -17. For example, progress 0.0325 gives t = 0.5, so y =
        // -17 + 0.84 × (-18) ≈ -32.1.
        if (progress <= HIGHSCORE_CURVED_PROGRESS_RATIO) {
            if (progress <= HIGHSCORE_CIRCLE_CENTER_PROGRESS_RATIO) {
                highscoreMarkerY = GetCurvedInterpolation(HIGHSCORE_MAX_Y, HIGHSCORE_MIN_Y, progress / HIGHSCORE_CIRCLE_CENTER_PROGRESS_RATIO);
            } else {
                highscoreMarkerY = GetCurvedInterpolation(HIGHSCORE_MIN_Y, HIGHSCORE_MAX_Y, (progress - HIGHSCORE_CIRCLE_CENTER_PROGRESS_RATIO) / (HIGHSCORE_CURVED_PROGRESS_RATIO - HIGHSCORE_CIRCLE_CENTER_PROGRESS_RATIO));
            }
        } else if (progress >= 1 - HIGHSCORE_CURVED_PROGRESS_RATIO) {
            if (progress <= 1 - HIGHSCORE_CIRCLE_CENTER_PROGRESS_RATIO) {
                // The right end mirrors the left: it descends from 0.866 to 0.935, then climbs
                // back to -17 at 1.
                highscoreMarkerY = GetCurvedInterpolation(HIGHSCORE_MAX_Y, HIGHSCORE_MIN_Y, (progress - (1 - HIGHSCORE_CURVED_PROGRESS_RATIO)) / (HIGHSCORE_CURVED_PROGRESS_RATIO - HIGHSCORE_CIRCLE_CENTER_PROGRESS_RATIO));
            } else {
                highscoreMarkerY = GetCurvedInterpolation(HIGHSCORE_MIN_Y, HIGHSCORE_MAX_Y, (progress - (1 - HIGHSCORE_CIRCLE_CENTER_PROGRESS_RATIO)) / HIGHSCORE_CIRCLE_CENTER_PROGRESS_RATIO);
            }
        }
        return highscoreMarkerY;
    }

}
