/*
 * Drives a paged skin-shop menu, where this object's children are page-indicator dots and sibling
 * objects hold each pack's skin pages ("Skins/<pack>/Content"), the buy and ad buttons, the
 * chest-room panel and the tab buttons. currentSkinType picks which pack subtree every lookup
 * reads, and buyInProgress locks buying, ads and navigation while a purchase plays out. Start or
 * OnOpen runs InitFirstTime once, which calls SetSkinType to rebuild the dots and order the tabs,
 * and then OnPageChange to recolor the dots and refresh the buttons. Scroll-snap page events also
 * land in OnPageChange. OnBuyButtonPressed spends gems and picks a random run of locked skins,
 * then AnimateBuy highlights them, unlocks the last one and clears the busy flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Events;
using Events.Localization;
using Events.Progression;
using Events.Skins;
using Events.UI;
using Singleton;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Utils;
using Graphic = UnityEngine.UI.Graphic;
using TMP_Text = TMPro.TMP_Text;

public class SkinsMenuPagesManager : MonoBehaviour
{
    /// <summary>
    /// Set by Init through Singleton.SetInstance, or found by scene path in
    /// GetNextBuyableSkinPageIndex when still null; tab buttons reach the manager through it.
    /// </summary>
    public static SkinsMenuPagesManager instance;

    /// <summary>
    /// SetSkinType instantiates one copy per page as a child of this transform, so child i is the
    /// dot for page i in OnPageChange.
    /// </summary>
    [SerializeField]
    private GameObject pageIndicatorCirclePrefab;

    /// <summary>
    /// Pack id naming the child of "Skins" that page, button and indicator lookups resolve against.
    /// </summary>
    private string currentSkinType;
    /// <summary>
    /// True from a successful buy press until AnimateBuy finishes; while set, further buy and ad
    /// presses return immediately.
    /// </summary>
    private bool buyInProgress;

    /// <summary>
    /// Looked up and cached by UpdateButtons; UpdateBuyInProgress and the ad reward callback use
    /// these cached references.
    /// </summary>
    private GameObject buyButton;
    private GameObject adButton;

    private bool initialized;
    /// <summary>
    /// Registers this object as the static instance that SkinsMenuTabButton.OnClick calls into.
    /// </summary>
    public void Init()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Start()
    {
        InitFirstTime();
    }

    private void InitFirstTime()
    {
        // Start and OnOpen both call this, so the flag keeps the setup to the first call.
        if (initialized)
        {
            return;
        }

        var skinsParent = transform.parent.Find("Skins");
        // Every pack root's scroll snap reports page changes to OnPageChange(int), including packs
        // that are not currently shown.
        for (var i = 0; i < skinsParent.childCount; i++)
        {
            var skinsRoot = skinsParent.GetChild(i);
            var hss = skinsRoot.GetComponent<HorizontalScrollSnap>();
            hss.OnSelectionPageChangedEvent.AddListener(OnPageChange);
        }

        buyInProgress = false;


        var childCount = transform.childCount;
        // childCount is captured before the loop because each SetParent(null) removes a child at
        // once; with 3 dots the loop runs 3 times, each time taking the new child 0.
        for (var i = 0; i < childCount; i++)
        {
            var child = transform.GetChild(0).gameObject;
            child.transform.SetParent(null); // Set to null so we get the number 0 on the first index after destroying the second.
            Destroy(child);
        }

        // Starts on the pack at index 0, which builds its indicators and orders the tabs.
        SetSkinType(SkinsManager.instance.GetSkinPackId(0));

        // Disables the tab layout one fixed update later.
        StartCoroutine(DisableTabsLayout());

        // Passing true sets the dot colors directly instead of tweening them on first show.
        OnPageChange(true);

        UpdateTabs(true);

        initialized = true;
    }

    /// <summary>
    /// Waits one fixed update so the HorizontalLayoutGroup has placed the tabs once, then turns it
    /// off; after that, the sibling-index moves in SetSkinType change draw order without re-laying
    /// the tabs out.
    /// </summary>
    IEnumerator DisableTabsLayout()
    {
        yield return new WaitForFixedUpdate();

        transform.parent.GetComponentInChildren<SkinsMenuTabButton>().transform.parent.
            GetComponent<HorizontalLayoutGroup>().enabled = false;
    }

    public void OnOpen()
    {
        InitFirstTime();

        UpdateTabs(true);

        EventManager.instance.Call(new SkinPreviewStart(currentSkinType));

        // Kills any leftover appear animation on the skins of the page currently shown.
        ResetSkinsAnimation(transform.parent.Find("Skins").Find(currentSkinType).GetComponent<HorizontalScrollSnap>().CurrentPage);
    }

    public void SetPage(int pageIndex)
    {
        StartCoroutine(SetPageInternal(pageIndex));
        // Only page 0 gets the staggered appear animation here.
        if (pageIndex == 0)
        {
            StartCoroutine(MakeSkinsAppearAnimated(pageIndex));
        }
    }

    /// <summary>
    /// The index argument is ignored; the page is always read back from the current pack's scroll
    /// snap.
    /// </summary>
    public void OnPageChange(int index)
    {
        OnPageChange(false);
    }

    public void OnBuyButtonPressed()
    {
        // The price is per page, not per skin, so every locked skin on a page costs the same.
        var amountSpent = SkinsManager.instance.GetSkinPrice(currentSkinType, GetPageIndex());
        // Unaffordable or overlapping presses return before anything is spent.
        if (amountSpent > InventoryManager.instance.GetGemCount() || buyInProgress)
        {
            return;
        }

        // Locks the menu before spending, so back, preview and further buys are blocked for the
        // whole animation.
        UpdateBuyInProgress(true);

        EventManager.instance.Call(new SpendItem(BasicItems.GEM, amountSpent));
        Analytics.SendSpendGems(amountSpent, Analytics.GemSink.SKIN);
        Journey.Send("BuySkin");

        UpdateTabs();

        var page = transform.parent.Find("Skins").Find(currentSkinType).
            Find("Content").GetChild(GetPageIndex());
        var locked = new List<SkinsMenuPageElement>();
        // Get number of locked skins.
        for (var i = 0; i < page.childCount; i++)
        {
            var id = page.GetChild(i).GetComponent<SkinsMenuPageElement>().GetId();
            if (SkinsManager.instance.FindSkin(currentSkinType, id).IsLocked())
            {
                locked.Add(page.GetChild(i).GetComponent<SkinsMenuPageElement>());
            }
        }

        var targets = new List<SkinsMenuPageElement>();
        // Length of the highlight sequence; only the last target is actually unlocked. With a
        // single locked skin the sequence is just that skin, so the animation goes straight to it.
        var targetCount = 8;
        if (locked.Count == 1)
        {
            targetCount = 1;
        }
        for (var i = 0; i < targetCount; i++)
        {
            SkinsMenuPageElement target;
            // Rerolls until the pick differs from the previous one whenever more than one skin is
            // locked; with locked skins A and B the sequence must alternate, as in A, B, A, B.
            do
            {
                target = locked.Random();
            } while (locked.Count > 1 && i > 0 && targets[i - 1] == target);
            targets.Add(target);
        }

        StartCoroutine(AnimateBuy(targets));
    }

    public bool IsBuyInProgress()
    {
        return buyInProgress;
    }

    public void OnAdButtonPressed()
    {
        if (buyInProgress)
        {
            return;
        }

        // The reward callback adds the ad gems, spawns 50 gem particles at the ad button and
        // refreshes the buttons, because the new gem total can make the current page affordable.
        AdManager.instance.ShowRewardedAd("skins-menu-extra-gems", () =>
        {
            EventManager.instance.Call(new AddItem(BasicItems.GEM, GetAdGems()));
            EventManager.instance.Call(new AddItemParticlesWorld(BasicItems.GEM, adButton.transform.position, 50));
            UpdateButtons(GetPageIndex());
            Analytics.SendEarnGems(GetAdGems(), Analytics.GemSource.AD);
        }, null);
    }

    /// <summary>
    /// When the static instance is still null, it is resolved from the fixed scene path
    /// Canvas/SkinsMenu/Panel/PageIndicator.
    /// </summary>
    private static int GetNextBuyableSkinPageIndex()
    {
        if (instance == null)
        {
            instance = GameObject.Find("Canvas").transform.Find("SkinsMenu").Find("Panel/PageIndicator").GetComponent<SkinsMenuPagesManager>();
        }
        return instance.GetNextBuyableSkinPageIndexInternal();
    }

    /// <summary>
    /// A null packId checks every pack. Pages are assumed to hold 9 skins, so skin j sits on page j
    /// / 9 (for example, skin 10 is on page 1). Chest pages are skipped, and the method returns
    /// true at the first locked skin whose page price fits the current gems.
    /// </summary>
    public bool IsAnySkinBuyable(string packId = null)
    {
        var packCount = SkinsManager.instance.GetSkinPackCount();
        for (var i = 0; i < packCount; i++)
        {
            var skinsPackId = SkinsManager.instance.GetSkinPackId(i);
            if (packId != null && skinsPackId != packId) continue;
            var skinCount = SkinsManager.instance.GetSkinCount(skinsPackId);
            for (var j = 0; j < skinCount; j++)
            {
                var pageIndex = j / 9;
                if (!IsPageBuyable(skinsPackId, pageIndex)) continue;

                var skin = SkinsManager.instance.GetSkin(skinsPackId, j);
                var cost = SkinsManager.instance.GetSkinPrice(skinsPackId, pageIndex);
                if (skin.IsLocked() && cost <= InventoryManager.instance.GetGemCount())
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Buyable means outside the chest range [index, index + count - 1]; with a chest index of 3
    /// and a count of 2, pages 3 and 4 are not buyable.
    /// </summary>
    bool IsPageBuyable(string packId, int pageIndex)
    {
        return pageIndex < GetChestSkinsPageIndex() || pageIndex > GetChestSkinsPageIndex() + GetChestSkinsPageCount() - 1;
    }

    public void SetNextPage()
    {
        StartCoroutine(SetPageInternal(GetPageIndex() + 1));
    }

    public void SetPreviousPage()
    {
        StartCoroutine(SetPageInternal(GetPageIndex() - 1));
    }

    public bool IsAnyChestSkinLocked()
    {
        var skinPackCount = SkinsManager.instance.GetSkinPackCount();
        for (var i = 0; i < skinPackCount; i++)
        {
            if (IsAnyChestSkinLocked(SkinsManager.instance.GetSkinPackId(i)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans the chest pages of one pack in the hierarchy. Chest page numbers beyond the pack's
    /// Content children are skipped, so a pack with fewer pages yields false.
    /// </summary>
    public bool IsAnyChestSkinLocked(string skinType)
    {
        var pageCount = MessageManager.instance.AskInt("ChestRoomSkinsPageCount");
        for (var i = 0; i < pageCount; i++)
        {
            var content = transform.parent.Find("Skins").
                Find(skinType).Find("Content");
            if (content.childCount <= GetChestSkinsPageIndex() + i)
            {
                continue;
            }

            var page = content.GetChild(GetChestSkinsPageIndex() + i);

            for (var j = 0; j < page.childCount; j++)
            {
                var id = page.GetChild(j).GetComponent<SkinsMenuPageElement>().GetId();
                if (SkinsManager.instance.FindSkin(skinType, id).IsLocked())
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null when no chest skin is locked, otherwise the id of one locked chest skin picked
    /// at random.
    /// </summary>
    public string GetRandomLockedChestSkin(string skinType)
    {
        if (IsAnyChestSkinLocked(skinType) == false)
        {
            return null;
        }

        var locked = new List<string>();
        var pageCount = MessageManager.instance.AskInt("ChestRoomSkinsPageCount");
        for (var i = 0; i < pageCount; i++)
        {
            // Pages past the end of Content are skipped, as IsAnyChestSkinLocked does.
            var content = transform.parent.Find("Skins").
                Find(skinType).Find("Content");
            if (content.childCount <= GetChestSkinsPageIndex() + i)
            {
                continue;
            }

            var page = content.GetChild(GetChestSkinsPageIndex() + i);
            for (var j = 0; j < page.childCount; j++)
            {
                var id = page.GetChild(j).GetComponent<SkinsMenuPageElement>().GetId();
                if (SkinsManager.instance.FindSkin(skinType, id).IsLocked())
                {
                    locked.Add(id);
                }
            }
        }

        if (locked.Count == 0)
        {
            return null;
        }

        return locked.Random();
    }

    /// <summary>
    /// The offset shifts from the configured progress page; an index past the last page returns
    /// false instead of failing in GetChild.
    /// </summary>
    public bool IsAnySpecialSkinLocked(string skinType, int pageIndexOffset)
    {
        var content = transform.parent.Find("Skins").
            Find(skinType).Find("Content");
        // The same page, offset included, as GetLockedSpecialSkins reads.
        var pageIndex = MessageManager.instance.AskInt("ProgressSkinsPageIndex") + pageIndexOffset;
        if (pageIndex >= content.childCount)
        {
            return false;
        }
        var page = content.GetChild(pageIndex);

        for (var i = 0; i < page.childCount; i++)
        {
            var id = page.GetChild(i).GetComponent<SkinsMenuPageElement>().GetId();
            if (SkinsManager.instance.FindSkin(skinType, id).IsLocked())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null rather than an empty list when nothing is locked. The guard also ensures the
    /// page index is in range before GetChild below.
    /// </summary>
    public List<string> GetLockedSpecialSkins(string skinType, int pageIndexOffset)
    {
        if (IsAnySpecialSkinLocked(skinType, pageIndexOffset) == false)
        {
            return null;
        }

        var pageIndex = MessageManager.instance.AskInt("ProgressSkinsPageIndex");
        var locked = new List<string>();

        var page = transform.parent.Find("Skins").
            Find(skinType).Find("Content").GetChild(pageIndex + pageIndexOffset);
        for (var j = 0; j < page.childCount; j++)
        {
            var id = page.GetChild(j).GetComponent<SkinsMenuPageElement>().GetId();
            if (SkinsManager.instance.FindSkin(skinType, id).IsLocked())
            {
                locked.Add(id);
            }
        }

        return locked;
    }

    /// <summary>
    /// Dot i corresponds to page i: the current dot turns white and the others blue. Colors tween
    /// unless the call is forced or the dots were just rebuilt by SetSkinType.
    /// </summary>
    void OnPageChange(bool force)
    {
        var pageIndex = GetPageIndex();

        // Change the page indicators.
        var childCount = transform.childCount;
        for (var i = 0; i < childCount; i++)
        {
            var duration = 0.15f;
            var endColor = (pageIndex == i) ? Color.white : new Color(0f, 0.58f, 0.89f);
            var group = transform.GetChild(i).GetComponent<CanvasGroup>();
            group.DOKill();
            if (force == false && newIndicators == false)
            {
                group.GetComponentInChildren<Image>().DOColor(endColor, duration);
            }
            else
            {
                group.GetComponentInChildren<Image>().color = endColor;
            }

        }

        // Only the first pass after a rebuild skips the tween.
        newIndicators = false;

        // Enable only the current page.
        var pages = transform.parent.Find("Skins").Find(currentSkinType).Find("Content");
        var pageCount = pages.childCount;
        for (var i = 0; i < pageCount; i++)
        {
            // Only the current page keeps its Image enabled.
            pages.GetChild(i).GetComponent<Image>().enabled = (i == pageIndex);
        }

        UpdateButtons(pageIndex);
    }

    /// <summary>
    /// Hides every skin on the page first, then reveals them one by one 0.06 s apart in real time,
    /// so 9 skins take about 0.54 s whatever the time scale.
    /// </summary>
    private IEnumerator MakeSkinsAppearAnimated(int pageIndex)
    {
        var page = transform.parent.Find("Skins").Find(currentSkinType).Find("Content").GetChild(pageIndex);
        for (var i = 0; i < page.childCount; i++)
        {
            page.GetChild(i).GetComponent<AnimatedUiElement>().SetInvisible(true);
        }

        for (var i = 0; i < page.childCount; i++)
        {
            page.GetChild(i).GetComponent<AnimatedUiElement>().Appear(true);
            yield return new WaitForSecondsRealtime(0.06f);
        }
    }

    void ResetSkinsAnimation(int pageIndex)
    {
        var page = transform.parent.Find("Skins").Find(currentSkinType).
            Find("Content").GetChild(pageIndex);

        for (var i = 0; i < page.childCount; i++)
        {
            page.GetChild(i).GetComponent<AnimatedUiElement>().KillAnimation();
        }
    }

    /// <summary>
    /// Rebuilds the button state for a page. The buy button is hidden when nothing on the page is
    /// locked. Otherwise it shows the page price, is interactable and colored only when gems &gt;=
    /// price (grayscale material when not), and is marked HIGH importance when affordable. Chest
    /// pages hide the buy and ad buttons and show the chest group instead.
    /// </summary>
    void UpdateButtons(int pageIndex)
    {
        buyButton = transform.parent.Find("Buttons").Find("BuyButton").gameObject;

        int lockedSkinCount = GetLockedSkinCount(pageIndex);
        if (lockedSkinCount == 0)
        {
            buyButton.SetActive(false);
        }
        else
        {
            buyButton.SetActive(true);
            buyButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
            var priceText = buyButton.transform.Find("Price").GetComponent<TMPro.TextMeshProUGUI>();
            var price = SkinsManager.instance.GetSkinPrice(currentSkinType, pageIndex);
            priceText.text = price.ToString();
            var canBuy = InventoryManager.instance.GetGemCount() >= price;
            buyButton.GetComponent<Button>().interactable = canBuy;
            foreach (var image in buyButton.GetComponentsInChildren<Image>())
            {
                image.material = canBuy ? defaultUiMaterial : grayscaleUiMaterial;
            }
            buyButton.GetComponent<AnimatedUiElement>().SetImportance(InventoryManager.instance.GetGemCount() >= price
                ? AnimatedUiElement.Importance.HIGH : AnimatedUiElement.Importance.NORMAL);
        }

        adButton = transform.parent.Find("Buttons").Find("AdButton").gameObject;
        adButton.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text = "+" + GetAdGems();
        // Same chest range as IsPageBuyable, inverted.
        var isChestSkin = pageIndex >= GetChestSkinsPageIndex() &&
                          pageIndex <= GetChestSkinsPageIndex() + GetChestSkinsPageCount() - 1;
        // The ad button needs both a non-chest page and ads enabled.
        adButton.gameObject.SetActive(!isChestSkin && AdManager.instance.AreAdsEnabled());

        if (buyButton.activeSelf && isChestSkin)
        {
            buyButton.SetActive(false);
        }

        var chestGroup = transform.parent.Find("ChestGroup");
        var chestGroupWasActive = chestGroup.gameObject.activeSelf;
        chestGroup.gameObject.SetActive(isChestSkin);
        if (isChestSkin)
        {
            var keys = chestGroup.Find("Keys");
            // Three key slots; slot i is lit when i < KeyCount, so a KeyCount of 2 lights slots 0
            // and 1 and leaves slot 2 inactive.
            for (var i = 0; i < 3; i++)
            {
                var current = keys.GetChild(i);
                var active = i < MessageManager.instance.AskInt("KeyCount");
                current.Find("Active").gameObject.SetActive(active);
                current.Find("Inactive").gameObject.SetActive(!active);
            }
        }

        // The wake-up animation plays only when the chest group goes from hidden to shown, not on
        // every refresh.
        if (chestGroupWasActive == false && chestGroup.gameObject.activeSelf)
        {
            WakeUpChestGroup();
        }

        var pageNavigationButtons = transform.parent.Find("PageNavigationButtons");
        var nextButton = pageNavigationButtons.Find("NextButton").gameObject;
        var prevButton = pageNavigationButtons.Find("PreviousButton").gameObject;
        // Navigation arrows hide at the first and last page.
        prevButton.SetActive((pageIndex > 0));
        nextButton.SetActive((pageIndex < GetPageCount() - 1));
    }

    void WakeUpChestGroup()
    {
        StartCoroutine(WakeUpChestGroupInternal());
    }

    /// <summary>
    /// Sets all three keys to transparent, then after 0.1 s reveals and animates each key with a
    /// further 0.1 s between them.
    /// </summary>
    IEnumerator WakeUpChestGroupInternal()
    {
        var chestGroup = transform.parent.Find("ChestGroup");
        chestGroup.Find("Text").GetComponent<AnimatedUiElement>().Appear(true);
        for (var i = 0; i < 3; i++)
        {
            chestGroup.Find("Keys").GetChild(i).GetComponent<CanvasGroup>().alpha = 0f;
        }
        yield return new WaitForSecondsRealtime(0.1f);
        for (var i = 0; i < 3; i++)
        {
            chestGroup.Find("Keys").GetChild(i).GetComponent<CanvasGroup>().alpha = 1f;
            chestGroup.Find("Keys").GetChild(i).GetComponent<AnimatedUiElement>().Appear(true);
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    private static int GetChestSkinsPageIndex()
    {
        return MessageManager.instance.AskInt("ChestRoomSkinsPageIndex");
    }

    private static int GetChestSkinsPageCount()
    {
        return MessageManager.instance.AskInt("ChestRoomSkinsPageCount");
    }

    /// <summary>
    /// Falls back to 100 gems when IAPs are disabled.
    /// </summary>
    private static int GetAdGems()
    {
        if (App.AreIapsEnabled())
        {
            return IapManager.instance.GetAdGems();
        }

        return 100;
    }

    /// <summary>
    /// Counts the skins on the page whose SkinsManager entry is locked; UpdateButtons hides the buy
    /// button on 0.
    /// </summary>
    private int GetLockedSkinCount(int pageIndex)
    {
        var page = transform.parent.Find("Skins").Find(currentSkinType)
            .Find("Content").GetChild(pageIndex);
        var skinCount = page.childCount;
        var lockedCount = 0;
        for (var i = 0; i < skinCount; i++)
        {
            var id = page.GetChild(i).GetComponent<SkinsMenuPageElement>().GetId();
            if (SkinsManager.instance.FindSkin(currentSkinType, id).IsLocked())
            {
                lockedCount++;
            }
        }

        return lockedCount;
    }

    /// <summary>
    /// Every target except the last gets a pulse: up to 1.1 scale over 0.18 s, then a scale-down
    /// that overlaps the next 0.024 s wait. Eight targets give 7 pulses of about 0.2 s each, plus
    /// 0.1 s. The last target gets the particle burst and is unlocked by setting its challenge
    /// progress to 1, and the busy flag clears 0.3 s later.
    /// </summary>
    IEnumerator AnimateBuy(List<SkinsMenuPageElement> targets)
    {
        var waitMultiplier = 1.2f;
        var selectedScale = 1.1f;
        for (var i = 0; i < targets.Count - 1; i++)
        {
            VibrationManager.Selection();
            targets[i].transform.DOScale(new Vector3(selectedScale, selectedScale, 1), 0.15f * waitMultiplier);
            yield return new WaitForSecondsRealtime(0.15f * waitMultiplier);
            targets[i].transform.DOScale(new Vector3(1f, 1f, 1), 0.07f * waitMultiplier);
            yield return new WaitForSecondsRealtime(0.02f * waitMultiplier);
        }

        if (targets.Count != 1)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }

        var last = targets[targets.Count - 1];

        // Set particles in the correct position.
        var particles = transform.parent.Find("Effects").Find("BuyEffect").GetComponent<ParticleSystem>();
        // Moves the effect to the skin's x and y but keeps its own z.
        particles.transform.position = new Vector3(last.transform.position.x, last.transform.position.y,
            particles.transform.position.z);

        particles.Emit(50);
        VibrationManager.Heavy();

        SkinsManager.instance.FindChallenge(last.GetSkinType(), last.GetId()).SetProgress(1);

        yield return new WaitForSecondsRealtime(0.3f);

        UpdateBuyInProgress(false);
    }

    private void UpdateBuyInProgress(bool value)
    {
        buyInProgress = value;
        // Back and preview buttons are disabled for as long as a buy is running.
        transform.parent.parent.Find("TopBar").Find("BackButton")
            .GetComponent<Button>().interactable = !buyInProgress;
        transform.parent.parent.Find("PreviewArea")
            .GetComponent<Button>().interactable = !buyInProgress;

        if (buyInProgress)
        {
            Ui.PlayDisappearAnimation(buyButton.transform);
            Ui.PlayDisappearAnimation(adButton.transform);
            buyButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
        else
        {
            // Refreshes the buttons before they reappear, so the new gem count and unlocked skin
            // are reflected.
            UpdateButtons(GetPageIndex());
            Ui.PlayAppearAnimation(buyButton.transform);
            Ui.PlayAppearAnimation(adButton.transform);
            buyButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        UpdateTabs();
    }

    /// <summary>
    /// The current page is owned by the pack's HorizontalScrollSnap, not stored here.
    /// </summary>
    int GetPageIndex()
    {
        var skinParent = transform.parent.Find("Skins").Find(currentSkinType);
        var scrollSnap = skinParent.GetComponent<HorizontalScrollSnap>();
        return scrollSnap.CurrentPage;
    }

    private int GetNextBuyableSkinPageIndexInternal()
    {
        return -1;
    }

    public void SetSkinType(string type)
    {
        // Pack roots and tab states are only toggled when the pack actually changes.
        bool doPageChange = currentSkinType != type;
        currentSkinType = type;

        var childCount = transform.childCount;
        for (var i = 0; i < childCount; i++)
        {
            var child = transform.GetChild(0).gameObject;
            child.transform.SetParent(null); // Set to null so we get the number 0 on the first index after destroying the second.
            Destroy(child);
        }

        var pagesParent = transform.parent.Find("Skins").Find(currentSkinType).Find("Content");
        var pageCount = pagesParent.childCount;
        // Makes the next OnPageChange color the fresh dots without tweening.
        newIndicators = true;
        for (var i = 0; i < pageCount; i++)
        {
            Instantiate(pageIndicatorCirclePrefab, transform);
        }

        var neededTabButton = -1;
        var index = SkinsManager.instance.GetSkinPackIndex(type);
        var tabs = transform.parent.GetComponentsInChildren<SkinsMenuTabButton>();
        // Assumes tab i, pack index i and "Skins" child i all refer to the same pack.
        for (var i = 0; i < SkinsManager.instance.GetSkinPackCount(); i++)
        {
            var goalTab = (tabs[i].GetSkinPackId() == type);
            if (goalTab) neededTabButton = i;

            var skinsRoot = transform.parent.Find("Skins").GetChild(i);
            if (doPageChange)
            {
                skinsRoot.gameObject.SetActive(SkinsManager.instance.GetSkinPackId(i) == type);
                tabs[i].UpdateState(goalTab);
            }
        }

        // Moves the first non-tab sibling, then the selected tab, to position tabs.Length. With
        // children [T0, T1, T2, E] and T0 selected, the result is [T1, T2, E, T0], so the selected
        // tab is drawn last, on top of the others.
        Transform tabsParent = tabs[0].transform.parent;
        Transform emptyTransform = null;
        for (int i = 0; i < tabsParent.childCount; i++)
        {
            if (tabsParent.GetChild(i).GetComponent<SkinsMenuTabButton>() != null) continue;
            emptyTransform = tabsParent.GetChild(i);
            break;
        }
        emptyTransform.SetSiblingIndex(tabs.Length);
        tabs[neededTabButton].transform.SetSiblingIndex(tabs.Length);

        Ui.PlayAppearAnimation(pagesParent);

        currentSkinType = type;
        // This overload ignores its argument and reads the new pack's scroll-snap page.
        OnPageChange(0);
        UpdateTabs();

        EventManager.instance.Call(new SkinPreviewStart(currentSkinType));
    }

    public void UpdateTabs(bool justOpened = false)
    {
        UpdateTabsStates();
        UpdateTabsNotifications(justOpened);
    }

    void UpdateTabsStates()
    {
        var tabs = transform.parent.GetComponentsInChildren<SkinsMenuTabButton>();
        for (var i = 0; i < tabs.Length; i++)
        {
            tabs[i].UpdateState(currentSkinType == tabs[i].GetSkinPackId());
        }
    }

    /// <summary>
    /// Notification controllers are paired with tabs by array position, so both lists must be in
    /// the same hierarchy order.
    /// </summary>
    void UpdateTabsNotifications(bool justOpened)
    {
        var tabs = transform.parent.GetComponentsInChildren<SkinsMenuTabButton>();
        var notificationControllers = transform.parent.GetComponentsInChildren<SkinsNotificationController>();
        for (var i = 0; i < notificationControllers.Length; i++)
        {
            notificationControllers[i].Refresh(tabs[i].GetSkinPackId(), justOpened);
        }
    }

    public void OnTabClicked(string id)
    {
        // Clicking the tab that is already selected does nothing.
        if (currentSkinType != id)
        {
            SetSkinType(id);

            StartCoroutine(MakeSkinsAppearAnimated(0));
        }
    }

    /// <summary>
    /// Defers the scroll-snap move by one frame.
    /// </summary>
    IEnumerator SetPageInternal(int pageIndex)
    {
        yield return 0;
        transform.parent.Find("Skins").Find(currentSkinType).GetComponent<HorizontalScrollSnap>().GoToScreen(pageIndex);
    }

    int GetPageCount()
    {
        return transform.parent.Find("Skins").Find(currentSkinType).Find("Content").childCount;
    }

    /// <summary>
    /// Used on buy-button images when the price is affordable; grayscaleUiMaterial is used when it
    /// is not.
    /// </summary>
    [SerializeField]
    private Material defaultUiMaterial;
    [SerializeField]
    private Material grayscaleUiMaterial;
    /// <summary>
    /// Set by SetSkinType and cleared after one OnPageChange pass.
    /// </summary>
    private bool newIndicators;
}
