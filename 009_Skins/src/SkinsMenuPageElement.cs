/*
 * Drives one tile in the skins menu. Init supplies the pack and skin id, and Start uses them to
 * look up child objects, the skin and challenge from SkinsManager, wires the button click, and may
 * start a looping sway. Each frame, Update polls the manager to see whether this skin is current
 * or locked. It then toggles the check mark, the new-skin badge, the ad badge and the lock
 * overlay, fades the selection glow and outline, and spins the model. Tweens use SetUpdate(true),
 * so Time.timeScale does not slow them.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SkinsMenuPageElement : MonoBehaviour
{
    /// <summary>
    /// Used when Init is never called, or until it is.
    /// </summary>
    private SkinAnimation skinAnimation = SkinAnimation.ROTATE;

    private const float BALL_ROTATION_SPEED_UNLOCKED = 60.0f;
    /// <summary>
    /// Equal to the unlocked speed, so locked and unlocked tiles spin at the same rate.
    /// </summary>
    private const float BALL_ROTATION_SPEED_LOCKED = 60.0f;
    /// <summary>
    /// Alpha units per second: a full fade from 0 to 1 takes 0.25 s.
    /// </summary>
    private const float SELECTION_GLOW_ALPHA_CHANGE_SPEED = 4.0f;
    private static readonly Color SELECTED_OUTLINE_COLOR = new Color(113 / 255F, 251 / 255F, 249 / 255F);
    private static readonly Color UNSELECTED_OUTLINE_COLOR = new Color(1, 185 / 255F, 48 / 255F);
    private const float OUTLINE_FADE_DURATION = 0.15f;

    private string type;
    private string id;
    private GameObject item;
    private GameObject checkMark;
    private GameObject notification;
    private GameObject ad;
    private GameObject lockOverlay;
    private CanvasGroup canvasGroup;
    private CanvasGroup selectionGlow;
    private SkinChallenge challenge;
    private UnlockableSkin skin;
    private Image outline;
    /// <summary>
    /// Kept so Update can tell whether a fade toward the target is already running and not restart
    /// it every frame.
    /// </summary>
    private Tween outlineFadeIn;
    private Tween outlineFadeOut;

    public enum SkinAnimation
    {
        NONE,
        ROTATE,
        SWAY
    }

    /// <summary>
    /// Must run before Start, which needs type and id for its lookups.
    /// </summary>
    public void Init(string pack, string id, SkinAnimation animation)
    {
        this.type = pack;
        this.id = id;
        this.skinAnimation = animation;
    }

    private void Start()
    {
        item = transform.Find("Skin").gameObject;
        skin = SkinsManager.instance.FindSkin(type, id);

        GetComponent<Button>().onClick.AddListener(OnClicked);

        checkMark = transform.Find("CheckMark").gameObject;
        checkMark.SetActive(false);

        notification = transform.Find("Notification").gameObject;
        notification.SetActive(false);

        // The Ad child is optional; a null ad makes Update skip all ad badge logic.
        if (transform.Find("Ad"))
        {
            ad = transform.Find("Ad").gameObject;
            ad.SetActive(false);
        }
        else
        {
            ad = null;
        }

        canvasGroup = GetComponent<CanvasGroup>();

        selectionGlow = transform.Find("Button/SelectionGlow").GetComponent<CanvasGroup>();
        selectionGlow.alpha = 0.0f;

        challenge = SkinsManager.instance.FindChallenge(type, id);

        lockOverlay = transform.Find("LockOverlay").gameObject;

        outline = transform.Find("Button/Outline").GetComponent<Image>();
        outline.color = UNSELECTED_OUTLINE_COLOR;

        UpdateMaterials();

        if (this.skinAnimation == SkinAnimation.SWAY)
        {
            // The model is first turned back by half the angle and then swung forward by the full
            // angle. This gives a swing from -15° to +15° around its start yaw, 3 s each way,
            // repeating forever.
            float totalAngle = 30.0f;
            Vector3 localEuler = this.item.transform.localEulerAngles;
            localEuler.y -= totalAngle / 2.0f;
            this.item.transform.localEulerAngles = localEuler;
            this.item.transform.DOLocalRotate(new Vector3(0, totalAngle, 0), 3.0f, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad).SetUpdate(true);
        }
    }

    private void Update()
    {
        // Checked every frame, so a selection made from any tile updates all tiles.
        bool active = SkinsManager.instance.GetCurrentSkin(type).GetId().Equals(id);

        if (!checkMark.activeSelf && active)
        {
            checkMark.SetActive(true);
            checkMark.GetComponent<AnimatedUiElement>().Appear(false);
        }
        else if (checkMark.activeSelf && !active)
        {
            checkMark.SetActive(false);
        }

        bool locked = skin.IsLocked();
        bool hasBeenSelectedOnce = skin.HasBeenSelectedOnce();

        // The badge marks a skin that is unlocked but has never been selected.
        if (!locked && !hasBeenSelectedOnce && !notification.activeSelf)
        {
            notification.SetActive(true);
            notification.GetComponent<AnimatedUiElement>().Appear(false);
        }
        else if ((locked || hasBeenSelectedOnce) && notification.activeSelf)
        {
            notification.SetActive(false);
        }

        bool hasAd = (null != ad);
        if (locked && hasAd && !ad.activeSelf)
        {
            ad.SetActive(true);
        }
        else if (!locked && hasAd && ad.activeSelf)
        {
            ad.SetActive(false);
        }

        // Repeated each frame so an unlock while the menu is open removes the overlay at once.
        UpdateMaterials();

        if (active && selectionGlow.alpha < 1.0f)
        {
            // At 60 fps the step is 1/60 × 4 ≈ 0.067, and Min clamps the last step so alpha ends
            // at exactly 1.
            selectionGlow.alpha += GameTime.UnscaledDeltaTime * SELECTION_GLOW_ALPHA_CHANGE_SPEED;
            selectionGlow.alpha = Mathf.Min(selectionGlow.alpha, 1.0f);
        }
        else if (!active && selectionGlow.alpha > 0.0f)
        {
            selectionGlow.alpha -= GameTime.UnscaledDeltaTime * SELECTION_GLOW_ALPHA_CHANGE_SPEED;
            selectionGlow.alpha = Mathf.Max(selectionGlow.alpha, 0.0f);
        }

        if (active && outline.color != SELECTED_OUTLINE_COLOR && (null == outlineFadeIn || !outlineFadeIn.IsActive()))
        {
            // DOKill stops any opposite fade still running so two colour tweens never fight over
            // the outline.
            outline.DOKill();
            outlineFadeIn = outline.DOColor(SELECTED_OUTLINE_COLOR, OUTLINE_FADE_DURATION).SetEase(Ease.Linear).SetUpdate(true);
        }
        else if (!active && outline.color != UNSELECTED_OUTLINE_COLOR && (null == outlineFadeOut || !outlineFadeOut.IsActive()))
        {
            outline.DOKill();
            outlineFadeOut = outline.DOColor(UNSELECTED_OUTLINE_COLOR, OUTLINE_FADE_DURATION).SetEase(Ease.Linear).SetUpdate(true);
        }

        if (this.skinAnimation == SkinAnimation.ROTATE)
        {
            item.transform.Rotate(0, (locked ? BALL_ROTATION_SPEED_LOCKED : BALL_ROTATION_SPEED_UNLOCKED) * GameTime.UnscaledDeltaTime, 0.0f);
        }
    }

    public string GetId()
    {
        return id;
    }

    public string GetSkinType()
    {
        return type;
    }

    /// <summary>
    /// Acts only when the lock state differs from the overlay. A locked tile is dimmed to half
    /// alpha, and unlocking restores full alpha.
    /// </summary>
    private void UpdateMaterials()
    {
        bool locked = skin.IsLocked();

        if (locked && !lockOverlay.activeSelf)
        {
            lockOverlay.SetActive(true);
            canvasGroup.alpha = 0.5f;
        }
        else if (!locked && lockOverlay.activeSelf)
        {
            lockOverlay.SetActive(false);
            canvasGroup.alpha = 1.0f;
        }
    }

    private void OnClicked()
    {
        if (skin.IsLocked())
        {
            return;
        }

        // A click on another skin selects it and refreshes the tabs. A click on the skin already
        // current closes the menu through a call by method name.
        if (!SkinsManager.instance.GetCurrentSkin(type).GetId().Equals(id))
        {
            SkinsManager.instance.SetCurrentSkin(type, id);
            SkinsMenuPagesManager.instance.UpdateTabs(false);
        } else
        {
            UiManagerBase.main.Invoke("HideSkinsMenu");
        }
    }
}
