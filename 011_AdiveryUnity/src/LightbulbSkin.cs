/*
 * Swaps one slot of the renderer's shared materials for a private copy, so the endless alpha pulse
 * toward 0.65 changes only this object; OnDestroy kills the tween and frees the copy.
 */
using DG.Tweening;

using UnityEngine;

public class LightbulbSkin : MonoBehaviour
{
    [SerializeField]
    int materialIndex;
    Material material;
    Tween fade;

    private void Start()
    {
        Material[] materials = GetComponent<MeshRenderer>().sharedMaterials;

        material = new Material(materials[materialIndex]);

        materials[materialIndex] = material;

        GetComponent<MeshRenderer>().sharedMaterials = materials;

        fade = material.DOFade(0.65f, 0.75f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
    }

    private void OnDestroy()
    {
        fade?.Kill();
        Destroy(material);
    }
}
