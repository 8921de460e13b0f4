/*
 * Asset that holds the palettes, palette groups and material bindings, and pushes palette colors
 * to the bound materials. UpdateMaterials re-applies every binding and, during play, tells
 * PaletteManager to refresh. OnRenamePalette keeps bindings pointing at a palette after it is
 * renamed.
 */
using System;
using Malee.List;
using UnityEngine;

public class PaletteConfig : ScriptableObject {
    
    [Serializable]
    public class ReorderablePaletteList : ReorderableArray<ColorPalette> { };
    [Serializable]
    public class ReorderablePaletteGroupList : ReorderableArray<ColorPaletteGroup> { };
    [Serializable]
    public class ReorderableMaterialList : ReorderableArray<ColorPaletteMaterial> { };

    [SerializeField] private ReorderablePaletteList palettes = new ReorderablePaletteList();
    [SerializeField] private ReorderablePaletteGroupList paletteGroups = new ReorderablePaletteGroupList();
    [SerializeField] private ReorderableMaterialList paletteMaterials = new ReorderableMaterialList();

    //==========================================================================

    public ReorderablePaletteList Palettes { get { return this.palettes; } }
    public ReorderablePaletteGroupList PaletteGroups { get { return this.paletteGroups; } }

    //==========================================================================

    public void OnEnable() {
        // A palette list that is empty or starts with a null entry is replaced by a new empty
        // list, as are null group and material lists.
        if (this.palettes == null || palettes.Length == 0 || palettes[0] == null) {
            this.palettes = new ReorderablePaletteList();
        }
        if (this.paletteGroups == null) {
            this.paletteGroups = new ReorderablePaletteGroupList();
        }
        if (this.paletteMaterials == null) {
            this.paletteMaterials = new ReorderableMaterialList();
        }
    }

    public void OnRenamePalette(string previousName, string newName) {
        for (int i = 0; i < this.paletteMaterials.Length; ++i) {
            // Only bindings to the old name are rewritten, and each is re-applied at once;
            // bindings to other palettes are left alone.
            if (this.paletteMaterials[i].Palette == previousName) {
                this.paletteMaterials[i].Palette = newName;
                this.paletteMaterials[i].Update(this);
            }
        }
    }

    public void UpdateMaterials() {
        for (int i = 0; i < this.paletteMaterials.Count; ++i) {
            this.paletteMaterials[i].Update(this);
        }

        // Outside play mode, or before a PaletteManager exists, only the materials are updated.
        if (Application.isPlaying && PaletteManager.instance != null) {
            PaletteManager.instance.OnConfigChanged();
        }
    }
}
