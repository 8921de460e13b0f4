/*
 * Runs the built-in shop screen. The first show registers listeners for no-ads purchases and
 * loaded prices and fills the gem tiles. Each show refreshes the premium section. Gem child 0
 * grants gems through a rewarded ad. Each later child n buys the product "gems-n", adds the gems,
 * spawns particles and sends analytics.
 */
using TMPro;
using UnityEngine;

public class BuiltInShopGemButton : MonoBehaviour {
}

public class BuiltInShopMenu : UiElement {

    bool showing;
    bool initialized;

    public override void OnShow() {
        // Coroutines from an earlier show or hide are stopped on every show and every hide.
        StopAllCoroutines();
        showing = true;
        
        // The initialized flag keeps repeated shows from registering duplicate listeners or
        // rebuilding the tiles.
        if (!initialized) {
            initialized = true;
            EventManager.instance.AddListener<Events.Monetization.NoAdsPurchased>(this, OnNoAdsPurchased);
            EventManager.instance.AddListener<Events.Monetization.PricesLoaded>(this, OnPricesLoaded);
            InitProducts();
        }

        UpdatePremium();
        
        Journey.Send("ShopMenu");
    }
    
    public override void OnHide() {
        StopAllCoroutines();
        showing = false;
    }

    public override bool HandleBackButton() {
        Hide();
        return true;
    }

    public void OnBackPressed() {
        Hide();
    }
    
    // Premium

    public void OnPremiumPressed() {
        // An owner of no-ads is not sent into a second purchase.
        if (IapManager.instance.IsNoAdsPurchased()) {
            return;
        }
        IapManager.instance.BuyNoAds("Shop");
    }
    
    // Gems
    
    public void OnGemsPressed(int index) {
        // Index 0 is the ad slot. Other indices map to product index - 1. For example, index 2
        // uses product 1 and purchase id "gems-2", reports item "Gem_3", and spawns 100 particles.
        if (index == 0) {
            AdManager.instance.ShowRewardedAd("shop-free-gems", () => {
                EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, IapManager.instance.GetAdGems()));
                EventManager.instance.Call(new Events.UI.AddItemParticlesWorld(BasicItems.GEM, transform.Find("Contents").Find("Gems").GetChild(index).position, 10));
                Analytics.SendEarnGems(IapManager.instance.GetAdGems(), Analytics.GemSource.AD);
            });
        } else {
            var id = IapManager.instance.GetGemsProduct(index - 1).id;
            var itemType = "Gem";
            var itemId = $"Gem_{index + 1}";
            var cartType = "Shop";
            Analytics.SendIapStart(itemType, itemId, cartType);
            // The amount is read before the purchase starts, and the callback adds that captured
            // amount.
            var amount = IapManager.instance.GetGemsProduct(index - 1).amount;
            IapManager.instance.Buy("gems-" + index, purchase => {
                EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, amount));
                EventManager.instance.Call(new Events.UI.AddItemParticlesWorld(BasicItems.GEM, transform.Find("Contents").Find("Gems").GetChild(index).position, 50 * index));
                Analytics.SendIapSuccess(itemType, itemId, cartType, "USD", 1);
                Analytics.SendEarnGems(amount, Analytics.GemSource.IAP);
            }, error => {
                Analytics.SendIapFail(itemType, itemId, cartType);
            });
        }
    }
    
    void InitProducts() {
        var gemsContainer = transform.Find("Contents").Find("Gems");
        // The first tile shows the ad gem count with the AdGroup instead of a price.
        var gemsFirst = gemsContainer.GetChild(0).gameObject;
        gemsFirst.transform.Find("TopStroke").Find("Title").GetComponent<TextMeshProUGUI>().text = IapManager.instance.GetAdGems().ToString();
        gemsFirst.transform.Find("TopStroke").Find("Price").gameObject.SetActive(false);
        gemsFirst.transform.Find("TopStroke").Find("AdGroup").gameObject.SetActive(true);
        // Children from 1 onward pair with product i - 1 and the price for "gems-i", so the child
        // count must not exceed the number of products.
        for (var i = 1; i < gemsContainer.childCount; i++) {
            var product = IapManager.instance.GetGemsProduct(i - 1);
            var gemsI = gemsContainer.GetChild(i).gameObject;
            gemsI.transform.Find("TopStroke").Find("Title").GetComponent<TextMeshProUGUI>().text = product.amount.ToString();
            gemsI.transform.Find("TopStroke").Find("Price").GetComponent<TextMeshProUGUI>().text = IapManager.instance.GetPrice("gems-" + i);
        }
    }
    
    // Events

    void OnPricesLoaded() {
        var gemsContainer = transform.Find("Contents").Find("Gems");
        for (var i = 1; i < gemsContainer.childCount; i++) {
            // Only prices are refreshed here; the amounts set in InitProducts stay as they are.
            gemsContainer.GetChild(i).gameObject.transform.Find("TopStroke").Find("Price").GetComponent<TextMeshProUGUI>().text = IapManager.instance.GetPrice("gems-" + i);
        }
        UpdatePremium();
    }

    void Hide() {
        UiManagerBase.main.Invoke("HideShop");
    }

    void OnNoAdsPurchased() {
        UpdatePremium();
    }
    
    void UpdatePremium() {
        var purchased = IapManager.instance.IsNoAdsPurchased();
        var premiumPurchase = transform.Find("Contents").Find("Premium").gameObject;
        // PurchaseDetails and PurchasedGroup are always set to opposite states. The price is
        // filled only while unpurchased.
        premiumPurchase.transform.Find("PurchaseDetails").gameObject.SetActive(!purchased);
        if (!purchased) {
            premiumPurchase.transform.Find("PurchaseDetails").Find("Price").GetComponent<TextMeshProUGUI>().text = IapManager.instance.GetPrice(IapManager.instance.GetNoAdsProduct().id);
        }
        premiumPurchase.transform.Find("PurchasedGroup").gameObject.SetActive(purchased);
    }
    
}
