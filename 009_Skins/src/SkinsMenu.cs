/*
 * Builds the skins menu once from SkinsManager's packs: one tab per pack when there are two or
 * more, and per pack a run of pages of nine preview elements, each holding the skin's prefab
 * rotated and scaled to fit a reference slot. Showing resets the pages manager and, if the config
 * asks, slides the panel up; hiding ends any skin preview and slides it down. The back button is
 * ignored while a purchase is in progress.
 */
using DG.Tweening;
using UnityEngine;

public class SkinsMenu : UiElement {
    public static SkinsMenu instance;

    public const int SKINS_PER_PAGE = 9;
    /// <summary>
    /// Slide length in seconds; SetUpdate(true) runs the tween on unscaled time, so it plays even
    /// when Time.timeScale is 0.
    /// </summary>
    public const float APPEAR_DURATION = 0.25f;

    // Editor
    [SerializeField]
    private GameObject tabButton;
    [SerializeField]
    private GameObject skinPack;
    [SerializeField]
    private GameObject skinPage;
    [SerializeField]
    private GameObject skinPageElement;

    private Transform tabsStroke;
    private bool populated;

    private void Awake() {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    // Events

    public override void OnShow() {
        // Reset
        GetComponentInChildren<SkinsMenuPagesManager>(true).OnOpen();

        // Animation
        if (SkinsManager.instance.SkinsMenuHasAppearAnimation()) {
            PlayAppearAnimation();
        }

        // Send page view
        Journey.Send("SkinsMenu");
    }

    /// <summary>
    /// Sends SkinPreviewEnd with a null event object whether or not a preview is active.
    /// </summary>
    public override void OnHide() {
        // If still, stop previewing skin
        EventManager.instance.Call<Events.Skins.SkinPreviewEnd>(null);

        if (SkinsManager.instance.SkinsMenuHasAppearAnimation()) {
            PlayDisappearAnimation();
        }
    }

    // Linked

    public void OnBackButtonPressed() {
        UiManagerBase.main.Invoke("HideSkinsMenu");
    }

    public void OnNextPageButtonPressed() {
        SkinsMenuPagesManager.instance.SetNextPage();
    }

    public void OnPreviousPageButtonPressed() {
        SkinsMenuPagesManager.instance.SetPreviousPage();
    }

    public override bool HandleBackButton() {
        var skinsPagesManager = transform.Find("Panel/PageIndicator").GetComponent<SkinsMenuPagesManager>();
        if (!skinsPagesManager.IsBuyInProgress()) {
            AudioManager.Sfx.Play("click");
            UiManagerBase.main.Invoke("HideSkinsMenu");
        }

        // Returns true either way, so the back press is consumed even while a purchase keeps the
        // menu open.
        return true;
    }

    // Population

    public void Populate() {
        if (this.populated) return;

        PopulateInternal();
        this.populated = true;
    }

    private void PopulateInternal() {
        var packCount = SkinsManager.instance.GetSkinPackCount();

        // Tabs
        var tabsRoot = transform.Find("Panel/Tabs/Buttons");

        // Save stroke reference
        for (var i = 0; i < tabsRoot.childCount; i++) {
            // The first child with no tab button component is taken as the stroke; Tabs/Buttons
            // must contain one for the SetParent calls below.
            if (tabsRoot.GetChild(i).GetComponent<SkinsMenuTabButton>() == null) {
                this.tabsStroke = tabsRoot.GetChild(i);
                break;
            }
        }

        // Set as orphan
        this.tabsStroke.SetParent(null, false);

        // Cleanup
        DestroyChildren(tabsRoot);

        // Show no-tab decoration if only one pack
        transform.Find("Panel/NoTabDecoration").gameObject.SetActive(packCount < 2);

        // Instantiate tabs
        if (packCount < 2) {
            // With zero or one pack the whole tab bar is hidden and NoTabDecoration shown instead.
            tabsRoot.parent.gameObject.SetActive(false);
        } else {
            for (var i = 0; i < packCount; i++) {
                var packId = SkinsManager.instance.GetSkinPackId(i);
                var buttonInstance = GameObject.Instantiate(this.tabButton, tabsRoot);
                buttonInstance.GetComponent<SkinsMenuTabButton>().OnCreate(packId, i);
                // Moving each new button to index 0 lists the tabs in reverse pack order; the
                // stroke, re-added afterwards, ends up as the last child.
                buttonInstance.transform.SetSiblingIndex(0);
            }
        }

        // Restore stroke
        this.tabsStroke.SetParent(tabsRoot, false);

        // Show menu
        Transform parent = transform.Find("Panel/Skins");
        {
            DestroyChildren(parent);
        }

        // Bounds of the placeholder model in the first element built, measured once and used as
        // the fit target for every preview in every pack.
        Bounds? parentBounds = null;
        for (var i = 0; i < packCount; i++) {
            var packId = SkinsManager.instance.GetSkinPackId(i);

            // Create a new skin pack
            var packInstance = GameObject.Instantiate(this.skinPack, parent);
            packInstance.name = packId;

            // Calculate page count
            var pageCount = SkinsManager.instance.GetSkinCount(packId) / SKINS_PER_PAGE;
            // Integer division: 20 skins give 20 / 9 = 2 pages, and only the first 18 skins get
            // elements.
            for (var j = 0; j < pageCount; j++) {
                // Create a new page
                var pageInstance = GameObject.Instantiate(this.skinPage, packInstance.transform.Find("Content"));
                pageInstance.name = (j + 1).ToString();

                // Create page elements
                for (var k = 0; k < SKINS_PER_PAGE; k++) {
                    var index = k;
                    var skinInstance = GameObject.Instantiate(this.skinPageElement, pageInstance.transform);

                    // Example: second page (j = 1), slot 4 reads skin 1 * 9 + 4 = 13.
                    var skin = SkinsManager.instance.GetSkin(packId, (j * SKINS_PER_PAGE) + index);
                    skinInstance.name = skin.GetId();
                    skinInstance.GetComponent<SkinsMenuPageElement>().Init(packId, skin.GetId(), SkinsManager.instance.GetSkinPackMenuElementAnimation(packId));

                    // Cache parent bounds (only the first time)
                    if (parentBounds == null) {
                        parentBounds = Utils.DMath.GetBounds(skinInstance.transform.Find("Skin").GetChild(0).gameObject, true);
                    }

                    // Add 3D skin
                    Bounds skinBounds = Utils.DMath.GetBounds(skin.GetPrefab(), true);
                    // Zero-size bounds mark the empty skin, which shows the None marker instead of
                    // an instance.
                    if (skinBounds.size.magnitude == 0) {
                        // Empty skin
                        skinInstance.transform.Find("Skin/None").gameObject.SetActive(true);
                    } else {
                        // Real skin
                        var skinPrefab = GameObject.Instantiate(skin.GetPrefab(), skinInstance.transform.Find("Skin"));
                        Utils.DGameObject.SetLayer(skinPrefab, "UI", true);
                        // Rotate first, then re-measure, so the fit scale and recentering use the
                        // rotated bounds.
                        skinPrefab.transform.localEulerAngles = SkinsManager.instance.GetSkinPackMenuRotation(packId);
                        skinBounds = Utils.DMath.GetBounds(skinPrefab, true);
                        skinPrefab.transform.localScale *= Utils.DMath.GetFitScaleMultiplier(skinBounds, parentBounds.Value);
                        skinPrefab.transform.position = Utils.DMath.GetCenteredPosition(skinPrefab, skinPrefab.transform.parent.position);
                    }
                }
            }
        }

        // Init pages
        transform.Find("Panel/PageIndicator").GetComponent<SkinsMenuPagesManager>().Init();
    }

    private void DestroyChildren(Transform target) {
        // Destroy only takes effect at frame end, so each child is detached first; otherwise
        // childCount would not drop and the loop would never end.
        while (target.childCount > 0) {
            Transform child = target.GetChild(0);
            child.SetParent(null);
            GameObject.Destroy(child.gameObject);
        }
    }

    // Animation

    private void PlayAppearAnimation() {
        PlayPanelAnimation(true);
    }

    private void PlayDisappearAnimation() {
        PlayPanelAnimation(false);
    }

    private void PlayPanelAnimation(bool appear) {
        var panel = transform.Find("Panel").GetComponent<RectTransform>();

        // Kills any running slide on the panel so a quick show then hide doesn't leave two tweens
        // driving the position.
        panel.DOKill();

        var panelHeight = panel.rect.height;
        // Appear slides from one panel height below up to 0, disappear from 0 down. Example:
        // height 800 appears from y = -800 to 0 over 0.25 s; x is kept.
        var inTargetY = appear ? -panelHeight : 0;
        var outTargetY = appear ? 0 : -panelHeight;
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, inTargetY);
        panel.DOAnchorPosY(outTargetY, APPEAR_DURATION).SetEase(Ease.OutQuad).SetUpdate(true);
    }
}
