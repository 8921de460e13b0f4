/*
 * Shows a short praise message that scales in and fades out, then asks UiManager to hide this
 * element. Tier 1 draws from a small pool at 0.75 scale, tier 2 from a larger pool at full scale,
 * and any other tier shows nothing.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class VerbalReward : UiElement
{
    static readonly string[] VERBAL_REWARDS_TIER_1 = new string[]
    {
        "Good!", "Okay!", "Not bad!"
    };

    static readonly string[] VERBAL_REWARDS_TIER_2 = new string[]
    {
        "Amazing!", "Wow!", "Beautiful!", "Awesome!", "Unstoppable!", "Terrific!",
        "Impressive!", "Superb!", "Classic!", "Epic!", "Incredible!", "Unbelievable!", "Fantastic!", "Godlike!", "Perfect!"
    };

    Sequence sequence;

    public void ShowMessage(int tier)
    {
        ShowMessageInternal(tier);
    }

    void ShowMessageInternal(int tier)
    {
        float duration = 1;
        switch (tier)
        {
            case 1:
                string message = Utils.DRandom.Random(VERBAL_REWARDS_TIER_1);
                ShowMessage(message, duration, 0.75f);
                break;
            case 2:
                message = Utils.DRandom.Random(VERBAL_REWARDS_TIER_2);
                ShowMessage(message, duration);
                break;
            default: return;
        }
    }

    void ShowMessage(string message, float duration, float scale = 1f)
    {
        // Killing the previous sequence lets a new message restart the animation instead of
        // overlapping it.
        if (sequence != null)
            sequence.Kill();

        var text = transform.Find("Text");
        text.localScale = Vector3.zero;
        text.GetComponent<TextMeshProUGUI>().alpha = 1;
        text.GetComponent<TextMeshProUGUI>().text = message;

        sequence = DOTween.Sequence();
        sequence.Append(text.DOScale(scale, 0.25f).SetUpdate(true));
        // InQuint keeps the text almost opaque for most of the fade, then drops it sharply near
        // the end.
        sequence.Append(text.GetComponent<TextMeshProUGUI>().DOFade(0, duration).SetUpdate(true).SetEase(Ease.InQuint));
        sequence.OnComplete(() => UiManager.instance.Hide<VerbalReward>(false));
    }
}
