/*
 * Shakes this element: after a one-second pause it pushes 12 units right and back twice, 0.15
 * seconds per move, forever, on unscaled time.
 */
using DG.Tweening;
using UnityEngine;

public class NoAdsButtonAnimation : MonoBehaviour
{
    private Sequence noAdsSequence;

    private void OnEnable()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        // Resetting x to 0 first keeps the shake anchored at 0 even if an earlier sequence stopped
        // mid-move.
        rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);

        noAdsSequence?.Kill();

        noAdsSequence = DOTween.Sequence();
        noAdsSequence.
            AppendInterval(1).

            Append(rectTransform.DOAnchorPosX(12, 0.15f).SetEase(Ease.OutQuad)).
            Append(rectTransform.DOAnchorPosX(0, 0.15f).SetEase(Ease.InQuad)).
            Append(rectTransform.DOAnchorPosX(12, 0.15f).SetEase(Ease.OutQuad)).
            Append(rectTransform.DOAnchorPosX(0, 0.15f).SetEase(Ease.InQuad)).

            SetLoops(-1).
            SetUpdate(true);
    }
}
