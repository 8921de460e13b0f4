/*
 * Sets the Image's pixelsPerUnitMultiplier so the drawn border size of its sprite follows the
 * roundness value and the smaller side of the RectTransform. The multiplier is computed at Start,
 * again one frame later, and whenever roundness is set while the component is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class RoundedImage : MonoBehaviour
{
    [SerializeField]
    private float roundness = 0;

    private IEnumerator Start()
    {
        UpdateSprite();
        // The second pass one frame later picks up a rect size that changed after the first frame,
        // for example through layout.
        yield return 0;
        UpdateSprite();
    }

    private void UpdateSprite()
    {
        var t = GetComponent<RectTransform>();
        var originalImage = GetComponent<Image>().sprite;
        var sizeMultiplier = GetPpuMultiplier(roundness, Mathf.Min(t.rect.width, t.rect.height), originalImage);
        var img = GetComponent<Image>();
        // The exact comparison skips SetAllDirty, which forces a rebuild, when the multiplier has
        // not changed.
        if (img.pixelsPerUnitMultiplier == sizeMultiplier) return;
        img.pixelsPerUnitMultiplier = sizeMultiplier;
        img.SetAllDirty();
    }


    public float GetRoundness()
    {
        return roundness;
    }

    public void SetRoundness(float roundness)
    {
        this.roundness = roundness;

        ForceUpdate();
    }

    public void ForceUpdate()
    {
        if (!enabled) return;

        UpdateSprite();
    }

    private float GetRoundnessFromPpu(float ppu)
    {
        if (ppu < 0.0001f) return 1;

        var t = GetComponent<RectTransform>();
        var originalImage = GetComponent<Image>().sprite;

        // Optimal ppu for the actual size of the icon (if the ppu is smaller, then the roundness reduces until it can't be more rounded than full circle)
        var minDimensions = Mathf.Min(t.rect.width, t.rect.height);
        var predictedPpu = ppu / (200f * (originalImage.pixelsPerUnit / minDimensions));

        predictedPpu = 1f / Mathf.Max(0.001f, predictedPpu);
        predictedPpu = Mathf.Clamp(predictedPpu, 0, 1);

        return predictedPpu;
    }

    public static float GetPpuMultiplier(float roundness, float minDimensions, Sprite sourceSprite)
    {
        minDimensions = Mathf.Max(0.001f, minDimensions);

        // With ppu 100, smaller side 50 and roundness 0.5, this gives 200 * (100 / 50) * 2 = 800,
        // so the multiplier is 8; roundness 1 gives 4. A higher roundness therefore lowers the
        // multiplier, which draws the borders larger. Both divisors are floored at 0.001 to avoid
        // division by zero.
        var destinationPpu = 200f * (sourceSprite.pixelsPerUnit / minDimensions) * (1f / Mathf.Max(0.001f, roundness));
        destinationPpu = Mathf.Max(0.0001f, destinationPpu);

        return destinationPpu / sourceSprite.pixelsPerUnit;
    }
}
