/*
 * Runs its camera's output through a material built from a hidden grayscale shader, with the blend
 * set fully on each frame. ExecuteInEditMode makes it run in the editor too, and the material is
 * destroyed together with the component.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GrayscaleEffect : MonoBehaviour
{

    private Material material;

    void Awake()
    {
        material = new Material(Shader.Find("Hidden/GrayscaleEffect"));
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        material.SetFloat("_bwBlend", 1);
        Graphics.Blit(source, destination, material);
    }

    void OnDestroy()
    {
        DestroyImmediate(material);
    }
}
