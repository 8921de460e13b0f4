/*
 * A named, inspector-editable set of colors, five by default, that acts as its own active palette.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorPalette: ColorPaletteBase {

    [SerializeField] private Color[] colors = new Color[] {
        Color.white, Color.black, Color.white, Color.black, Color.white
    };

    public Color[] Colors { get { return this.colors; } }

    public override ColorPalette GetActivePalette()
    {
        return this;
    }
}
