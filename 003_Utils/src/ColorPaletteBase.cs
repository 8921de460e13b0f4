/*
 * Base for palettes and palette groups: a serialized name and a way to get the palette currently
 * in effect.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class ColorPaletteBase {
    
    [SerializeField] protected string name = "NewPalette";

    public string Name { get { return this.name; } }
    public abstract ColorPalette GetActivePalette();
}
