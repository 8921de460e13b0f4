/*
 * One day cell of the daily reward menu. Init marks the cell for the next unclaimed day as today
 * when the reward is ready, and shows a check mark instead of the gem count on claimed days.
 * OnSelected switches a cell to the claimed look after a claim, and OnClick forwards a tap to the
 * parent DailyRewardMenu only for today's cell.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using Meldarex.Framework;

public class DailyRewardItem : MonoBehaviour
{
    private Image checkMark;
    private TextMeshProUGUI dayText;

    private int index;

    public void Init(int index)
    {
        this.index = index;

        dayText = transform.Find("Day").Find("Text").GetComponent<TextMeshProUGUI>();

        // The cell whose index equals the claimed count is the next day in order. Example: two
        // claims and a ready reward make index 2 show TODAY, enlarged to 1.2 and highlighted.
        if (index == Daily.instance.DailyReward.ClaimedRewardsCount && Daily.instance.DailyReward.IsReady())
        {
            transform.Find("HaloMask").gameObject.SetActive(true);
            dayText.text = "TODAY";
            transform.Find("Day").DOKill();
            transform.Find("Day").localScale = Vector3.one * 1.2f;
            transform.Find("SelectedOutlines").gameObject.SetActive(true);
            GetComponent<AnimatedUiElement>().SetImportance(AnimatedUiElement.Importance.HIGH);
        }
        else
        {
            transform.Find("HaloMask").gameObject.SetActive(false);
            dayText.text = "DAY " + (index + 1);
        }

        // True means this day's reward has already been claimed.
        bool state = !Daily.instance.DailyReward.IsRewardAvailable(index);
        checkMark = transform.Find("CheckMark").GetComponent<Image>();

        checkMark.gameObject.SetActive(state);
        transform.Find("Gem").Find("Count").gameObject.SetActive(!state);

        // Only some cells have SkinText, so it is looked up before use.
        if(transform.Find("SkinText") != null)
        {
            transform.Find("SkinText").gameObject.SetActive(!state);
        }
    }

    public void OnSelected()
    {
        GetComponent<AnimatedUiElement>().SetImportance(AnimatedUiElement.Importance.NORMAL);

        transform.Find("SelectedOutlines").gameObject.SetActive(false);
        transform.Find("HaloMask").gameObject.SetActive(false);
        dayText.text = "DAY " + (index + 1);
        transform.Find("Day").DOKill();
        transform.Find("Day").DOScale(1.0f, 0.1f);
        checkMark.gameObject.SetActive(true);
        transform.Find("Gem").Find("Count").gameObject.SetActive(false);

        if (transform.Find("SkinText") != null)
        {
            transform.Find("SkinText").gameObject.SetActive(false);
        }

    }

    public void OnClick()
    {
        // Same test as in Init, so only the highlighted cell can start a claim.
        if (index == Daily.instance.DailyReward.ClaimedRewardsCount && Daily.instance.DailyReward.IsReady())
        {
            GetComponentInParent<DailyRewardMenu>().OnClaimPressed();
        }
    }

    public Vector3 GetGemPosition()
    {
        return transform.Find("Gem").Find("Icon").position;
    }
}
