/*
 * Loads the PaletteConfig from Resources through the resource loading queue. On the Init event and
 * on config changes it copies the colors of two assigned materials to the main camera background
 * and the fog. It also switches a group's active palette and announces the change.
 */
using Events.Core;
using UnityEngine;

public class PaletteManager : MonoBehaviour {

    public static PaletteManager instance;

    [SerializeField] private Material cameraBackgroundMaterial;
    [SerializeField] private Material fogMaterial;

    private PaletteConfig config;

    void Start() {
        Singleton.Singleton.SetInstance(this, ref instance);

        ResourceManager.instance.AddToLoadingQueue(Init, GetType());

        EventManager.instance.AddListener<Init>(this, this.OnInit);
    }

    void Init() {
        this.config = Resources.Load<PaletteConfig>("Configs/PaletteConfig");

        if (!this.config) {
            Debug.LogWarning("Could not load palette config");
            return;
        }
    }

    void OnInit() {
        this.UpdateColors();
    }

    public void OnConfigChanged() {
        this.UpdateColors();
    }

    public void SetActivePalette(string paletteGroup, string palette) {
        // Only the first group with a matching name is changed; UpdateMaterials re-applies all
        // bindings, which in play mode also calls OnConfigChanged, before PaletteChanged is
        // raised.
        for (int i = 0; i < this.config.PaletteGroups.Count; ++i) {
            if (this.config.PaletteGroups[i].Name == paletteGroup) {
                this.config.PaletteGroups[i].SetActivePalette(palette);
                this.config.UpdateMaterials();
                EventManager.instance.Call<PaletteChanged>();
                break;
            }
        }
    }

    void UpdateColors() {
        if (!config) {
            return;
        }

        // Colors are skipped only when both the palettes and the groups are null or empty.
        if (this.config.Palettes == null || this.config.Palettes.Count == 0) {
            if (this.config.PaletteGroups == null || this.config.PaletteGroups.Count == 0) {
                return;
            }
        }

        if (Camera.main != null) {
            Camera.main.backgroundColor = this.cameraBackgroundMaterial.color;
        }
        RenderSettings.fogColor = this.fogMaterial.color;
    }
}
