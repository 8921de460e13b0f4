/*
 * Drives the in-game score display: it mirrors score and highscore from ScoreManager, pulses the
 * score text when the score changes, and shows tiered praise that awards bonus points. The event
 * handlers registered in Start (Init, Start, ScoreChanged) only set fields or start fades, while
 * Update applies pending score changes and times out the praise once per frame. ShowVerbalReward
 * is the public entry point; it picks a phrase that differs from the last one, scales fonts by
 * tier, raises AddScore and VerbalRewardGiven, and shows the multiplied bonus in the AddedScore
 * popup. Start must cache the child references before it calls OnInit, which reads them.
 */
using System;
using UnityEngine;

using CoreEvents = Events.Core;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using Events.Progression;

public class ScoreGroup : UiElement
{
    const float VERBAL_REWARD_DELAY = 0f;
    const float VERBAL_REWARD_DURATION = 1f;

    /// <summary>
    /// Font-size multipliers for the praise text and the bonus popup; with a 40-point base font,
    /// tier 2 gives 46 and tier 3 gives 52.
    /// </summary>
    const float VERBAL_REWARD_SCALE_TIER_1 = 1f;
    const float VERBAL_REWARD_SCALE_TIER_2 = 1.15f;
    const float VERBAL_REWARD_SCALE_TIER_3 = 1.3f;

    TextMeshProUGUI scoreText;

    Vector3 initialScale;

    Tweener scaleTweener;
    /// <summary>
    /// Scale the score text jumps to on each change before it shrinks back to initialScale.
    /// </summary>
    static readonly Vector3 ADD_SCORE_SCALE = new Vector3(1.3f, 1.3f, 1);

    Color defaultVerbalRewardColor;

    /// <summary>
    /// Phrase pools per tier; GetVerbalRewardText draws from the pool that matches the tier.
    /// </summary>
    static readonly string[] VERBAL_REWARDS_TIER_1 = new string[]
    {
        "Nice!", "Good job!", "Great!", "Good!", "Nice job!", "Nicely done!", "Well done!", "Excellent!", "Cool!", "Okay!", "Neat!", "Not bad!",
    };

    static readonly string[] VERBAL_REWARDS_TIER_2 = new string[]
    {
        "Amazing!", "Wow!", "Beautiful!", "Awesome!", "Unstoppable!", "Exquisite!", "What a style!", "Terrific!",
        "Wonderful!", "Extraordinary!", "Impressive!", "Marvellous!", "Superb!", "Outstanding!", "Bravo!", "Classic!", "Epic!"
    };

    static readonly string[] VERBAL_REWARDS_TIER_3 = new string[]
    {
        "Incredible!", "Unbelievable!", "Fantastic!", "Godlike!", "Perfect!"
    };

    GameObject verbalReward;
    bool verbalRewardActive;

    /// <summary>
    /// Last phrase index drawn for each tier, so the same phrase never shows twice in a row; -1
    /// means nothing has been drawn yet.
    /// </summary>
    int lastTier1VerbalRewardTextIndex = -1;
    int lastTier2VerbalRewardTextIndex = -1;
    int lastTier3VerbalRewardTextIndex = -1;

    int score;
    int highscore;

    int lastVerbalRewardTier;
    /// <summary>
    /// Highest tier whose praise has finished showing since the last Init.
    /// </summary>
    int bestVerbalTierSeen = 0;

    float initialVerbalRewardFontSize;
    float initialSpecialAddedScoreFontSize;

    /// <summary>
    /// Time mark, in GameTime.UnscaledTimeSinceStart, after which Update hides the current praise.
    /// </summary>
    float verbalRewardEndTime;

    CanvasGroup highscoreGroup;

    CanvasGroup specialAddedScoreGroup;
    Tweener specialScoreScaleTweener;

    Vector3 initialSpecialAddedScorePosition;

    private void Start()
    {
        // Captured before any pulse runs; CheckForScoreChange tweens back to this size.
        initialScale = transform.Find("Text").localScale;

        EventManager.instance.AddListener<CoreEvents.Init>(this, OnInit);

        EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);
        EventManager.instance.AddListener<ScoreChanged>(this, OnScoreChanged);

        verbalReward = transform.Find("VerbalReward").gameObject;
        initialVerbalRewardFontSize = verbalReward.GetComponent<TextMeshProUGUI>().fontSize;
        defaultVerbalRewardColor = verbalReward.GetComponent<TextMeshProUGUI>().color;

        // The popup's position and font size are captured once, so each OnAddSpecialScore can
        // reset to them.
        specialAddedScoreGroup = transform.Find("AddedScore").GetComponent<CanvasGroup>();
        initialSpecialAddedScorePosition = specialAddedScoreGroup.transform.localPosition;
        initialSpecialAddedScoreFontSize = specialAddedScoreGroup.transform.Find("Score").GetComponent<TextMeshProUGUI>().fontSize;
        OnInit();
    }

    /// <summary>
    /// Resets the display for a new round: reloads score and highscore, hides the praise and the
    /// bonus popup, and clears the pending-change flag.
    /// </summary>
    void OnInit()
    {
        score = ScoreManager.instance.GetScore();
        highscore = ScoreManager.instance.GetHighscore();

        scoreText = transform.Find("Text").GetComponent<TextMeshProUGUI>();
        scoreText.text = score.ToString();

        highscoreGroup = transform.Find("HighscoreGroup").GetComponent<CanvasGroup>();
        // The highscore block is visible only once a highscore above zero exists.
        highscoreGroup.alpha = highscore > 0 ? 1 : 0;
        highscoreGroup.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = highscore.ToString();

        highscoreGroup.gameObject.SetActive(true);

        verbalReward.SetActive(false);
        verbalRewardActive = false;
        lastVerbalRewardTier = -1;
        bestVerbalTierSeen = 0;

        specialAddedScoreGroup.gameObject.SetActive(true);
        specialAddedScoreGroup.alpha = 0;
        scoreChanged = false;
    }

    /// <summary>
    /// When the game starts, the highscore fades out over 0.3 s and the score text fades in if it
    /// was hidden.
    /// </summary>
    void OnStart()
    {
        highscoreGroup.DOFade(0, 0.3f);
        var group = scoreText.GetComponent<CanvasGroup>();
        if (group.alpha == 0)
        {
            group.DOFade(1, 0.3f);
        }
    }

    /// <summary>
    /// Only records the new score; CheckForScoreChange applies it from Update, so several changes
    /// in one frame give a single pulse. Changes outside PLAYING and READY_TO_PLAY are ignored.
    /// </summary>
    void OnScoreChanged(Events.Progression.ScoreChanged data)
    {
        if (GameManager.instance.GetState() != GameManager.State.PLAYING && GameManager.instance.GetState() != GameManager.State.READY_TO_PLAY)
        {
            return;
        }
        this.score = data.score;
        scoreChanged = true;
    }

    /// <summary>
    /// tier is expected to be 1, 2 or 3; any other value leaves the font size unchanged, adds 0
    /// points and shows the first tier-1 phrase.
    /// </summary>
    public void ShowVerbalReward(int tier)
    {
        if (!verbalReward.activeSelf)
        {
            verbalReward.SetActive(true);
        }

        var text = verbalReward.GetComponent<TextMeshProUGUI>();
        text.text = GetVerbalRewardText(tier);

        verbalReward.GetComponent<AnimatedUiElement>().Appear();

        verbalRewardActive = true;
        // Update hides the praise once the clock passes this mark, one second from now.
        verbalRewardEndTime = GameTime.UnscaledTimeSinceStart + VERBAL_REWARD_DURATION;

        switch (tier)
        {
            case 1:
                text.fontSize = initialVerbalRewardFontSize * VERBAL_REWARD_SCALE_TIER_1;
                break;
            case 2:
                text.fontSize = initialVerbalRewardFontSize * VERBAL_REWARD_SCALE_TIER_2;
                break;
            case 3:
                text.fontSize = initialVerbalRewardFontSize * VERBAL_REWARD_SCALE_TIER_3;
                break;
        }

        lastVerbalRewardTier = tier;

        // Base bonus per tier: 25, 50 or 100 points.
        int scoreToAdd = 0;
        switch (tier)
        {
            case 1:
                scoreToAdd = 25;
                break;
            case 2:
                scoreToAdd = 50;
                break;
            case 3:
                scoreToAdd = 100;
                break;
        }

        verbalReward.GetComponent<TextMeshProUGUI>().color = defaultVerbalRewardColor;

        // AddScore gets the raw bonus, while the popup shows it multiplied: tier 2 with a
        // multiplier of 3 displays 150.
        EventManager.instance.Call<AddScore>(new AddScore(scoreToAdd));
        OnAddSpecialScore(scoreToAdd * ScoreManager.instance.GetScoreMultiplier(), tier);

        EventManager.instance.Call<VerbalRewardGiven>(new VerbalRewardGiven(tier));
    }

    /// <summary>
    /// Draws a random index for the tier and draws again while it equals that tier's previous
    /// index. For an unknown tier the index stays 0 and lastIndex stays -1, so the loop ends at
    /// once and the first tier-1 phrase is returned.
    /// </summary>
    string GetVerbalRewardText(int tier)
    {
        int lastIndex = -1;
        switch (tier)
        {
            case 1:
                lastIndex = lastTier1VerbalRewardTextIndex;
                break;
            case 2:
                lastIndex = lastTier2VerbalRewardTextIndex;
                break;
            case 3:
                lastIndex = lastTier3VerbalRewardTextIndex;
                break;
        }

        int randomIndex;
        do
        {
            switch (tier)
            {
                case 1:
                    randomIndex = Utils.DRandom.Index(VERBAL_REWARDS_TIER_1.Length);
                    break;
                case 2:
                    randomIndex = Utils.DRandom.Index(VERBAL_REWARDS_TIER_2.Length);
                    break;
                case 3:
                    randomIndex = Utils.DRandom.Index(VERBAL_REWARDS_TIER_3.Length);
                    break;
                default:
                    randomIndex = 0;
                    break;
            }
        } while (randomIndex == lastIndex);

        switch (tier)
        {
            case 1:
                lastTier1VerbalRewardTextIndex = randomIndex;
                return VERBAL_REWARDS_TIER_1[randomIndex];
            case 2:
                lastTier2VerbalRewardTextIndex = randomIndex;
                return VERBAL_REWARDS_TIER_2[randomIndex];
            case 3:
                lastTier3VerbalRewardTextIndex = randomIndex;
                return VERBAL_REWARDS_TIER_3[randomIndex];
            default:
                return VERBAL_REWARDS_TIER_1[0];
        }
    }

    /// <summary>
    /// Hides the praise and the bonus popup when the state leaves PLAYING or the display time has
    /// passed, and records that tier in bestVerbalTierSeen; pending score updates are applied on
    /// every frame.
    /// </summary>
    private void Update()
    {
        if (verbalRewardActive)
        {
            if (GameManager.instance.GetState() != GameManager.State.PLAYING || GameTime.UnscaledTimeSinceStart >= verbalRewardEndTime)
            {
                transform.Find("VerbalReward").gameObject.GetComponent<AnimatedUiElement>().Disappear();
                verbalRewardActive = false;
                bestVerbalTierSeen = Mathf.Max(lastVerbalRewardTier, bestVerbalTierSeen);

                specialAddedScoreGroup.GetComponent<AnimatedUiElement>().Disappear();
            }
        }

        CheckForScoreChange();
    }

    /// <summary>
    /// Applies a flagged change: sets the text, finishes any running pulse at once, then snaps to
    /// ADD_SCORE_SCALE and shrinks back over 0.2 s on DOTween's timescale-independent update.
    /// </summary>
    void CheckForScoreChange()
    {
        if (!scoreChanged)
            return;
        
        scoreText.text = score.ToString();
        
        if (scaleTweener != null && scaleTweener.IsActive())
        {
            scaleTweener.Complete();
            scaleTweener = null;
        }
        scoreText.transform.localScale = ADD_SCORE_SCALE;
        scaleTweener = scoreText.transform.DOScale(initialScale, 0.2f).SetUpdate(true).SetEase(Ease.Linear);
        scoreChanged = false;
    }

    /// <summary>
    /// Set by OnScoreChanged, and cleared by CheckForScoreChange and by OnInit.
    /// </summary>
    bool scoreChanged;

    /// <summary>
    /// Resets the popup to zero scale, full alpha and its starting position, writes the value, and
    /// sizes the number and plus sign by tier before Appear animates it.
    /// </summary>
    void OnAddSpecialScore(int score, int tier)
    {
        if (specialScoreScaleTweener != null && specialScoreScaleTweener.IsActive())
        {
            specialScoreScaleTweener.Kill();
            specialScoreScaleTweener = null;
        }

        specialAddedScoreGroup.transform.localScale = Vector3.zero;
        specialAddedScoreGroup.alpha = 1;
        specialAddedScoreGroup.transform.localPosition = initialSpecialAddedScorePosition;

        var scoreText = specialAddedScoreGroup.transform.Find("Score").GetComponent<TextMeshProUGUI>();
        var plisSignText = specialAddedScoreGroup.transform.Find("PlusSign").GetComponent<TextMeshProUGUI>();
        scoreText.text = score.ToString();
        scoreText.color = defaultVerbalRewardColor;
        plisSignText.color = defaultVerbalRewardColor;

        switch (tier)
        {
            case 1:
                scoreText.fontSize = plisSignText.fontSize = initialSpecialAddedScoreFontSize * VERBAL_REWARD_SCALE_TIER_1;
                break;
            case 2:
                scoreText.fontSize = plisSignText.fontSize = initialSpecialAddedScoreFontSize * VERBAL_REWARD_SCALE_TIER_2;
                break;
            case 3:
                scoreText.fontSize = plisSignText.fontSize = initialSpecialAddedScoreFontSize * VERBAL_REWARD_SCALE_TIER_3;
                break;
        }

        specialAddedScoreGroup.GetComponent<AnimatedUiElement>().Appear();
    }
}
