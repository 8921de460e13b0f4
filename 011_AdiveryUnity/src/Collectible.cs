/*
 * Manages one collectible block through a round. Init records its start position and scale and
 * hides it at zero scale, Show grows it back in a color, SetCollected freezes it as carried,
 * SetFallen turns it gray and lets any color collect it, and Restore shrinks it and either puts it
 * back or deactivates it. The block child is swapped for the current block skin prefab in several
 * places, and coloring goes through that block's colorable renderer. Copies flagged isForSkin act
 * as skin displays instead, stacked by sibling index and recolored on skin changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

using Utils;

public class Collectible : MonoBehaviour
{

  private Block block;
  private Vector3 initialPosition;
  private Vector3 initialScale;

  /// <summary>
  /// initialColor is captured from the first Show call only, and Restore repaints with it.
  /// </summary>
  private bool colorInit;
  private Color initialColor;

  public bool fallen = false;

  private Rigidbody rb;

  private LevelStage stage;


  private Tweener scaleTween;
  private Tweener restoreTween;

  private Tweener[] trailTweeners;
  private TrailRenderer[] trailRenderers;

  public Color Color { get; private set; }
  public bool Collected { get; private set; } = false;

  /// <summary>
  /// When set, CanBeCollected ignores whether the colors match.
  /// </summary>
  public bool dontCheckColor = false;

  private bool initialized = false;

  [SerializeField]
  private bool isForSkin = false;

  /// <summary>
  /// When set, Restore parks the object 200 units higher and deactivates it instead of resetting
  /// it.
  /// </summary>
  public bool canNotRestore = false;

  private string skinId;


  public Vector3 InitialPosition
  {
    get { return initialPosition; }
  }

  public void SetTrailActive(bool active)
  {
    trailRenderers = GetComponentsInChildren<TrailRenderer>();
    for (int i = 0; i < trailRenderers.Length; i++)
    {
      trailRenderers[i].enabled = active;
    }
  }

  private void OnSkinChanged(Events.Skins.SkinChanged data)
  {
    // A block skin change rebuilds the block under the same parent and reapplies the current
    // logical Color to the new renderer.
    if (data.type == "block")
    {
      skinId = SkinsManager.instance.GetCurrentSkin("block").GetId();
      block = GetComponentInChildren<Block>();
      Transform parent = block.transform.parent;
      DGameObject.DestroySafe(block.gameObject);
      GameObject blockGo = Instantiate(SkinsManager.instance.GetCurrentSkin("block").GetPrefab(), parent);
      block = blockGo.GetComponent<Block>();
      SetColor(Color);

      if (isForSkin)
        SetBlocksForSkin();
    }
    if (data.type == "color")
    {
      if (isForSkin)
      {
        Color = data.skin.GetPrefab().GetComponent<MeshRenderer>().sharedMaterial.color;
        SetColor(Color);
      }
    }
  }

  void Start()
  {
    EventManager.instance.AddListener<Events.Skins.SkinChanged>(this, OnSkinChanged);
    EventManager.instance.AddListener<Events.Progression.Start>(this, OnPlay);

    rb = GetComponent<Rigidbody>();

    if (isForSkin)
    {
      Color = SkinsManager.instance.GetCurrentSkin("color").GetPrefab().GetComponent<MeshRenderer>().sharedMaterial.color;
      block = GetComponentInChildren<Block>();
      Transform parent = block.transform.parent;
      DGameObject.DestroySafe(block.gameObject);
      GameObject blockGo = Instantiate(SkinsManager.instance.GetCurrentSkin("block").GetPrefab(), parent);
      block = blockGo.GetComponent<Block>();
      SetColor(Color);

      if (isForSkin)
        SetBlocksForSkin();
    }
  }

  void Update()
  {
    // Uncollected blocks that drop below y = -12 are deactivated; skin displays are exempt.
    if (!Collected && (transform.position.y < -12f) && !isForSkin)
      gameObject.SetActive(false);
  }

  private void SetBlocksForSkin()
  {

    foreach (Collider col in block.GetComponentsInChildren<Collider>())
    {
      col.enabled = false;
    }

    // Stacks display copies vertically, e.g. sibling index 2, bounds height 1 and scale 0.5 give y
    // = 2 × 1.05 × 0.5 = 1.05.
    float d = transform.GetSiblingIndex() * (DMath.GetBounds(this.gameObject, false).size.y + 0.05f) * transform.localScale.y;

    Vector3 p = transform.localPosition;
    p.y = d;
    transform.localPosition = p;
  }

  public void SetSkin()
  {
    Color = SkinsManager.instance.GetCurrentSkin("color").GetPrefab().GetComponent<MeshRenderer>().sharedMaterial.color;
    block = GetComponentInChildren<Block>();
    Transform parent = block.transform.parent;
    DGameObject.DestroySafe(block.gameObject);
    GameObject blockGo = Instantiate(SkinsManager.instance.GetCurrentSkin("block").GetPrefab(), parent);
    block = blockGo.GetComponent<Block>();
    SetColor(Color);
  }

  private void OnPlay()
  {
    // Skips blocks already set up by Init; for the rest it only finds the block, disables its
    // physics collider and sizes the trail tweener array.
    if (initialized)
      return;

    rb = GetComponent<Rigidbody>();

    if (!block)
      block = GetComponentInChildren<Block>();

    block.physicsCollider.enabled = false;

    trailRenderers = GetComponentsInChildren<TrailRenderer>();
    trailTweeners = new Tweener[trailRenderers.Length];
  }

  public void Init(LevelStage stage)
  {
    block = GetComponentInChildren<Block>();

    // Bonus levels keep the block that is already in the prefab instead of the current block skin.
    if (!LevelManager.instance.IsBonusLevel())
    {
      Transform parent = block.transform.parent;
      Destroy(block.gameObject);
      GameObject blockGo = Instantiate(SkinsManager.instance.GetCurrentSkin("block").GetPrefab(), parent);
      block = blockGo.GetComponent<Block>();
    }

    initialized = true;
    initialPosition = transform.position;
    initialScale = transform.localScale;
    // Hidden at zero scale until Show tweens it back to initialScale.
    transform.localScale = Vector3.zero;

    fallen = false;

    rb = GetComponent<Rigidbody>();
    this.stage = stage;

    block.physicsCollider.enabled = false;

    trailRenderers = GetComponentsInChildren<TrailRenderer>();
    trailTweeners = new Tweener[trailRenderers.Length];

    // Subscribed here, so only blocks that went through Init follow player color swaps.
    EventManager.instance.AddListener<Events.Game.PlayerColorChange>(this, OnPlayerColorChanged);
  }

  private void OnPlayerColorChanged(Events.Game.PlayerColorChange data)
  {
    // Swaps assignments: when the player changes from red to blue, blue blocks become red and red
    // blocks become blue, since the new color replaces the player's.
    if (data.newColor == this.Color)
    {
      SetColor(data.oldColor);
    }
    else if (data.oldColor == this.Color)
    {
      SetColor(data.newColor);
    }
  }

  public void Show(Color color)
  {
    if (!colorInit)
    {
      colorInit = true;
      initialColor = color;
    }

    SetColor(color);
    scaleTween = transform.DOScale(initialScale, 0.25f);
  }

  public void Show(Color color, Color overrideColor)
  {
    if (!colorInit)
    {
      colorInit = true;
      initialColor = color;
    }

    SetColor(color, overrideColor);
    scaleTween = transform.DOScale(initialScale, 0.25f);
  }

  public void SetCollected(Color color)
  {
    // Finishing pending restore and grow tweens first keeps them from rescaling or repositioning a
    // block that is now carried.
    restoreTween?.Complete();
    scaleTween?.Complete();

    block.trigger.enabled = false;
    fallen = false;
    if (rb == null)
      rb = GetComponent<Rigidbody>();
    rb.isKinematic = true;

    // The material is swapped only when the color actually changes; the trails take the new color
    // in every case.
    if (color != Color)
      SetColor(color);
    Collected = true;

    TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();
    for (int i = 0; i < trails.Length; i++)
    {
      trails[i].startColor = color;
      trails[i].endColor = color;
    }
  }

  public void SetCollected(Color color, Color overrideColor)
  {
    restoreTween?.Complete();
    scaleTween?.Complete();

    block.trigger.enabled = false;
    fallen = false;
    rb.isKinematic = true;

    if (color != Color)
      SetColor(Color, overrideColor);
    Collected = true;

    TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();
    for (int i = 0; i < trails.Length; i++)
    {
      trails[i].startColor = overrideColor;
      trails[i].endColor = overrideColor;
    }
  }

  /// <summary>
  /// Makes every trail fully opaque, waits for the given duration, then fades each trail's alpha to
  /// zero over 0.5 s; completing or killing the fade disables the trail.
  /// </summary>
  public IEnumerator ShowTrail(float duration)
  {

    for (int i = 0; i < trailRenderers.Length; i++)
    {
      TrailRenderer trail = trailRenderers[i];
      trail.enabled = true;
      Color color = trail.startColor;
      color.a = 1f;
      trail.startColor = color;
      trail.endColor = color;
    }

    yield return new WaitForSeconds(duration);

    for (int i = 0; i < trailRenderers.Length; i++)
    {

      float alpha = 1f;
      TrailRenderer trail = trailRenderers[i];
      trailTweeners[i] = DOTween.To(() => alpha, (float x) => alpha = x, 0f, 0.5f)
        .OnUpdate(() =>
        {
          Color color = trail.startColor;
          color.a = alpha;
          trail.startColor = color;
          trail.endColor = color;

        }).OnComplete(() => trail.enabled = false).OnKill(() => trail.enabled = false);
    }
  }

  public void Restore(LevelStage stage)
  {

    if (canNotRestore)
    {
      transform.SetParent(stage.transform, false);
      transform.position += 200f * Vector3.up;
      gameObject.SetActive(false);
      return;
    }

    // Stops coroutines started on this component, then completes each fade so its trail ends
    // disabled.
    StopAllCoroutines();

    for (int i = 0; i < trailTweeners.Length; i++)
    {
      trailTweeners[i].Complete();
      trailRenderers[i].enabled = false;
    }

    restoreTween?.Kill();
    // A 0.05 s shrink runs first; the reset only happens once it completes, and killing a previous
    // restoreTween avoids two competing resets.
    restoreTween = transform.DOScale(0f, 0.05f).SetEase(Ease.InBack).OnComplete(() =>
    {

      block.physicsCollider.enabled = false;

      // A block that belongs to a different stage from the one being restored goes back under its
      // own stage inactive instead of reappearing here.
      if (this.stage != stage)
      {

        transform.SetParent(this.stage.transform, true);
        gameObject.SetActive(false);
        return;
      }

      rb.isKinematic = true;

      transform.SetParent(stage.collectiblesParent.transform, true);
      transform.position = initialPosition;
      transform.rotation = Quaternion.identity;
      transform.localScale = Vector3.zero;

      scaleTween?.Kill();
      scaleTween = transform.DOScale(initialScale, 0.25f);

      fallen = false;
      SetColor(initialColor);
      block.trigger.enabled = true;
      Collected = false;
    });
  }

  public bool CanBeCollected(Color color)
  {
    // Collectable when not already carried and either fallen, matching the given color, or flagged
    // to skip the color check.
    return (!Collected && (fallen || Color == color || dontCheckColor));
  }

  public void SetFallen()
  {
    block.physicsCollider.enabled = true;
    block.trigger.enabled = true;
    fallen = true;
    // Gray marks a fallen block, which any color may pick up.
    SetColor(CharacterColorManager.GRAY);
    Collected = false;
  }

  private void SetColor(Color color)
  {
    Color = color;
    // sharedMaterials hands back an array copy, so the edited array must be assigned back for the
    // change to show.
    Material[] materials = block.colorable.MeshRenderer.sharedMaterials;
    materials[block.colorable.MaterialIndex] = SkinsMaterialManager.instance.GetMaterial(skinId, color);
    block.colorable.MeshRenderer.sharedMaterials = materials;
  }

  /// <summary>
  /// Keeps the logical Color used for matching but renders overrideColor, so how the block looks
  /// can differ from what it matches.
  /// </summary>
  private void SetColor(Color color, Color overrideColor)
  {
    Color = color;
    Material[] materials = block.colorable.MeshRenderer.sharedMaterials;
    materials[block.colorable.MaterialIndex] = SkinsMaterialManager.instance.GetMaterial(skinId, overrideColor);
    block.colorable.MeshRenderer.sharedMaterials = materials;
  }
}
