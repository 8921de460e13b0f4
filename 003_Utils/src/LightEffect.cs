/*
 * Sweeps the child named Light across its parent's width in an endless loop: wait one second,
 * glide for 0.75 seconds, wait one second. The loop is rebuilt every time the object is enabled
 * and killed when it is disabled.
 */
using DG.Tweening;
using UnityEngine;

public class LightEffect : MonoBehaviour
{
    private Sequence lightSequence;

    private void OnEnable()
    {
        lightSequence?.Kill();

        RectTransform lightTransform = transform.Find("Light").GetComponent<RectTransform>();

        // The rotated rect's horizontal footprint: with z = 330, the angle is 30°, so a 100×20
        // light spans 100·cos30 + 20·sin30 ≈ 96.6.
        float degree = (360f - lightTransform.rotation.eulerAngles.z) * Mathf.Deg2Rad;
        float width = lightTransform.sizeDelta.x * Mathf.Cos(degree) + lightTransform.sizeDelta.y * Mathf.Sin(degree);

        float xt = transform.parent.GetComponent<RectTransform>().sizeDelta.x;
        // Starts the light just past the parent's left edge and moves it to the mirrored spot past
        // the right edge. With a parent 400 wide and a light 100 wide, it moves from -250 to 250.
        float x1 = -(xt + width) / 2;

        lightTransform.anchoredPosition = new Vector2(x1, lightTransform.anchoredPosition.y);

        lightSequence = DOTween.Sequence();
        lightSequence.
            AppendInterval(1).
            Append(lightTransform.DOAnchorPosX(-x1, 0.75f).SetEase(Ease.Linear)).
            AppendInterval(1).
            SetLoops(-1).
            SetUpdate(true);
    }

    private void OnDisable()
    {
        lightSequence?.Kill();
    }
}
