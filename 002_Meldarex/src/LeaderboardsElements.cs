/*
 * Leaderboard row components. A base row shows rank, score, name and flag. A player row animates
 * its counters with a scale pop, and a rival row remembers whether the player has overtaken it.
 * Child references are looked up on the first Init, so Init must run before any other member
 * writes the texts. setRank and setScore keep the last values shown, and tweens count from them.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsElementBase : MonoBehaviour
{
    private bool initialized = false;

    private CanvasGroup canvasGroup;

    private TextMeshProUGUI rankText;
    private TextMeshProUGUI scoreText;
    private TextMeshProUGUI nameText;
    private Image flag;

    /// <summary>
    /// Last values written by SetRank and SetScore; tweens read these as their starting point.
    /// </summary>
    protected int setRank;
    protected int setScore;

    public virtual void Init(int rank, int score, string name, Sprite flagSprite)
    {
        // Lookups happen only on the first call; later calls just update the displayed values.
        if (!this.initialized)
        {
            this.canvasGroup = GetComponent<CanvasGroup>();

            this.rankText = this.transform.Find("Rank/Text").GetComponent<TextMeshProUGUI>();
            this.scoreText = this.transform.Find("Score/Group/Text").GetComponent<TextMeshProUGUI>();
            this.nameText = this.transform.Find("Player/Name").GetComponent<TextMeshProUGUI>();
            this.flag = this.transform.Find("Player/Flag").GetComponent<Image>();

            Sprite scoreIcon = CommonUi.instance.Config.leaderboardsCustomScoreIcon;
            if (scoreIcon != null)
                this.transform.Find("Score/Group/Icon/Graphic").GetComponent<Image>().sprite = scoreIcon;

            this.initialized = true;
        }

        SetRank(rank);
        SetScore(score);

        // An empty name keeps the current name and flag, which is how the player row is
        // initialised.
        if (name != "")
        {
            this.nameText.text = name;
            this.flag.sprite = flagSprite;
        }

        // Rows with a rank below 1 are hidden.
        this.canvasGroup.alpha = rank >= 1 ? 1 : 0;
    }

    protected void SetRank(int rank)
    {
        this.rankText.text = "#" + FormatNumber(rank);
        this.setRank = rank;
    }

    protected void SetScore(int score)
    {
        this.scoreText.text = FormatNumber(score);
        this.setScore = score;
    }

    private static string FormatNumber(int number)
    {
        // Adds group separators and no decimals, using the current culture; e.g. 1234567 gives
        // "1,234,567" in en-US.
        return string.Format("{0:n0}", number);
    }
}

public class LeaderboardsElementPlayer : LeaderboardsElementBase
{
    private const float ENLARGED_SIZE = 1.05f;
    private const float SHRINKED_SIZE = 0.9f;

    //Init
    public override void Init(int rank, int score, string name, Sprite flagSprite)
    {
        // The name field is filled from the manager before the base fills the rest of the row.
        this.transform.Find("Player/NameField").GetComponent<TMP_InputField>().text = LeaderboardsManager.instance.GetPlayerName();
        base.Init(rank, score, name, flagSprite);
    }

    //Actions.
    public void Animate(int newRank, int newScore, float time, Ease numberEase)
    {
        // Stops any interrupted pop and count, and resets the scale, before starting a new one.
        this.transform.DOKill();
        this.transform.localScale = Vector3.one;

        //Score.
        if (setScore != newScore)
            DOTween.To(() => setScore, (score) => SetScore(score), newScore, time).SetEase(numberEase).SetUpdate(true).SetTarget(this.transform);

        // The score counter has already started by the time this early return is taken.
        if (newRank == setRank || setScore == newScore) //Pas besoin de recale le container si le player ne bouge pas
            return;

        Ease scaleEase = Ease.InOutQuad;
        // The scale pop grows for a quarter of the time, holds for half and shrinks for a quarter;
        // with time 3 that is 0.75 s, 1.5 s and 0.75 s.
        float singleScaleTime = time / 4;
        DOTween.Sequence()
            .Append(this.transform.DOScale(ENLARGED_SIZE, singleScaleTime).SetEase(scaleEase).SetUpdate(true))
            .AppendInterval(time - singleScaleTime * 2)
            .Append(this.transform.DOScale(1, singleScaleTime).SetEase(scaleEase).SetUpdate(true))
            .SetUpdate(true)
            .SetTarget(this.transform);

        //Rank montrera le nouveau rank au spot du anciens rank a la fin.
        DOTween.To(() => setRank, (rank) => SetRank(rank), newRank, time).SetEase(numberEase).SetUpdate(true).SetTarget(this.transform);
    }

    public void OnRenameClicked()
    {
        this.transform.Find("Player/NameField").GetComponent<TMP_InputField>().Select();
    }

    public void OnNameChanged(string name)
    {
        // Saves the input field's text through the manager.
        LeaderboardsManager.instance.SetPlayerName(this.transform.Find("Player/NameField").GetComponent<TMP_InputField>().text);
    }
}

public class LeaderboardsElementRival : LeaderboardsElementBase
{
    /// <summary>
    /// Set once the player overtakes this row, or preset through ResetPassed so it never triggers.
    /// </summary>
    private bool passedUnderPlayer = false;

    public void ResetPassed(bool disablePassing = false)
    {
        this.passedUnderPlayer = disablePassing;
    }

    public bool HasPassedUnderPlayer()
    {
        return this.passedUnderPlayer;
    }

    public void OnPassedUnderPlayer()
    {
        this.passedUnderPlayer = true;
        // The player took this row's place, so its shown rank grows by one; the flag keeps this
        // from repeating.
        SetRank(this.setRank + 1);
    }
}
