/*
 * Decides when to show the rate, no-ads and Instagram offers, based on level number, and stores
 * the rate and Instagram schedules in offers.bin. Start queues Init with ResourceManager and
 * listens for core Init, Progression.Start and cloud-save-loaded events. When an Init event
 * arrives, the rate offer is checked before the no-ads offer. Showing either offer runs a
 * coroutine that updates state first and opens the UI after 0.3 s of real time. The rate and
 * Instagram schedules each move from a first try level to a second one, then every 50 levels,
 * until accepted or dropped.
 */
#pragma warning disable 649 // "x is never assigned to" warnings appear since fields are assigned via inspector

using System.Collections;
using UnityEngine;
using System.IO.Compression;
using Utils;

public class OfferManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start, not Awake.
    /// </summary>
    public static OfferManager instance;

    /// <summary>
    /// Load reads the version-1 legacy pair and the version-2 Instagram pair only when the file's
    /// version is high enough. Save always writes the full version-2 layout.
    /// </summary>
    private const int SAVE_FILE_VERSION = 2;
    private const string SAVE_FILE_NAME = "offers.bin";

    // constants for the rate offer
    private const int RATE_OFFER_SECOND_LEVEL_DISTANCE = 21;
    private const int RATE_OFFER_LONG_TERM_INTERVAL = 50;
    
    // constants for the instagram offer
    private const int INSTAGRAM_OFFER_FIRST_LEVEL = 6;
    private const int INSTAGRAM_OFFER_SECOND_LEVEL = 21;
    private const int INSTAGRAM_OFFER_LONG_TERM_INTERVAL = 50;
    
    // rate offer vars
    private bool shouldTryToShowRateOffer;
    /// <summary>
    /// For example, with next = 31, the offer is due at level 31 and at every later level until it
    /// is shown again.
    /// </summary>
    private int nextRateOfferTryLevel;  // the lowest level for which the offer should be tried to be shown next time
                                        // if the level is higher then this one, the offer should be tried to be shown 
    // instagram offer vars
    private bool shouldTryToShowInstagramOffer;
    private int nextInstagramOfferTryLevel; // the lowest level for which the offer should be tried to be shown next time
                                            // if the level is higher then this one, the offer should be tried to be shown
    
    private int skinOfferCooldown;
    /// <summary>
    /// Counted down by one on each Progression.Start. The small no-ads offer is eligible only once
    /// it drops below zero. For example, starting at 5, it turns eligible after the sixth start.
    /// </summary>
    private int smallNoAdsOfferCooldown;

    /// <summary>
    /// Kept only in memory, so the no-ads offer can show once per session.
    /// </summary>
    private bool noAdsOfferShownThisSession;

    private void Start()
    {
        instance = this;
        
        // Init runs later through the loading queue rather than here.
        ResourceManager.instance.AddToLoadingQueue(Init, nameof(OfferManager));
        
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);
        // A loaded cloud save rereads offers.bin and replaces the in-memory schedule.
        EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
        MessageManager.instance.Listen("IsRateOfferReady", () => ShouldShowRateOffer(LevelManager.instance.GetLevelNumber()));
    }

    private void Init()
    {
        // Load runs first. The cooldown and session values below are not part of the save file and
        // are reset on every Init.
        Load();

        skinOfferCooldown = 0;
        smallNoAdsOfferCooldown = DRandom.Range(4, 7);

        noAdsOfferShownThisSession = false;
    }
    
    private void Load()
    {
        // With no file yet, defaults are set and written at once.
        if (!GameSave.Exists(SAVE_FILE_NAME))
        {
            InitFirstTime();
            return;
        }
        
        var save = new GameSave(GameSave.Type.READ);
        save.Load(SAVE_FILE_NAME);

        shouldTryToShowRateOffer = save.ReadBool(false);
        nextRateOfferTryLevel = save.ReadInt();
        
        // Version 1 and later store two legacy values. They are read only to move past them and
        // are then discarded.
        if (save.GetVersion() >= 1)
        {
            save.ReadBool();
            save.ReadInt();
        }

        // Files older than version 2 have no Instagram data, so the schedule restarts at level 6.
        if (save.GetVersion() >= 2) // instagram offer part
        {
            shouldTryToShowInstagramOffer = save.ReadBool(false);
            nextInstagramOfferTryLevel = save.ReadInt();
        }
        else
        {
            shouldTryToShowInstagramOffer = true;
            nextInstagramOfferTryLevel = INSTAGRAM_OFFER_FIRST_LEVEL;
        }
    }

    private void InitFirstTime()
    {
        shouldTryToShowRateOffer = true;
        nextRateOfferTryLevel = Progression.instance.config.RateOfferLevel;
        
        shouldTryToShowInstagramOffer = true;
        nextInstagramOfferTryLevel = INSTAGRAM_OFFER_FIRST_LEVEL;
        
        Save();
    }
    
    /// <summary>
    /// Fields are written in the same order Load reads them. The legacy placeholders keep the
    /// Instagram pair at the position Load expects.
    /// </summary>
    private void Save()
    {
        var save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);

        save.WriteBool(shouldTryToShowRateOffer);
        save.WriteInt(nextRateOfferTryLevel);
		
        save.WriteBool(false); // some legacy parameters for if the game already had a rating offer
        save.WriteInt(0);

        save.WriteBool(shouldTryToShowInstagramOffer);
        save.WriteInt(nextInstagramOfferTryLevel);

        save.Save(SAVE_FILE_NAME);
    }

    #region RateOffer

    private bool ShouldShowRateOffer(int currentLevel)
    {
        if (App.IsRecordMode())
        {
            return false; // never show in record mode
        }
        
        if (!shouldTryToShowRateOffer)
        {
            return false;   // this means the player has accepted the offer
        }

        // Due at or past the stored level. Any level number at or above it counts.
        if (currentLevel >= nextRateOfferTryLevel)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Example with a configured first level of 10: the second level is 31. Shown at level 10, the
    /// next try becomes 31. Shown at 31, it becomes 81, then 131, and so on. Shown first at level
    /// 28 (28 ≥ 31 − 5), the schedule lands in the else branch and the offer stops for good.
    /// </summary>
    private void OnRateOfferShown()
    {
        // shouldn't happen, just paranoid
        if (!shouldTryToShowRateOffer)
        {
            return;
        }
		
        // set next try level
        int firstTryLevel = Progression.instance.config.RateOfferLevel;
        int secondTryLevel = firstTryLevel + RATE_OFFER_SECOND_LEVEL_DISTANCE;

        // If the player is already within five levels of the second try, the second try is skipped
        // and the offer is switched off instead.
        if (nextRateOfferTryLevel == firstTryLevel && LevelManager.instance.GetLevelNumber() < (secondTryLevel - 5))
        {
            nextRateOfferTryLevel = secondTryLevel;
        }
        else if (nextRateOfferTryLevel >= secondTryLevel)
        {
            nextRateOfferTryLevel += RATE_OFFER_LONG_TERM_INTERVAL;
        }
        else
        {
            shouldTryToShowRateOffer = false;
        }

        Save();
    }

    public void OnRateOfferAccepted()
    {
        // shouldn't happen, just paranoid
        if (!shouldTryToShowRateOffer)
        {
            return;
        }

        shouldTryToShowRateOffer = false;
        Save();
    }

    private IEnumerator ShowRateOffer()
    {
        // The schedule advances and is saved before the delay, so it moves on even if the UI never
        // opens.
        OnRateOfferShown();

        yield return new WaitForSecondsRealtime(0.3f);
        UiManagerBase.main.Show("RateOffer", false);
    }


    #endregion

    #region NoAdsOffer

    private bool ShouldShowNoAdsOffer(int currentLevel)
    {
        if (App.IsRecordMode())
        {
            return false;   // never show in record mode
        }

        // Requires ads on, IAPs on, and a no-ads purchase that is available but not yet bought.
        if (!AdManager.instance.AreAdsEnabled() 
            || !App.AreIapsEnabled() || IapManager.instance.IsNoAdsPurchased() || !IapManager.instance.IsNoAdsAvailable())
        {
            return false;
        }
        if (!AdManager.instance.ShouldShowInterstitialAd())
        {
            return false;
        }

        // Also requires the configured minimum level and no earlier showing this session.
        if (currentLevel >= Progression.instance.config.NoAdsOfferLevel &&
            !noAdsOfferShownThisSession)
        {
            return true;
        }
        
        return false;
    }

    private void OnNoAdsOfferShown()
    {
        noAdsOfferShownThisSession = true;
        // The session flag is not in the save file, so this call rewrites only the offer
        // schedules.
        Save();
    }

    private IEnumerator ShowNoAdsOffer()
    {
        OnNoAdsOfferShown();

        yield return new WaitForSecondsRealtime(0.3f);
        UiManagerBase.main.Show("NoAdsOffer", false);
    }

    #endregion


    #region InstagramOffer

    public bool ShouldShowInstagramOffer()
    {
        if (App.IsRecordMode())
        {
            return false;   // never show in record mode
        }
        
        if (!shouldTryToShowInstagramOffer)
        {
            return false;   // this means the player has accepted the offer or rejected it 2 times
        }

        if (LevelManager.instance.GetLevelNumber() >= nextInstagramOfferTryLevel)
        {
            return true;
        }
        
        return false;
    }

    public void OnShowInstagramOffer()
    {
        // shouldn't happen, just paranoid
        if (!shouldTryToShowInstagramOffer)
        {
            return;
        }
        
        // set next try level
        if (nextInstagramOfferTryLevel == INSTAGRAM_OFFER_FIRST_LEVEL && 
            LevelManager.instance.GetLevelNumber() < (INSTAGRAM_OFFER_SECOND_LEVEL - 5))
        {
            nextInstagramOfferTryLevel = INSTAGRAM_OFFER_SECOND_LEVEL;
        }
        else if (nextInstagramOfferTryLevel >= INSTAGRAM_OFFER_SECOND_LEVEL)
        {
            nextInstagramOfferTryLevel += INSTAGRAM_OFFER_LONG_TERM_INTERVAL;
        }
        else
        {
            shouldTryToShowInstagramOffer = false;
        }

        Save();
    }

    public void OnInstagramOfferAccepted()
    {
        shouldTryToShowInstagramOffer = false;
        Save();
    }

    #endregion
    

    private void OnInit()
    {
        // At most one offer per Init event, and the rate offer wins when both are due.
        if (ShouldShowRateOffer(LevelManager.instance.GetLevelNumber()))
        {
            StartCoroutine(ShowRateOffer());
        }
        else if (ShouldShowNoAdsOffer(LevelManager.instance.GetLevelNumber()))
        {
            StartCoroutine(ShowNoAdsOffer());
        }
    }

    public bool ShouldShowSkinOffer()
    {
        return false;
    }

    public void OnShowSkinOffer()
    {
        skinOfferCooldown = 3;
    }

    public bool ShouldShowSmallNoAdsOffer()
    {
        if (App.IsRecordMode())
        {
            return false;   // never show in record mode
        }
        
        // Same purchase and ad conditions as the no-ads offer, but gated by the countdown instead
        // of level and session.
        return AdManager.instance.AreAdsEnabled() && App.AreIapsEnabled()
            && IapManager.instance.IsNoAdsAvailable() && !IapManager.instance.IsNoAdsPurchased()
            && smallNoAdsOfferCooldown < 0;
    }

    public void OnShowSmallNoAdsOffer()
    {
        // Restarts the countdown at a random value from DRandom.Range(7, 13).
        smallNoAdsOfferCooldown = DRandom.Range(7, 13);
    }

    private void OnStart()
    {
        // Runs once for each Progression.Start event.
        skinOfferCooldown--;
        smallNoAdsOfferCooldown--;
    }
}
