/*
 * Holds several named palettes and remembers one of them as active by name, so lookups through the
 * group resolve to whichever palette is currently selected.
 */
using System;
using Malee.List;
using UnityEngine;

[Serializable]
public class ColorPaletteGroup: ColorPaletteBase {

    [Serializable]
    public class ReorderablePaletteList : ReorderableArray<ColorPalette> { };

    [SerializeField] private ReorderablePaletteList palettes = new ReorderablePaletteList();
    [SerializeField] private string activePaletteName = "";

    //==========================================================================

    public override ColorPalette GetActivePalette() {
        // Names are compared in list order, so if two palettes share a name the first one wins.
        for (int i = 0; i < this.palettes.Length; ++i) {
            if (this.palettes[i].Name == this.activePaletteName) {
                return this.palettes[i];
            }
        }

        // Active palette was deleted, select a new one
        this.activePaletteName = this.palettes[0].Name;
        return this.palettes[0];
    }

    public void SetActivePalette(string name) {
        bool found = false;
        for (int i = 0; i < this.palettes.Length; ++i) {
            if (this.palettes[i].Name == name) {
                found = true;
                break;
            }
        }

        // An unknown name leaves the current selection unchanged rather than storing a name that
        // no palette has.
        if (!found) {
            return;
        }

        this.activePaletteName = name;
    }
}
