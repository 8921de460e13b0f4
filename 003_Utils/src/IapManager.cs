/*
 * Manages in-app purchases for the game. After a queued Init it loads a small local save holding
 * the no-ads flag and the purchase history, then keeps retrying store initialization with growing
 * delays. Once the store is ready it runs a silent restore, starts a consume loop for consumable
 * purchases where the platform needs one, and fetches localized prices with retries. Buy, restore
 * and consume each run as coroutines that call IapProviderInterfaceBase.instance and wait, with a
 * real-time timeout, on flags that its callbacks clear. Every successful purchase or restore is
 * appended to purchaseHistory and persisted through Save, which the public query methods read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class IapManager : MonoBehaviour
{
    public static IapManager instance;

    /// <summary>
    /// Written as the save header. Files older than this version hold only the no-ads flag (see
    /// Load).
    /// </summary>
    private const int SAVE_FILE_VERSION = 2;
    private const string SAVE_FILE_NAME = "iap.bin";
    /// <summary>
    /// Cap on the doubling retry factor. With the 2.8125 s base, the longest wait is 2.8125 × 32 =
    /// 90 seconds.
    /// </summary>
    private const int IAB_INIT_MAX_RETRY_INTERVAL_FACTOR = 32;
    private const float IAB_INIT_MAX_RETRY_INTERVAL = 90;
    private const float IAB_INIT_RETRY_INTERVAL_BASE = 2.8125f;
    private const float IAB_INIT_TIMEOUT = 30;
    private const float BUY_TIMEOUT = 5;
    private const float CONSUME_TIMEOUT = 20;
    private const float RESTORE_TIMEOUT = 10;
    private const float PRICE_UPDATE_TIMEOUT = 10;
    private const float REQUEST_RETRY_INTERVAL = 10;
    private const string NO_ADS_PRODUCT_ID = "no-ads-0";

    /// <summary>
    /// iabReady is set only by the store's init success callback, and buying is refused and InitIab
    /// keeps retrying while it is false. iabLoading marks an Init call that is still awaiting its
    /// callback.
    /// </summary>
    private bool iabReady;
    private bool iabLoading;
    private bool noAdsPurchased;
    /// <summary>
    /// Cleared by store callbacks or by the coroutines after their timeouts. BuyInternal and
    /// RestorePurchases check them to refuse overlapping calls.
    /// </summary>
    private bool buyInProgress;
    private bool consumeInProgress;
    private bool restoreInProgress;

    [SerializeField] private IapConfig config;
    /// <summary>
    /// Created by RestorePurchasesInternal, so it exists only once a restore has started.
    /// UpdatePurchases consumes entries from its front.
    /// </summary>
    private List<IapPurchase> purchasesToConsume;
    /// <summary>
    /// Standard product IDs in purchase order. A consumable bought several times appears several
    /// times, and IsPurchased matches any entry.
    /// </summary>
    private List<string> purchaseHistory;
    private Dictionary<string, string> prices; // Key is product ID. Value is price in local store currency.

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Start()
    {
        // Init is deferred to the resource loading queue. Load is also re-run whenever a cloud
        // save finishes loading, so the flag and history are read again from the newly loaded
        // data.
        ResourceManager.instance.AddToLoadingQueue(Init, GetType());

        EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
    }

    private void Init()
    {
        // A missing config is only logged: as an error when IAPs are enabled, otherwise as a
        // warning. Init carries on, and later config lookups go through CheckConfigExists.
        if (config == null)
        {
            const string error = "Add an IAP Config to be able to use IAP";
            if (App.AreIapsEnabled())
            {
                Debug.LogError(error);
            }
            else
            {
                Debug.LogWarning(error);
            }
        }

        purchaseHistory = new List<string>();
        prices = new Dictionary<string, string>();

        // Loading happens before the IAP-enabled check, so IsNoAdsPurchased and IsPurchased answer
        // from the save even when IAPs are off.
        Load();

        if (!App.AreIapsEnabled())
        {
            return;
        }

        StartCoroutine(InitIab());
    }

    private void Load()
    {
        if (!GameSave.Exists(SAVE_FILE_NAME))
        {
            InitFirstTime();
            return;
        }

        // Reads in the order Save writes: a bool no-ads flag, an int history count, then that many
        // strings.
        var save = new GameSave(GameSave.Type.READ);
        save.Load(SAVE_FILE_NAME);

        noAdsPurchased = save.ReadBool();

        var version = save.GetVersion();
        // A version 1 file stops after the flag, and the history is left as it was.
        if (version < SAVE_FILE_VERSION)
        {
            return;
        }

        var historyLength = save.ReadInt();
        for (int i = 0; i < historyLength; i++)
        {
            purchaseHistory.Add(save.ReadString());
        }
    }

    private void Save()
    {
        // Always writes at SAVE_FILE_VERSION, so a version 1 file is upgraded by the next save.
        var save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);
        save.WriteBool(noAdsPurchased);
        save.WriteInt(purchaseHistory.Count);
        for (int i = 0; i < purchaseHistory.Count; i++)
        {
            save.WriteString(purchaseHistory[i]);
        }
        save.Save(SAVE_FILE_NAME, false);
    }

    /// <summary>
    /// Creates the save file on first run so that later loads find it.
    /// </summary>
    private void InitFirstTime()
    {
        noAdsPurchased = false;
        Save();
    }

    public IapConfig GetConfig()
    {
        return config;
    }

    public void Buy(string productId, Action<IapPurchase> successCallback, Action<string> failureCallback)
    {
        Journey.Send("PurchaseStart_001");

        // The wrappers add bookkeeping around the caller's callbacks. On success, history, save,
        // event and consume queue are updated first, and any exception there is swallowed so the
        // caller's successCallback still runs. On failure, the error is logged, a failure message
        // shown and the wait overlay hidden before failureCallback runs.
        StartCoroutine(BuyInternal(productId, purchase =>
        {
            try
            {
                OnPurchaseSuccessful(purchase);
            }
            catch (Exception)
            {
            }

            successCallback(purchase);
        }, error =>
        {
            OnPurchaseFailure(productId, error);

            try
            {
                ShowPurchaseFailedMessage();
            }
            catch (Exception)
            {
            }

            HideWaitOverlay();

            failureCallback(error);
        }));
    }

    public bool IsNoAdsAvailable()
    {
        // Returns true when the config lists the no-ads product ID. Unlike the getters below, it
        // does not call CheckConfigExists.
        for (int i = 0; i < config.Products.Length; i++)
        {
            if (config.Products[i].id == NO_ADS_PRODUCT_ID)
            {
                return true;
            }
        }

        return false;
    }

    public void BuyNoAds(string cartType)
    {
        Analytics.SendIapStart("Premium", "Premium", cartType);
        // The analytics success event reports a fixed amount of 1 in USD, not the store price.
        Buy(NO_ADS_PRODUCT_ID, purchase =>
        {
            Analytics.SendIapSuccess("Premium", "Premium", cartType, "USD", 1M);
            OnNoAdsPurchased(showMessage: true);
        }, error =>
        {
            Analytics.SendIapFail("Premium", "Premium", cartType);
            ShowPurchaseFailedMessage();
        });
    }

    private IEnumerator BuyInternal(string productId, Action<IapPurchase> successCallback, Action<string> failureCallback)
    {
        // The overlay is shown before any check. The early exits rely on the explicit hide or on
        // Buy's failure wrapper to remove it.
        ShowWaitOverlay();

        if (!iabReady)
        {
            HideWaitOverlay();
            ShowMessage("Unable to make purchase at the moment. Please try again later.");
            failureCallback("IAB not initialized yet");
            yield break;
        }

        // A second buy while one is pending fails at once without touching the flag, so the first
        // purchase keeps ownership of it.
        if (buyInProgress)
        {
            failureCallback("Other purchase in progress");
            yield break;
        }

        // A buy during a restore only logs a warning and then proceeds.
        if (restoreInProgress)
        {
            Debug.LogWarning($"Attempted to purchase \"{productId}\" while restoring purchases.");
        }

        buyInProgress = true;

        try
        {
            var productIdStore = ConvertProductIdForStore(productId);

            // Both store callbacks clear buyInProgress, which ends the wait loop below early.
            IapProviderInterfaceBase.instance.Purchase(productIdStore, purchase =>
            {
                buyInProgress = false;
                HideWaitOverlay();
                successCallback(purchase);
            }, error =>
            {
                buyInProgress = false;
                HideWaitOverlay();
                failureCallback(error);
            });
        }
        catch (Exception e)
        {
            // A synchronous exception reports failure and clears the flag. Buy's failure wrapper
            // hides the overlay.
            Debug.LogException(e);
            failureCallback("Exception in IAP interface: " + e);
            buyInProgress = false;
            yield break;
        }

        // Waits up to BUY_TIMEOUT (5 s) of real time, so the wait is not affected by
        // Time.timeScale.
        var startTime = Time.realtimeSinceStartup;
        while (buyInProgress && Time.realtimeSinceStartup - startTime < BUY_TIMEOUT)
        {
            // Wait
            yield return 0;
        }

        // Hack: sometimes real success/failure callbacks can happen in a delay after the frame the buyInProgress flag has
        // been set to false (even though the callbacks are called before!). This makes it so that we don't mistake real
        // successes with timeouts (e.g. double hack purchases could be mistaken with timeouts).
        yield return new WaitForSecondsRealtime(0.1f);

        // On timeout only a failure is logged; neither callback is called from here. Because the
        // flag is then cleared, a late store callback still runs the caller's success or failure
        // path.
        if (buyInProgress)
        {
            OnPurchaseFailure(productId, "Timed out");
        }

        buyInProgress = false;
        HideWaitOverlay();
    }

    public void RestorePurchases(bool silent = false)
    {
        // A non-silent request before the store is ready shows the failure message. A silent one
        // proceeds, and its coroutine retries until the store answers.
        if (!iabReady && !silent)
        {
            ShowRestorePurchasesFailedMessage();
            return;
        }

        // Only one restore runs at a time. Repeated calls are ignored without a message.
        if (restoreInProgress)
        {
            return;
        }

        StartCoroutine(RestorePurchasesInternal(silent));
    }

    public IapProduct[] GetProducts()
    {
        CheckConfigExists();
        return config.Products;
    }

    public IapProduct GetNoAdsProduct()
    {
        CheckConfigExists();
        for (int i = 0; i < config.Products.Length; i++)
        {
            if (config.Products[i].id == NO_ADS_PRODUCT_ID)
            {
                return config.Products[i];
            }
        }

        return null;
    }

    public IapProduct GetGemsProduct(int index)
    {
        CheckConfigExists();
        // The index is zero-based while the IDs start at one, so index 0 looks up "gems-1".
        var gemsIapId = "gems-" + (index + 1);
        for (int i = 0; i < config.Products.Length; i++)
        {
            if (config.Products[i].id == gemsIapId)
            {
                return config.Products[i];
            }
        }

        return null;
    }

    public int GetAdGems()
    {
        CheckConfigExists();
        return config.AdGems;
    }

    // Support for restoring purchases that were made with app versions where purchase history wasn't saved locally
    public void RestorePurchase(string storeProductId)
    {
        // Unlike the bulk restore, any existing history entry blocks the restore here, so a
        // consumable already in history is never restored by this method.
        var productId = ConvertProductIdToStandard(storeProductId);

        // Skip product if it's already in the history
        if (purchaseHistory.Contains(productId))
        {
            return;
        }

        var product = FindProductInConfig(productId);
        if (product == null)
        {
            Debug.LogError($"User owns product with ID \"{productId}\" that doesn't exist in current config.");
            return;
        }

        if (product.type == IapProduct.Type.CONSUMABLE)
        {
            // This is wrong! We're calling Consume without storing the data object that the store needs for consuming.
            purchasesToConsume.Add(new IapPurchase(storeProductId, null));
        }

        // The no-ads product, while its flag is unset, goes through OnNoAdsPurchased, which
        // records and saves it. Every other product, and no-ads once the flag is already set, is
        // appended, saved and announced with PurchaseRestored.
        if (product.type == IapProduct.Type.NON_CONSUMABLE && product.id == NO_ADS_PRODUCT_ID && !noAdsPurchased)
        {
            OnNoAdsPurchased(showMessage: false);
        }
        else
        {
            // Do not show restore purchases successful message in this case, because it may confuse users.
            // These purchases are unlocked even without actually making a restore purchases call.
            purchaseHistory.Add(product.id);
            Save();
            EventManager.instance.Call(new Events.Monetization.PurchaseRestored(product.id));
        }
    }

    private void OnPurchaseFailure(string productId, string error)
    {
        Debug.LogError($"Purchase failed for \"{productId}\": {error}");
    }

    private void CheckConfigExists()
    {
        DDebug.Assert(config, "IAP config has not been set");
    }

    private IEnumerator RestorePurchasesInternal(bool silent)
    {
        restoreInProgress = true;

        if (!silent)
        {
            ShowWaitOverlay();
        }

        // The consume queue is recreated on every restore, which drops entries not yet consumed.
        // Owned consumables that the store returns are queued again below.
        purchasesToConsume = new List<IapPurchase>();

        List<IapPurchase> receivedPurchases = null;
        // Silent restores retry every REQUEST_RETRY_INTERVAL (10 s) until the store succeeds. A
        // non-silent restore tries once and reports whatever came back.
        while (true)
        {
            var checkInProgress = true;
            var success = false;

            try
            {
                IapProviderInterfaceBase.instance.GetOwnedProducts(results =>
                {
                    receivedPurchases = results;
                    success = true;
                    checkInProgress = false;
                }, error =>
                {
                    Debug.LogError($"Failed to get owned products: {error}");
                    success = false;
                    checkInProgress = false;
                });
            }
            catch (Exception e)
            {
                // After an exception checkInProgress stays true, so the wait below runs the full
                // RESTORE_TIMEOUT before the attempt counts as failed.
                Debug.LogError($"Exception while trying to get owned products: {e}");
            }

            var startTime = Time.realtimeSinceStartup;
            while (checkInProgress && Time.realtimeSinceStartup - startTime < RESTORE_TIMEOUT)
            {
                // Wait
                yield return 0;
            }

            if (success || !silent)
            {
                break;
            }

            yield return new WaitForSecondsRealtime(REQUEST_RETRY_INTERVAL);
        }

        // Working copy of the history: each owned purchase removes one matching entry, and only
        // purchases with no entry left are added. Example: with history ["gems-1"] and two owned
        // "gems-1" purchases, the first removes the copy and the second is appended as restored.
        var history = new List<string>(purchaseHistory);
        var purchasesRestored = false;

        if (receivedPurchases != null && receivedPurchases.Count > 0)
        {
            for (int i = 0; i < receivedPurchases.Count; i++)
            {
                var productId = ConvertProductIdToStandard(receivedPurchases[i].storeProductId);
                var product = FindProductInConfig(productId);
                if (product == null)
                {
                    Debug.LogError($"User owns product with ID \"{productId}\" that doesn't exist in current config.");
                    continue;
                }

                if (product.type == IapProduct.Type.CONSUMABLE)
                {
                    purchasesToConsume.Add(receivedPurchases[i]);
                }

                if (product.type == IapProduct.Type.NON_CONSUMABLE && product.id == NO_ADS_PRODUCT_ID && !noAdsPurchased)
                {
                    // Calling RemoveAt when product ID is the No Ads ID, since we double check it should be there
                    // because when buying it will try and flag no-ads-0 in the purchase history.
                    // In future versions of the game this could potentially be a problem if the player already bought it
                    // but the code will now fail to get restored if the game don't flag it during that purchase.
                    HistoryContainsAndRemove(history, NO_ADS_PRODUCT_ID);
                    purchasesRestored = true;
                    OnNoAdsPurchased(showMessage: false);
                }
                else if (!HistoryContainsAndRemove(history, product.id))
                {
                    purchasesRestored = true;

                    // Do not show restore purchases successful message in this case,
                    // because it may confuse users (see reasoning above).
                    purchaseHistory.Add(product.id);
                    EventManager.instance.Call(new Events.Monetization.PurchaseRestored(product.id));
                }
            }
        }
        else if (!silent)
        {
            // An empty or failed result shows the failure message only for non-silent calls.
            ShowRestorePurchasesFailedMessage();
        }

        if (!silent)
        {
            HideWaitOverlay();
        }

        // The success message is shown whenever something was restored, silent runs included.
        if (purchasesRestored)
        {
            ShowRestorePurchasesSuccessfulMessage();
        }

        restoreInProgress = false;
    }

    private void OnApplicationQuit()
    {
        try
        {
            // Exceptions from CleanUp are swallowed so that quitting is not interrupted.
            IapProviderInterfaceBase.instance.CleanUp();
        }
        catch (Exception)
        {
        }
    }

    // NOTE: It is important to save purchase history (even when no message is shown) to keep the history up to date.
    // Not doing this would allow the player to have two versions of the same non-consumable item purchases by hacking
    // (since the iap manager would be allowed to believe the purchase failed and allow the player to re-purchase).
    private void OnNoAdsPurchased(bool showMessage)
    {
        // Each call appends another no-ads history entry. The flag, event, history and save all
        // happen before the optional message.
        noAdsPurchased = true;

        // Send event
        EventManager.instance.Call<Events.Monetization.NoAdsPurchased>(null);

        // Save purchase history
        purchaseHistory.Add(NO_ADS_PRODUCT_ID);
        Save();

        if (showMessage)
        {
            ShowPurchaseSuccessfulMessage();
        }
    }

    private void OnPurchaseSuccessful(IapPurchase purchase)
    {
        Journey.Send("PurchaseSuccess_001");

        // Every successful purchase, consumables included, gets a history entry that is saved
        // before the message and the event.
        var productId = ConvertProductIdToStandard(purchase.storeProductId);

        // Save purchase history
        purchaseHistory.Add(productId);
        Save();

        ShowPurchaseSuccessfulMessage();

        var product = FindProductInConfig(productId);

        // Send event
        EventManager.instance.Call(new Events.Monetization.Purchased(product.id));

        // Only configured consumables are queued for the consume loop. Any other product is only
        // logged.
        if (product != null && product.type == IapProduct.Type.CONSUMABLE)
        {
            purchasesToConsume.Add(purchase);
        }
        else
        {
            Debug.Log($"Not consuming {productId}");
        }
    }

    private void ShowMessage(string text)
    {
        try
        {
            // The UI is reached by method name through Invoke. Any exception is logged rather than
            // passed into the purchase flow.
            UiManagerBase.main.Invoke("ShowMessage", text);
        }
        catch (Exception e)
        {
            Debug.LogError($"Exception while trying to show IAP message: {e}");
        }
    }

    private void ShowPurchaseSuccessfulMessage()
    {
        ShowMessage(LocalizationUtils.GetLocalizedString("Meldarex.Framework.Core", "message.purchase-success", "Purchase successful!"));
    }

    private void ShowPurchaseFailedMessage()
    {
        ShowMessage(LocalizationUtils.GetLocalizedString("Meldarex.Framework.Core", "message.purchase-fail", "Purchase failed."));
    }

    private void ShowRestorePurchasesSuccessfulMessage()
    {
        ShowMessage(LocalizationUtils.GetLocalizedString("Meldarex.Framework.Core", "message.restore-purchases-success", "Purchases restored successfully!"));
    }

    private void ShowRestorePurchasesFailedMessage()
    {
        ShowMessage(LocalizationUtils.GetLocalizedString("Meldarex.Framework.Core", "message.restore-purchases-fail", "Unable to restore purchases at the moment. Please try again later."));
    }

    private IEnumerator InitIab()
    {
        iabLoading = false;
        iabReady = false;

        var retryIntervalFactor = 1;
        do
        {
            // Initialize IAB
            if (!iabReady && !iabLoading)
            {
                // Reached only when no earlier Init call is still awaiting its callback. Both init
                // callbacks clear iabLoading, which ends the wait loop below early.
                iabLoading = true;

                try
                {
                    IapProviderInterfaceBase.instance.Init(OnIabInitSucceeded, OnIabInitFailed);
                }
                catch (Exception e)
                {
                    // After an exception iabLoading stays true, so this attempt waits the full
                    // IAB_INIT_TIMEOUT (30 s) before retrying.
                    Debug.LogError($"Exception while initializing IAB: {e}");
                }
            }

            // Wait for IAB initialized
            var loadStartTime = Time.realtimeSinceStartup;
            while (iabLoading && Time.realtimeSinceStartup - loadStartTime < IAB_INIT_TIMEOUT)
            {
                yield return 0;
            }

            if (iabLoading && !iabReady)
            {
                Debug.LogError("IAB init timed out");
            }

            // Clearing the flag after the wait lets the next pass issue a fresh Init even if the
            // old call never answered.
            iabLoading = false;

            // Retry if not loaded
            if (!iabReady)
            {
                // Waits 2.8125 s × factor, and the factor doubles after each wait up to 32. The
                // delays are 2.8125, 5.625, 11.25, 22.5 and 45 s, then 90 s for every later retry.
                yield return new WaitForSecondsRealtime(IAB_INIT_RETRY_INTERVAL_BASE * retryIntervalFactor);

                if (retryIntervalFactor < IAB_INIT_MAX_RETRY_INTERVAL_FACTOR)
                {
                    retryIntervalFactor *= 2;
                }
            }
        } while (!iabReady);

        Debug.Log("IAB initialized.");

        StartCoroutine(UpdatePurchases());

        UpdatePrices();
    }

    private void OnIabInitSucceeded()
    {
        iabReady = true;
        iabLoading = false;
    }

    private void OnIabInitFailed(string error)
    {
        iabReady = false;
        iabLoading = false;
        Debug.LogError($"Error initializing IAB: {error}");
    }

    private IEnumerator UpdatePurchases()
    {
        // StartCoroutine runs the restore synchronously up to its first yield, which creates
        // purchasesToConsume before the loop below reads it.
        RestorePurchases(silent: true);

        // When the provider needs no manual consumption, the coroutine ends here and queued
        // purchases are not consumed by this class.
        var platformRequiresManualConsumption = IapProviderInterfaceBase.instance.RequiresManualConsume();

        if (!platformRequiresManualConsumption)
        {
            // If platform does not require manual purchase consumption, stop the purchase updater coroutine here.
            yield break;
        }

        while (true)
        {
            // Polls once per frame while the queue is empty.
            while (purchasesToConsume.Count == 0)
            {
                yield return 0;
            }

            // Works on the front entry. The callbacks clear consumeInProgress, and an entry that
            // fails or times out stays queued and is tried again on the next pass.
            consumeInProgress = true;

            var purchase = purchasesToConsume[0];
            try
            {
                IapProviderInterfaceBase.instance.Consume(purchasesToConsume[0], OnConsumeSucceeded, error =>
                {
                    OnConsumeFailed(purchase.storeProductId, error);
                });
            }
            catch (Exception)
            {
            }

            // A swallowed synchronous exception leaves the flag set, so the loop waits the full
            // CONSUME_TIMEOUT (20 s) before trying again.
            var startTime = Time.realtimeSinceStartup;
            while (consumeInProgress && Time.realtimeSinceStartup - startTime < CONSUME_TIMEOUT)
            {
                // Wait
                yield return 0;
            }
        }
    }

    private void OnConsumeSucceeded(string storeProductId)
    {
        consumeInProgress = false;

        // Consuming needs to not fail for duplicate purchases since:
        //  - they get consumed when bought in the shop
        //  - they get consumed when restoring purchases automatically
        // That means consuming can get called multiple times for the same item.
        // We should only add it to the purchase history once (in Purchase or RestorePurchases).
        for (int i = 0; i < purchasesToConsume.Count; i++)
        {
            // Removes only the first queued entry with that store ID, so two queued purchases of
            // the same product need two successful consumes.
            if (purchasesToConsume[i].storeProductId == storeProductId)
            {
                purchasesToConsume.RemoveAt(i);
                break;
            }
        }
    }

    private void OnConsumeFailed(string storeProductId, string error)
    {
        var productId = ConvertProductIdToStandard(storeProductId);
        Debug.LogError($"Consume purchase failed for \"{productId}\": {error}");
        consumeInProgress = false;
    }

    public bool IsNoAdsPurchased()
    {
        return noAdsPurchased;
    }

    public bool IsPurchased(string productId)
    {
        // Until Init creates the list, every product reads as not purchased.
        if (purchaseHistory == null)
        {
            return false;
        }

        for (int i = 0; i < purchaseHistory.Count; i++)
        {
            if (purchaseHistory[i] == productId)
            {
                return true;
            }
        }

        return false;
    }

    public string GetPrice(string productId)
    {
        // Until UpdatePricesInternal fills the map, and for IDs the store did not return, the
        // config's placeholder text is shown.
        if (prices == null || !prices.ContainsKey(productId))
        {
            return config.PriceNotLoadedPlaceholder;
        }

        return prices[productId];
    }

    public decimal GetDefaultPriceDecimal(string productId)
    {
        var product = FindProductInConfig(productId);
        if (product == null)
        {
            Debug.LogError($"Product with ID {productId} not found");
            return 1.0M;
        }

        var defaultPrice = 1.0M;

        // Drops the first character before parsing, so "$1.99" gives 1.99. A missing product or an
        // unparsable price yields 1.0.
        try
        {
            // Remove dollar sign for parsing as decimal
            defaultPrice = decimal.Parse(product.price.Substring(1), CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting default price for \"{productId}\" with price \"{product.price}\": {e}");
        }

        return defaultPrice;
    }

    public string GetDefaultPriceCurrency()
    {
        // Matches the currency that GetDefaultPriceDecimal assumes.
        return "USD";
    }

    /// <summary>
    /// Linear search by standard ID. Returns null when the ID is not in the config.
    /// </summary>
    private IapProduct FindProductInConfig(string id)
    {
        CheckConfigExists();

        for (int i = 0; i < config.Products.Length; i++)
        {
            var product = config.Products[i];

            if (product.id == id)
            {
                return product;
            }
        }

        return null;
    }

    private void UpdatePrices()
    {
        StartCoroutine(UpdatePricesInternal());
    }

    private IEnumerator UpdatePricesInternal()
    {
        // The request covers every configured product, converted to store IDs.
        var productIds = new string[config.Products.Length];
        for (int i = 0; i < config.Products.Length; i++)
        {
            productIds[i] = ConvertProductIdForStore(config.Products[i].id);
        }

        List<IapSkuDetails> skuDetails = null;
        // Retries every REQUEST_RETRY_INTERVAL with no attempt limit until the store reports
        // success. A thrown exception leaves checkInProgress set, so that attempt waits the full
        // 10 s timeout.
        while (true)
        {
            var checkInProgress = true;
            var success = false;

            try
            {
                IapProviderInterfaceBase.instance.GetProductsDetails(productIds, results =>
                {
                    skuDetails = results;
                    success = true;
                    checkInProgress = false;
                }, error =>
                {
                    Debug.LogError($"Update prices failed: {error}");
                    success = false;
                    checkInProgress = false;
                });
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception while getting SKU details: {e}");
            }

            var startTime = Time.realtimeSinceStartup;
            while (checkInProgress && Time.realtimeSinceStartup - startTime < PRICE_UPDATE_TIMEOUT)
            {
                // Wait
                yield return 0;
            }

            if (success)
            {
                break;
            }

            yield return new WaitForSecondsRealtime(REQUEST_RETRY_INTERVAL);
        }

        // A successful but null or empty answer ends the update without filling prices or raising
        // PricesLoaded.
        if (skuDetails == null)
        {
            Debug.LogError("SKU details list is null");
            yield break;
        }
        else if (skuDetails.Count == 0)
        {
            Debug.LogError("SKU details list received from store contains 0 elements.");
            yield break;
        }

        if (skuDetails != null && skuDetails.Count > 0)
        {
            for (int i = 0; i < skuDetails.Count; i++)
            {
                var productId = ConvertProductIdToStandard(skuDetails[i].productId);
                // Prices are keyed by standard ID and stored as the store's formatted string.
                prices.Add(productId, skuDetails[i].price);
            }

            EventManager.instance.Call<Events.Monetization.PricesLoaded>(null);
        }
    }

    /// <summary>
    /// Removes only the first matching entry, so duplicate entries are matched one at a time.
    /// </summary>
    private static bool HistoryContainsAndRemove(List<string> history, string productId)
    {
        for (int i = 0; i < history.Count; i++)
        {
            if (history[i] == productId)
            {
                history.RemoveAt(i);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The wait overlay is driven through UI methods invoked by name. Failures are logged and the
    /// purchase flow carries on.
    /// </summary>
    private static void ShowWaitOverlay()
    {
        try
        {
            UiManagerBase.main.Invoke("OnAdRequested");
        }
        catch (Exception e)
        {
            Debug.LogError($"Could not show wait overlay for IAP: {e}");
        }
    }

    private static void HideWaitOverlay()
    {
        try
        {
            UiManagerBase.main.Invoke("OnAdRequestOver");
        }
        catch (Exception e)
        {
            Debug.LogError($"Could not hide wait overlay for IAP: {e}");
        }
    }

    /// <summary>
    /// Returns the ID unchanged. Every conversion between configured and store IDs goes through
    /// this pair, so a different naming scheme only needs changing here.
    /// </summary>
    private static string ConvertProductIdForStore(string productId)
    {
        return productId;
    }

    private static string ConvertProductIdToStandard(string storeProductId)
    {
        return storeProductId;
    }
}
