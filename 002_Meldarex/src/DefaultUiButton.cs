/*
 * Lays out a layered rounded button. It lifts the TopStroke mask by the bevel thickness and insets
 * the inner outline by the stroke thickness. It then sets pixels-per-unit multipliers on each
 * image so corners match across layers of different sizes. Layout runs in Start and again one
 * frame later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class DefaultUiButton : MonoBehaviour {
    [SerializeField]
    float roundness;

    [SerializeField]
    float innerStrokeThickness = 5;
    [SerializeField]
    float bevelThickness = 9;

    IEnumerator Start() {
        UpdateImages();
        // The second pass after one frame picks up rect sizes that layout changed since the first
        // pass.
        yield return 0;
        UpdateImages();
    }

    void UpdateImages() {
        var bevelImage = transform.Find("Bevel").GetComponent<RectTransform>();
        var outline = transform.Find("Outline").GetComponent<RectTransform>();
        var innerOutline = transform.Find("TopStroke/Top").GetComponent<RectTransform>();
        var innerMask = transform.Find("TopStroke").GetComponent<RectTransform>();

        innerMask.offsetMin = new Vector2(0, bevelThickness);
        innerMask.offsetMax = Vector3.zero;

        innerOutline.offsetMin = new Vector2(innerStrokeThickness, innerStrokeThickness);
        innerOutline.offsetMax = new Vector2(-innerStrokeThickness, -innerStrokeThickness);

        var spr = bevelImage.GetComponent<Image>().sprite;
        // The bevel's multiplier comes from the roundness and the button's shorter side, and the
        // mask reuses the same value.
        float baseMultiplier = RoundedImage.GetPpuMultiplier(roundness, GetMinDimensions(GetComponent<RectTransform>()), spr);

        bevelImage.GetComponent<Image>().pixelsPerUnitMultiplier = baseMultiplier;
        innerMask.GetComponent<Image>().pixelsPerUnitMultiplier = bevelImage.GetComponent<Image>().pixelsPerUnitMultiplier;

        UpdateRoundness(outline.GetComponent<Image>(), GetComponent<RectTransform>(), bevelImage.GetComponent<Image>().pixelsPerUnitMultiplier);
        UpdateRoundness(innerOutline.GetComponent<Image>(), innerMask, innerMask.GetComponent<Image>().pixelsPerUnitMultiplier);
    }

    static void UpdateRoundness(Image baseImage, RectTransform target, float targetMultiplier) {
        float basedim = GetMinDimensions(baseImage.GetComponent<RectTransform>());
        float dim = GetMinDimensions(target);

        // Scales the multiplier by the ratio of the target's shorter side to the image's own, e.g.
        // 2 × (50 / 100) = 1, floored at 0.001 so it never reaches zero.
        float mult = targetMultiplier * (dim / basedim);
        baseImage.pixelsPerUnitMultiplier = Mathf.Max(0.001f, mult);
    }

    public float GetRoundness() {
        return roundness;
    }

    float GetRoundnessFromPpu(float ppu) {
        if (ppu < 0.0001f) {
            return 1;
        }

        var rect = GetComponent<RectTransform>();
        var baseSprite = GetComponent<Image>().sprite;
        float dim = Mathf.Min(rect.rect.width, rect.rect.height);

        float mult = ppu / (200 * (baseSprite.pixelsPerUnit / dim));
        mult = 1 / Mathf.Max(0.001f, mult);

        return Mathf.Clamp(mult, 0, 1);
    }

    static float GetMinDimensions(RectTransform target) {
        return Mathf.Min(target.rect.width, target.rect.height);
    }
}
