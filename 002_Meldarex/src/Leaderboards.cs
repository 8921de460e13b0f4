/*
 * Drives the leaderboard screen. The player's row stays in place while a container of rival rows
 * slides down by one fixed step for each rank gained. Rows that scroll off are refilled from
 * LeaderboardsManager. Init caches child references once, resets the manager's iteration, shows
 * the previous rank and score, and starts the Animate coroutine. That coroutine fades in the score
 * gained, lays out the rows, waits a second, then starts the player's counters and the container
 * tween. The tween's per-frame callback recycles rows and marks the ones the player overtakes.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Leaderboards : UiElement
{
    /// <summary>
    /// Vertical spacing between rows in anchored units. Rank gains become container travel through
    /// it, e.g. 10 ranks move the container 450 down.
    /// </summary>
    private const float MOVEMENT_PER_RANK = 45;
    private const Ease RANK_EASE = Ease.InOutExpo;
    private const float MOVEMENT_DURATION = 3;
    /// <summary>
    /// Number of rival rows placed below the player at layout; these rows start marked as already
    /// passed.
    /// </summary>
    public const int OPPONENTS_BELOW_PLAYER_COUNT = 3;

    private LeaderboardsElementPlayer playerElement;

    private RectTransform container;
    /// <summary>
    /// Row with the highest anchored y; recycled rows are stacked one step above it.
    /// </summary>
    private RectTransform topElement;
    private RectTransform recycleThreshold;
    private float containerTargetY;

    private CanvasGroup addedScoreGroup;
    private TextMeshProUGUI addedScoreText;

    //Wannabe Start.
    public void Init() //Can only be done at runtime and not in StartService, since it depends on CommonUi instance being fully initialized.
    {
        // References are looked up only on the first call; later calls go straight to resetting
        // the iteration and animating.
        if (this.playerElement == null)
        {
            Transform panel = this.transform.Find("Panel");

            this.playerElement = panel.GetComponentInChildren<LeaderboardsElementPlayer>();

            this.container = panel.Find("List/Container").GetComponent<RectTransform>();

            this.recycleThreshold = panel.Find("List/RecycleThreshold").GetComponent<RectTransform>();

            UpdateTitleText();
            EventManager.instance.AddListener<Events.Localization.LocaleChanged>(this, UpdateTitleText);

            this.addedScoreGroup = this.transform.Find("AddedScoreGroup").GetComponent<CanvasGroup>();
            this.addedScoreText = this.addedScoreGroup.transform.Find("Score").GetComponent<TextMeshProUGUI>();

            Sprite scoreIcon = CommonUi.instance.Config.leaderboardsCustomScoreIcon;
            if (scoreIcon != null)
                this.addedScoreGroup.transform.Find("Icon").GetComponent<Image>().sprite = scoreIcon;
        }

        // Must run before ResetContainer, which pulls one iteration per row, in order.
        LeaderboardsManager.instance.ResetIteration();

        // An empty name leaves the row's name text and flag untouched; the manager's rank is shown
        // plus one.
        this.playerElement.Init(LeaderboardsManager.instance.GetPreviousRank() + 1, LeaderboardsManager.instance.GetPreviousScore(), "", null);

        this.StartCoroutine(Animate());
    }

    private void UpdateTitleText()
    {
        string translatedText = LocalizationUtils.GetLocalizedString("Game", "leaderboards.title", CommonUi.instance.Config.leaderboardsTitle);
        this.transform.Find("Panel/Title").GetComponent<TextMeshProUGUI>().text = translatedText;
    }

    //Actions.
    private IEnumerator Animate()
    {
        int addedScore = LeaderboardsManager.instance.GetCurrentScore() - LeaderboardsManager.instance.GetPreviousScore();

        // Kills a fade left over from an earlier run before hiding the group.
        this.addedScoreGroup.DOKill();
        this.addedScoreGroup.alpha = 0;

        if (addedScore > 0)
        {
            this.addedScoreText.text = addedScore.ToString();
            // SetUpdate(true) runs the tween on unscaled time, as every tween here does, so it
            // plays even when Time.timeScale is zero.
            this.addedScoreGroup.DOFade(1, 0.35f).SetDelay(0.1f).SetEase(Ease.Linear).SetUpdate(true);
        }

        ResetContainer();

        yield return new WaitForSecondsRealtime(1);

        this.playerElement.Animate(LeaderboardsManager.instance.GetCurrentRank() + 1, LeaderboardsManager.instance.GetCurrentScore(), MOVEMENT_DURATION, RANK_EASE);

        AnimateContainer();
    }

    private void ResetContainer()
    {
        this.container.DOKill();

        this.container.anchoredPosition = new Vector2(0, 0);

        // Rows start three steps below zero: -135, -90, -45. Then y reaches 0 and is bumped to 45,
        // which leaves the zero slot empty.
        float y = -OPPONENTS_BELOW_PLAYER_COUNT * MOVEMENT_PER_RANK;

        for (int i = 0; i < this.container.childCount; i++)
        {
            LeaderboardsManager.instance.Iterate();

            RectTransform rectTransform = this.container.GetChild(i).GetComponent<RectTransform>();

            rectTransform.DOKill();

            rectTransform.anchoredPosition = new Vector2(0, y);
            y += MOVEMENT_PER_RANK;
            // Uses a tolerance instead of equality because y is accumulated as a float.
            if (Mathf.Abs(y) < 0.1f)
                y += MOVEMENT_PER_RANK;

            if (i == container.childCount - 1)
                topElement = rectTransform;

            rectTransform.GetComponent<LeaderboardsElementRival>().Init(LeaderboardsManager.instance.GetCurrentIterationRank(), LeaderboardsManager.instance.GetCurrentIterationScore(), LeaderboardsManager.instance.GetCurrentIterationName(), LeaderboardsManager.instance.GetCurrentIterationFlag());
            // The first three rows (i = 0..2) are pre-marked as passed, so they never shift or
            // change their rank.
            rectTransform.GetComponent<LeaderboardsElementRival>().ResetPassed(i <= OPPONENTS_BELOW_PLAYER_COUNT - 1);
        }
    }

    #region Container Movement Logic
    private void AnimateContainer()
    {
        // Rank numbers shrink as the player climbs, so previous minus current is positive; going
        // from 120 to 110 gives 10.
        int rankGain = LeaderboardsManager.instance.GetPreviousRank() - LeaderboardsManager.instance.GetCurrentRank();
        int scoreGain = LeaderboardsManager.instance.GetCurrentScore() - LeaderboardsManager.instance.GetPreviousScore();

        // The container doesn't move when either the rank or the score is unchanged.
        if (rankGain == 0 || scoreGain == 0)
            return;

        containerTargetY = -rankGain * MOVEMENT_PER_RANK;
        // OnContainerMove runs on every tween update to recycle rows and mark passed ones.
        container.DOAnchorPosY(containerTargetY, MOVEMENT_DURATION).SetEase(RANK_EASE).SetUpdate(true).OnUpdate(OnContainerMove);
    }

    private void OnContainerMove()
    {
        float recyclePosY = this.recycleThreshold.position.y;

        // The world-space y of the player's Top child is the line a row must fall below to count
        // as overtaken.
        Transform topPos = this.playerElement.transform.Find("Top");
        float playerPosY = topPos.position.y;

        bool recycled = false;
        // Repeats until a whole pass recycles nothing, since one large frame step can carry
        // several rows below the threshold.
        do
        {
            recycled = false;
            for (int i = 0; i < this.container.childCount; i++)
            {
                RectTransform rectTransform = this.container.GetChild(i).GetComponent<RectTransform>();

                if (rectTransform.position.y < recyclePosY)
                {
                    // Stops any pending nudge on this row before it is repositioned.
                    rectTransform.DOKill();

                    float newY = topElement.anchoredPosition.y + MOVEMENT_PER_RANK;
                    rectTransform.anchoredPosition = new Vector2(0, newY);
                    topElement = rectTransform;

                    recycled = true;

                    LeaderboardsManager.instance.Iterate();

                    LeaderboardsElementRival opponent = rectTransform.GetComponent<LeaderboardsElementRival>();

                    opponent.Init(LeaderboardsManager.instance.GetCurrentIterationRank(), LeaderboardsManager.instance.GetCurrentIterationScore(), LeaderboardsManager.instance.GetCurrentIterationName(), LeaderboardsManager.instance.GetCurrentIterationFlag());
                    // Recycled rows arrive above the player, so they start unpassed.
                    opponent.ResetPassed(false);
                }
                else
                {
                    LeaderboardsElementRival opponent = rectTransform.GetComponent<LeaderboardsElementRival>();

                    if (!opponent.HasPassedUnderPlayer() && rectTransform.position.y < playerPosY)
                    {
                        opponent.OnPassedUnderPlayer();

                        // Nudges the overtaken row one step further down over 0.25 s, on top of
                        // the container's own motion.
                        rectTransform.DOAnchorPosY(rectTransform.anchoredPosition.y - MOVEMENT_PER_RANK, .25f).SetEase(Ease.OutQuad).SetUpdate(true);
                    }
                }
            }
        }
        while (recycled);
    }
    #endregion
}
