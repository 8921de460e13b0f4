/*
 * Shows a copy of the Image's sprite whose pixels-per-unit is the original's value times ppuScale.
 * The copy goes in overrideSprite, so the original sprite stays assigned, and the copy is
 * destroyed on cleanup.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImagePpuModifier : MonoBehaviour
{
    [SerializeField]
    private float ppuScale = 1;

    private Sprite createdSprite;

    private void Start()
    {
        UpdateSprite();
    }

    private void OnDestroy()
    {
        CleanUp();
    }

    private void UpdateSprite()
    {
        // Returns early once a copy exists, so SetPpuScale only stores the new scale while a copy
        // is alive; CleanUp must run first for the new scale to show.
        if (createdSprite != null) return;

        CleanUp();

        var originalImage = GetComponent<Image>().sprite;
        createdSprite = Sprite.Create(originalImage.texture, originalImage.textureRect, originalImage.pivot, originalImage.pixelsPerUnit * ppuScale, 0, SpriteMeshType.FullRect, originalImage.border);
        GetComponent<Image>().overrideSprite = createdSprite;
    }

    public void CleanUp()
    {
        if (createdSprite == null) return;

        GetComponent<Image>().overrideSprite = null;
        Destroy(createdSprite);
        createdSprite = null;
    }

    public void SetPpuScale(float scale)
    {
        ppuScale = scale;
        UpdateSprite();
    }

    public float GetPpu()
    {
        // Reads the base sprite rather than the override, so with ppu 100 and scale 2 this returns
        // 200.
        return GetComponent<Image>().sprite.pixelsPerUnit * ppuScale;
    }
}
