/*
 * Colors a mesh from a PaletteConfig when the object starts. It detects whether the object has a
 * MeshRenderer, looks up the named palette and takes the color at the stored index. It then shifts
 * saturation and value by the offsets and writes the result to one of the renderer's shared
 * materials.
 */
using UnityEngine;

public class ColoredElement : MonoBehaviour {

    public enum Type {
        NONE,
        MESH
    };

    //=====================================================================

    [SerializeField] PaletteConfig config;
    [SerializeField] string palette;
    [SerializeField] int colorIndex;
    [SerializeField] float saturationOffset;
    [SerializeField] float valueOffset;
    [SerializeField] Type type;
    [SerializeField] int materialIndex;

    //=====================================================================

    public PaletteConfig Config { get { return config; } set { config = value; } }
    public string Palette { get { return palette; } set { palette = value; } }
    public int ColorIndex { get { return colorIndex; } set { colorIndex = value; } }
    public float SaturationOffset { get{ return saturationOffset; } set { saturationOffset = value; } }
    public float ValueOffset { get { return valueOffset; } set { valueOffset = value; } }
    public Type ElementType { get { return type; } set { type = value; } }
    public int MaterialIndex { get { return materialIndex; } set { materialIndex = value; } }

    //=====================================================================

    // Start is called before the first frame update
    void Start() {
        DetermineType();
    }

    //=====================================================================

    public void DetermineType() {
        // A type already set in the inspector skips the detection.
        if (type != Type.NONE) {
            SetColor();
            return;
        }

        // Detection only knows about MeshRenderer; without one the type stays NONE and no color is
        // applied.
        if (GetComponent<MeshRenderer>() != null) {
            type = Type.MESH;
        }

        if (type != Type.NONE) {
            SetColor();
        }
    }

    void SetColor() {
        if (type == Type.MESH) {
            var renderer = GetComponent<MeshRenderer>();
            // Writing through sharedMaterials changes the material asset itself, so every renderer
            // using that material shows the new color. materialIndex must be within the renderer's
            // material count.
            renderer.sharedMaterials[materialIndex].color = GetFinalColor();
        }
    }

    /// <summary>
    /// Only config.Palettes is searched, not the groups; if no palette has the name, white is used
    /// as the base. Unlike ColorPaletteMaterial.GetFinalColor, hue is left unchanged.
    /// </summary>
    Color GetFinalColor() {
        Color c = Color.white;
        for (int i = 0; i < config.Palettes.Count; ++i) {
            if (config.Palettes[i].Name == palette) {
                c = config.Palettes[i].GetActivePalette().Colors[colorIndex];
                break;
            }
        }

        float h, s, v;
        Color.RGBToHSV(c, out h, out s, out v);
        s = Mathf.Clamp01(s + saturationOffset);
        v = Mathf.Clamp01(v + valueOffset);

        return Color.HSVToRGB(h, s, v);
    }
}
