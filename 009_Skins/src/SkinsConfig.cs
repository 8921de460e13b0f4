/*
 * Editor asset holding the skin pack definitions and whether the skins menu slides in and out.
 */
using UnityEngine;
using static SkinsManager;

public class SkinsConfig : ScriptableObject {
    [SerializeField]
    private SkinsManager.SkinPack[] skinPacks;
    [SerializeField]
    public bool skinsMenuAppearAnimation;

    public SkinsManager.SkinPack[] GetSkinPacks() {
        return this.skinPacks;
    }
}
