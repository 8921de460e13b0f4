/*
 * Binds one material to a palette color. Update resolves the palette name against a PaletteConfig,
 * picks the color at the stored index, shifts it in HSV by the offsets and writes it to the
 * material. GetFinalColor does the HSV shift and is static, so it can be called without an
 * instance.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorPaletteMaterial {

    [SerializeField] private Material target;
    [SerializeField] private string palette = "";
    [SerializeField] private int colorIndex;
    [SerializeField] private float hueOffset;
    [SerializeField] private float saturationOffset;
    [SerializeField] private float valueOffset;

    //==========================================================================

    public string Palette { get { return this.palette; } set { palette = value; } }
    public int ColorIndex { get { return this.colorIndex; } }
    public float HueOffset { get { return this.hueOffset; } }
    public float SaturationOffset { get { return this.saturationOffset; } }
    public float ValueOffset { get { return this.valueOffset; } }

    //==========================================================================

    public void Update(PaletteConfig config) {
        // Nothing is done without a material or a palette name; an empty name counts as no
        // selection.
        if (this.target == null || this.palette == "") {
            return;
        }

        Color[] paletteColors = null;
        for (int i = 0; i < config.Palettes.Length; ++i) {
            if (this.palette == config.Palettes[i].Name) {
                paletteColors = config.Palettes[i].Colors;
                break;
            }
        }

        // Plain palettes are searched first, so a group with the same name as a palette is never
        // reached; a matching group resolves to its active palette.
        if (paletteColors == null) {
            for (int i = 0; i < config.PaletteGroups.Count; ++i) {
                if (this.palette == config.PaletteGroups[i].Name) {
                    paletteColors = config.PaletteGroups[i].GetActivePalette().Colors;
                    break;
                }
            }
        }

        // An unmatched name leaves the material's color as it was. colorIndex must be a valid
        // index into the chosen palette's colors.
        if (paletteColors == null) {
            return;
        }

        this.target.color = ColorPaletteMaterial.GetFinalColor(paletteColors[this.ColorIndex], this.HueOffset, this.SaturationOffset, this.ValueOffset);
    }

    public static Color GetFinalColor(Color baseColor, float hueOffset, float saturationOffset, float valueOffset) {
        float h, s, v;
        Color.RGBToHSV(baseColor, out h, out s, out v);
        // Hue wraps once into range: 0.9 + 0.2 = 1.1 becomes 0.1, and 0.1 - 0.3 = -0.2 becomes
        // 0.8; the clamp below catches offsets too large for a single wrap.
        h += hueOffset;
        if (h < 0.0f) {
            ++h;
        }
        else if (h > 1.0f) {
            --h;
        }
        h = Mathf.Clamp01(h);
        s = Mathf.Clamp01(s + saturationOffset);
        v = Mathf.Clamp01(v + valueOffset);

        return Color.HSVToRGB(h, s, v);
    }
}
