/*
 * Copies a target RoundedImage's pixelsPerUnitMultiplier onto its own Image, scaled by the
 * target's smaller side divided by its own smaller side. The target must be assigned, and its
 * Image is read directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class RoundedOutline : MonoBehaviour
{
    [SerializeField]
    private RoundedImage target = null;

    private IEnumerator Start()
    {
        UpdateSprite();
        // The second pass one frame later also picks up the target's multiplier after the target's
        // own delayed update.
        yield return 0;
        UpdateSprite();
    }

    private void UpdateSprite()
    {
        var rt = GetComponent<RectTransform>();
        var trt = target.GetComponent<RectTransform>();
        var originalImage = GetComponent<Image>().sprite;

        var rtMinDimensions = GetMinDimensions(rt);
        var trtMinDimensions = GetMinDimensions(trt);

        // With a target multiplier of 4, a target smaller side of 50 and an own side of 60, this
        // gives 4 * 50 / 60 ≈ 3.33, so a larger outline gets a smaller multiplier.
        var sizeMultiplier = target.GetComponent<Image>().pixelsPerUnitMultiplier * (trtMinDimensions / rtMinDimensions);
        sizeMultiplier = Mathf.Max(0.0001f, sizeMultiplier);
        var img = GetComponent<Image>();
        if (img.pixelsPerUnitMultiplier == sizeMultiplier) return;
        img.pixelsPerUnitMultiplier = sizeMultiplier;
        img.SetAllDirty();
    }

    public void ForceUpdate()
    {
        if (!enabled) return;

        UpdateSprite();
    }

    private static float GetMinDimensions(RectTransform target)
    {
        var minDimensions = Mathf.Min(target.rect.width, target.rect.height);
        minDimensions = Mathf.Max(0.001f, minDimensions);
        return minDimensions;
    }
}
