/*
 * Turns a bridge tile on in a given color. It takes a material from a static pool, fades it from
 * white to the target color over half a second with DOTween, then returns that material to the
 * pool and shows a cached material for that color. The pool and the color-to-material cache are
 * static, so every piece shares them. Start must run before SetActive, because SetActive reads the
 * renderer and the pool that Start sets up.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

public class CraftPiece : MonoBehaviour
{
    /// <summary>
    /// Number of fade materials created up front. SetActive adds more when the pool is empty, so
    /// this is a starting size, not a cap.
    /// </summary>
    const int ANIMATED_MATERIALS_POOL_SIZE = 10;

    private MeshRenderer meshRenderer;
    public Color color;
    DG.Tweening.Tweener colorTween;
    public Collider blocker;
    [SerializeField] Transform model;
    public bool Active { get; private set; }
    /// <summary>
    /// One material per distinct color, shared by all pieces once their fade finishes; nothing here
    /// removes entries.
    /// </summary>
    static Dictionary<Color, Material> staticMaterials = new Dictionary<Color, Material>();
    static List<Material> animatedMaterialPool;

    void Start()
    {
        meshRenderer = GetComponentInChildren<MeshRenderer>();
        // Only the first piece to start builds the pool. Later pieces reuse it, so every pooled
        // material is copied from that first renderer's material.
        if (animatedMaterialPool == null)
        {
            animatedMaterialPool = new List<Material>();
            for (int i = 0; i < ANIMATED_MATERIALS_POOL_SIZE; i++)
            {
                animatedMaterialPool.Add(new Material(meshRenderer.sharedMaterial));
            }
        }
    }

    public void SetModelAngles()
    {
        var angles = model.eulerAngles;
        angles.x = 0;
        model.eulerAngles = angles;
    }

    public void SetActive(Color color)
    {
        // Asking an active piece for the color it already has does nothing, so the running fade is
        // not restarted.
        if (Active && this.color == color)
        {
            return;
        }

        this.color = color;
        Active = true;

        meshRenderer.enabled = true;

        // A fade still running is killed below, which skips its OnComplete, so its material goes
        // back to the pool here.
        if (colorTween.IsActive())
        {
            animatedMaterialPool.Add(meshRenderer.sharedMaterial);
        }

        if (animatedMaterialPool.Count == 0)
        {
            animatedMaterialPool.Add(new Material(meshRenderer.sharedMaterial));
        }

        var material = animatedMaterialPool[0];

        animatedMaterialPool.RemoveAt(0);

        meshRenderer.sharedMaterial = material;
        material.SetMaterialColor(Color.white);
        colorTween?.Kill();
        // When the fade completes, the pooled material still on the renderer goes back to the
        // pool, and the renderer switches to the shared static material for this color.
        colorTween = material.DOColor(color, 0.5f).OnComplete(() =>
        {
            animatedMaterialPool.Add(meshRenderer.sharedMaterial);
            SetStaticColor(color);
        });
    }

    void SetStaticColor(Color color)
    {
        // The first time a color is seen, a static material is copied from the renderer's current
        // material and colored. From a fade's completion, that current material is the pooled one.
        if(!staticMaterials.ContainsKey(color))
        {
            var material = new Material(meshRenderer.sharedMaterial);
            staticMaterials.Add(color, material);
            material.SetMaterialColor(color);
        }
        meshRenderer.sharedMaterial = staticMaterials[color];
    }

    /// <summary>
    /// Works like SetActive(Color), except the fade and the final static material use overrideColor
    /// while the color field records color. The early return compares only color, so a new
    /// overrideColor with an unchanged color is ignored on an active piece.
    /// </summary>
    public void SetActive(Color color, Color overrideColor)
    {
        if (Active && this.color == color)
        {
            return;
        }

        this.color = color;
        Active = true;

        meshRenderer.enabled = true;

        if (colorTween.IsActive())
        {
            animatedMaterialPool.Add(meshRenderer.sharedMaterial);
        }

        if (animatedMaterialPool.Count == 0)
        {
            animatedMaterialPool.Add(new Material(meshRenderer.sharedMaterial));
        }

        var material = animatedMaterialPool[0];

        animatedMaterialPool.RemoveAt(0);

        meshRenderer.sharedMaterial = material;
        material.SetMaterialColor(Color.white);
        colorTween?.Kill();
        colorTween = material.DOColor(overrideColor, 0.5f).OnComplete(() =>
        {
            animatedMaterialPool.Add(meshRenderer.sharedMaterial);
            SetStaticColor(overrideColor);
        });
    }
}
