/*
 * Keeps a list of promotional ads for other games in a local save file, refreshes it from a
 * server, downloads the ads' video files and picks one to show after game init events. On Init it
 * loads the save or the config defaults. When online it also starts RefreshData and DownloadAds,
 * which share downloadHandlerRemainingTimeForLoop; Update counts that value down. Each init event
 * runs OnInitInternal, which finds the VortexAd, chooses an ad by weight and runs ShowGameAd. A
 * progression start cancels both coroutines and hides the ad. Clicks and shows change per-ad
 * state, which is saved at once.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using GameAnalyticsSDK.Utilities;
using Object = UnityEngine.Object;

/// <summary>
/// Real Order
/// - Download Manifest from Server
/// - Check Manifest from local version and decide what to download
/// - Download missing files
/// </summary>
public class VortexAdManager : MonoBehaviour
{
  /***********************************|  Const  |**********************************/

  const int                           MAX_AD_SHOW_COUNT                   = int.MaxValue;
  /// <summary>
  /// Least time, in real seconds, between the start of polling in OnInitInternal and the ad
  /// appearing; time spent polling counts toward it.
  /// </summary>
  const float                         AD_DELAY                            = 0.25f;
  /// <summary>
  /// Seconds between RefreshData attempts, used only after a network error.
  /// </summary>
  const float                         REFRESH_DATA_INTERVAL               = 5f;
  /// <summary>
  /// Seconds DownloadAds waits after a failed download before asking for the next file.
  /// </summary>
  const float                         DOWNLOAD_ADS_INTERVAL               = 7f;
  /// <summary>
  /// Polling step, in seconds, while OnInitInternal waits for an ad file to become ready.
  /// </summary>
  const float                         CHECK_ADS_EXIST_INTERVAL            = 0.2f;

  /// <summary>
  /// Written into every save. Load resets to the config defaults when the file holds version 0 or
  /// 1.
  /// </summary>
  const int                           SAVE_FILE_VERSION                   = 2;
  const string                        SAVE_FILE_NAME                      = "vortex.bin";

  /**********************************|  Static  |**********************************/

  public static VortexAdManager       instance;

  /**********************************| Variable |**********************************/

  /*---------------------------- Unity Inspector -----------------------------*/

  [SerializeField]
  VortexConfig                        config;

  /*------------------------------ Common Data -------------------------------*/

  bool                                isEnabled;
  /// <summary>
  /// When false, Init makes no server requests, and the manager runs on saved or default data only.
  /// </summary>
  bool                                isOnline;

  /// <summary>
  /// One promoted ad. installed and adFileExisted are not saved; they are recomputed whenever the
  /// list is loaded, reset or refreshed. probability is the weight used for both show and download
  /// choice.
  /// </summary>
  [Serializable]
  public class VortexAdData
  {
    public string                     gameName;
    /// <summary>
    /// Lets Unity fill gameId from assets that stored it under the name gamePackage.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("gamePackage")]
    public string                     gameId;
    public string                     gameStoreSuffix;
    public string                     adId;
    public int                        probability         = 1;
    public bool                       clicked;
    public int                        showCount;
    public bool                       installed;
    public bool                       adFileExisted;
  }

  /// <summary>
  /// Current ad list. A server refresh replaces it whole, carrying over clicked and showCount by
  /// gameId.
  /// </summary>
  VortexAdData[]                      vortexAdDataList;

  /*------------------------------- Save Data --------------------------------*/

  string                              storePath;
  string                              downloadPath;
  /// <summary>
  /// Entity tag of the last server answer, sent back as If-None-Match so an unchanged config
  /// returns 304.
  /// </summary>
  string                              eTag;
  /// <summary>
  /// Set once a server config has been parsed. DownloadAds does nothing until it is true.
  /// </summary>
  bool                                hasReceivedConfigFromServer;

  /*-------------------------------- Internal --------------------------------*/

  VortexAd                            ad;

  /// <summary>
  /// Seconds until DownloadAds may request the next file; below zero means now. Update lowers it
  /// each frame, and RefreshData sets it to -1 to end a pending wait.
  /// </summary>
  float                               downloadHandlerRemainingTimeForLoop;
  /// <summary>
  /// True while a DownloadAds loop runs. It keeps RefreshData from starting a second loop and lets
  /// OnInitInternal stop waiting once nothing is left to download.
  /// </summary>
  bool                                isDownloadHandlerActive;

  Coroutine                           onInitInternalCoroutine;
  Coroutine                           showGameAdCoroutine;
  /// <summary>
  /// Real seconds since OnInitInternal began waiting for an ad; ShowGameAd later tops this up to
  /// AD_DELAY.
  /// </summary>
  float                               timePassedFromInit;
  /// <summary>
  /// Number of init events since start, used on one store to show the ad only on every Nth init.
  /// </summary>
  int                                 initCount;

  /**********************************| Functions |*********************************/

  void Awake()
  {
    Singleton.Singleton.SetInstance(this, ref instance);
  }

  void Start()
  {
    isEnabled           = config.Enable;
    isOnline            = config.Online;
    initCount           = 0;

    // A disabled manager never registers for events, so no ad is ever chosen or shown.
    if (false == isEnabled)
    {
      return;
    }
    
    // Init runs later, through the resource loading queue.
    ResourceManager.instance.AddToLoadingQueue(Init, GetType());
  }

  void Init()
  {
    EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
    EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);

    // Load must come first, because both coroutines and the event handlers read vortexAdDataList.
    Load();

    if (isOnline)
    {
      // Downloaded videos are written into this folder, so it must exist before DownloadAds
      // starts.
      if(!Directory.Exists(Application.persistentDataPath + "/Vortex"))
      {
        Directory.CreateDirectory(Application.persistentDataPath + "/Vortex");
      }

      StartCoroutine(RefreshData());
      // Runs alongside RefreshData. It downloads only if the save already held a server config;
      // otherwise RefreshData starts it after the first successful answer.
      StartCoroutine(DownloadAds());
    }
  }

  void Update()
  {
    // Uses unscaled time, so pausing or slowing the game does not stretch the download retry wait.
    downloadHandlerRemainingTimeForLoop -= GameTime.UnscaledDeltaTime;
  }

  public void OnClick(VortexAdData vortexAdData)
  {
    // A clicked ad is no longer offered for show or download, and the flag is saved at once so
    // this holds across sessions.
    vortexAdData.clicked  = true;
    Save();

    VortexAnalytics.OnVortexAdClick(vortexAdData.gameId, vortexAdData.adId);

    ad.gameObject.SetActive(false);
    // The store address from the config or server, plus the ad's own suffix, forms the page that
    // is opened.
    Application.OpenURL(storePath + vortexAdData.gameStoreSuffix);
  }

  /// <summary>
  /// Returns the bundled copy under streaming assets if present, else the downloaded copy under
  /// persistent data, else null.
  /// </summary>
  public static string GetAdFileLocation(string adId)
  {
    bool streamingFoldExists  = Directory.Exists(Application.streamingAssetsPath + "/Vortex/");
    bool streamingFileExists  = File.Exists(Application.streamingAssetsPath       + "/Vortex/" + adId);
    
    if (streamingFoldExists && streamingFileExists)
    {
      return Application.streamingAssetsPath + "/Vortex/" + adId;
    }

    bool persistentFoldExists = Directory.Exists(Application.persistentDataPath    + "/Vortex/");
    bool persistentFileExists = File.Exists(Application.persistentDataPath         + "/Vortex/" + adId);
    
    if (persistentFoldExists && persistentFileExists)
    {
      return Application.persistentDataPath + "/Vortex/" + adId;
    }

    return null;
  }

	public static void OnImpression(VortexAdData vortexAdData)
	{
		VortexAnalytics.OnVortexAdImpression(vortexAdData.gameId, vortexAdData.adId);
	}

  /// <summary>
  /// ShowAd and HideAd change only the CanvasGroup alpha; the object's active state is left as it
  /// is.
  /// </summary>
  public void ShowAd()
  {
    if(ad == null || !isEnabled)
    {
      return;
    }

    ad.GetComponent<CanvasGroup>().alpha = 1f;
  }

  public void HideAd()
  {
    if(ad == null || !isEnabled)
    {
      return;
    }
    ad.GetComponent<CanvasGroup>().alpha = 0f;
  }

  /**********************************|  Events |***********************************/

  void OnInit()
  {
    // Counted before the coroutine starts, so the every-Nth-init check includes this init.
    ++initCount;
    onInitInternalCoroutine = StartCoroutine(OnInitInternal());
  }

  /// <summary>
  /// Cancels a pending or running show and hides the ad. Deactivating the ad also stops its own
  /// impression coroutine.
  /// </summary>
  void OnStart()
  {
    if (null != onInitInternalCoroutine)
    {
      StopCoroutine(onInitInternalCoroutine);
    }

    if (null != showGameAdCoroutine)
    {
      StopCoroutine(showGameAdCoroutine);
    }

    if (null != ad)
    {
      ad.gameObject.SetActive(false);
    }
  }

  /*********************************|  Load/Save  |********************************/

  void Load()
  {
    // With no save file, the config defaults are used and written at once, so later sessions find
    // a version 2 file.
    if (false == GameSave.Exists(SAVE_FILE_NAME))
    {
      InitFirstTime();
      Save();
      return;
    }

    GameSave    save  = new GameSave(GameSave.Type.READ, -1);

    save.Load(SAVE_FILE_NAME);

    // Older layouts are not read; they are replaced by the config defaults.
    if (save.GetVersion() == 0 || save.GetVersion() == 1)
    {
      InitFirstTime();
      Save();
      return;
    }

    // Read in exactly the order Save writes, so a change to one must be mirrored in the other.
    storePath                   = save.ReadString();
    downloadPath                = save.ReadString();
    eTag                        = save.ReadString();
    hasReceivedConfigFromServer = save.ReadBool();

    // Vortex Ads
    int count                   = save.ReadInt();
    vortexAdDataList            = new VortexAdData[count];
    for (int i = 0; i < count; ++i)
    {
      vortexAdDataList[i]                   = new VortexAdData();
      vortexAdDataList[i].adId              = save.ReadString();
      vortexAdDataList[i].probability       = save.ReadInt();
      vortexAdDataList[i].gameName          = save.ReadString();
      vortexAdDataList[i].gameId            = save.ReadString();
      vortexAdDataList[i].gameStoreSuffix   = save.ReadString();
      vortexAdDataList[i].clicked           = save.ReadBool();
      vortexAdDataList[i].showCount         = save.ReadInt();
      // Computed fresh rather than read, since the game may have been installed, or the file
      // removed, since the last save.
      vortexAdDataList[i].installed         = Utils.OS.IsGameInstalled(vortexAdDataList[i].gameId);
      vortexAdDataList[i].adFileExisted     = IsAdFileExists(vortexAdDataList[i].adId);
    }
  }

  void InitFirstTime()
  {
    storePath                   = config.DefaultStorePath;
    downloadPath                = config.DefaultDownloadPath;
    eTag                        = "";
    hasReceivedConfigFromServer = false;

    // The config's own array becomes the list, and the loop below sets each entry's per-ad state.
    vortexAdDataList            = config.DefaultAdData;
    for (int i = 0; i < vortexAdDataList.Length; ++i)
    {
      // Asks Utils.DFile to copy the bundled video under Vortex/ into persistent data before the
      // file's existence is checked.
      InitStreamingAd(vortexAdDataList[i].adId);

      vortexAdDataList[i].clicked           = false;
      vortexAdDataList[i].showCount         = 0;
      vortexAdDataList[i].installed         = Utils.OS.IsGameInstalled(vortexAdDataList[i].gameId);
      vortexAdDataList[i].adFileExisted     = IsAdFileExists(vortexAdDataList[i].adId);
    }
  }

  void Save()
  {
    GameSave    save  = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);

    save.WriteString(storePath);
    save.WriteString(downloadPath);
    save.WriteString(eTag);
    save.WriteBool(hasReceivedConfigFromServer);
    save.WriteInt(vortexAdDataList.Length);
    for (int i = 0; i < vortexAdDataList.Length; ++i)
    {
      save.WriteString(vortexAdDataList[i].adId);
      save.WriteInt(vortexAdDataList[i].probability);
      save.WriteString(vortexAdDataList[i].gameName);
      save.WriteString(vortexAdDataList[i].gameId);
      save.WriteString(vortexAdDataList[i].gameStoreSuffix);
      save.WriteBool(vortexAdDataList[i].clicked);
      save.WriteInt(vortexAdDataList[i].showCount);
    }

    save.Save(SAVE_FILE_NAME, false);
  }

  /**********************************|  Update |***********************************/

  IEnumerator RefreshData()
  {
    // With no server address the coroutine ends, and the list stays as loaded.
    if (string.IsNullOrEmpty(GetVortexUrl()))
    {
      yield break;
    }

    WaitForSeconds      interval = new WaitForSeconds(REFRESH_DATA_INTERVAL);

    // The query carries the app identifier, the app version and the store name from GetPlatform.
    string refreshUrl = GetVortexUrl() + "?";
    refreshUrl       += "app="  + GetGameId()     + "&";
    refreshUrl       += "ver="  + Application.version + "&";
    refreshUrl       += "plt="  + GetPlatform();

    // Only a network error repeats the request after REFRESH_DATA_INTERVAL. Any HTTP answer,
    // success or not, breaks out and ends the coroutine.
    while(true)
    {
      using (UnityWebRequest webRequest = UnityWebRequest.Get(refreshUrl))
      {
        if (false == string.IsNullOrEmpty(eTag))
        {
          webRequest.SetRequestHeader("If-None-Match", eTag);
        }

        yield return webRequest.SendWebRequest();

        // Connection Problem
        if (false == webRequest.isNetworkError)
        {
          if (webRequest.responseCode == 200) // Success
          {
            string data                     = webRequest.downloadHandler.text;

            // The tag is replaced only when the server sends one; otherwise the old tag is kept.
            if (null != webRequest.GetResponseHeader("ETag"))
            {
              eTag                          = webRequest.GetResponseHeader("ETag");
            }

            // Key str sets storePath, dl sets downloadPath and ads replaces the ad list. A key
            // that is absent leaves the current value.
            var jDict                       = GA_MiniJSON.Deserialize(data) as System.Collections.Generic.IDictionary<string, object>;
            
            System.Collections.Generic.IDictionary<string, object> jDictToken;
            
            if (jDict.ContainsKey("str"))
            {
              storePath                     = (string)jDict["str"];

            }

            if (jDict.ContainsKey("dl"))
            {
              downloadPath                  = (string)jDict["dl"];
            }
            
            // Each entry starts from a new VortexAdData, so a missing prob stays 1 and missing
            // strings stay null.
            if (jDict.ContainsKey("ads"))
            {
              var jDictTokenArray                                 = jDict["ads"] as System.Collections.Generic.IList<object>;
              var newVortexAdDatas                                = new VortexAdData[jDictTokenArray.Count];
              for (int i = 0; i < jDictTokenArray.Count; i++)
              {
                jDictToken          = jDictTokenArray[i] as System.Collections.Generic.IDictionary<string, object>;
                newVortexAdDatas[i] = new VortexAdData();

                if (jDictToken.ContainsKey("adId"))
                {
                  newVortexAdDatas[i].adId              = (string)jDictToken["adId"];
                }

                if (jDictToken.ContainsKey("prob"))
                {
                  newVortexAdDatas[i].probability       = int.Parse(jDictToken["prob"].ToString());
                }

                if (jDictToken.ContainsKey("gName"))
                {
                  newVortexAdDatas[i].gameName          = (string)jDictToken["gName"];
                }

                if (jDictToken.ContainsKey("gId"))
                {
                  newVortexAdDatas[i].gameId            = (string)jDictToken["gId"];
                }

                if (jDictToken.ContainsKey("strSuff"))
                {
                  newVortexAdDatas[i].gameStoreSuffix   = (string)jDictToken["strSuff"];
                }

                // Matched by gameId, not adId, so a new video for the same game keeps that game's
                // clicked flag and show count.
                VortexAdData dataFromFile               = vortexAdDataList.FirstOrDefault(t => newVortexAdDatas[i].gameId == t.gameId);
                if (null != dataFromFile)
                {
                  newVortexAdDatas[i].clicked           = dataFromFile.clicked;
                  newVortexAdDatas[i].showCount         = dataFromFile.showCount;
                }
                else
                {
                  newVortexAdDatas[i].clicked           = false;
                  newVortexAdDatas[i].showCount         = 0;
                }

                newVortexAdDatas[i].installed           = Utils.OS.IsGameInstalled(newVortexAdDatas[i].gameId);
                newVortexAdDatas[i].adFileExisted       = IsAdFileExists(newVortexAdDatas[i].adId);
              }

              vortexAdDataList                        = newVortexAdDatas;
            }

            // Set even when the answer held no ads key, which lets DownloadAds run on the existing
            // list.
            hasReceivedConfigFromServer               = true;

            Save();

            // Starts fetching files for new entries unless a download loop is already running.
            if (false == isDownloadHandlerActive)
            {
              StartCoroutine(DownloadAds());
            }
          }
          else if (webRequest.responseCode != 304 /* 304: Content not modified, do nothing*/)
          {
            // Any other status code is reported, and the current list is kept.
            Analytics.SendError("RefreshData\n" + webRequest.responseCode.ToString() + " \n " + webRequest.downloadHandler.text + "\n" + webRequest.error);
          }

          // Ends any retry wait in DownloadAds, so it tries again at once with the refreshed
          // paths.
          downloadHandlerRemainingTimeForLoop       = -1f;

          // Close connection
          webRequest.Dispose();
          break;
        }
      }
      yield return interval;
    }
  }

  IEnumerator DownloadAds()
  {
    // Without a received server config or a download address, nothing is fetched and
    // isDownloadHandlerActive stays false.
    if(hasReceivedConfigFromServer)
    {
      if(string.IsNullOrEmpty(downloadPath))
      {
        yield break;
      }

      WaitForEndOfFrame frame                       = new WaitForEndOfFrame();

      isDownloadHandlerActive                       = true;
      // -1 makes the first file be requested on the first pass.
      downloadHandlerRemainingTimeForLoop           = -1f;
      while (true)
      {
        if (downloadHandlerRemainingTimeForLoop < 0f)
        {
          // Picks the highest-weight ad still missing its file. When none remain, the loop ends
          // and the active flag is cleared.
          VortexAdData vortexAdData                 = GetNextAdForDownload();
          if (null == vortexAdData)
          {
            isDownloadHandlerActive                 = false;
            break;
          }
          
          // The ad id is appended to the download address and is also used as the local file name.
          string adUrl                              = downloadPath + vortexAdData.adId;
          bool responseErr                          = true;

          using (UnityWebRequest webRequest         = UnityWebRequest.Get(adUrl))
          {
            yield return webRequest.SendWebRequest();

            // Connection Problem
            responseErr                             = webRequest.isNetworkError;
            if (false == responseErr)
            {
              if (webRequest.responseCode == 200) // Success
              {
                BinaryWriter       writer           = new BinaryWriter(new FileStream(Application.persistentDataPath +  "/Vortex/" + vortexAdData.adId, FileMode.Create));
                writer.Write(webRequest.downloadHandler.data);
                writer.Close();

                // Makes the ad eligible for GetNextAdForShow and removes it from further
                // downloads.
                vortexAdData.adFileExisted          = true;

                Save();
              }
              else
              {
                Analytics.SendError("DownloadAds\n" + webRequest.responseCode.ToString() + " \n " + webRequest.downloadHandler.text + "\n" + webRequest.error);
                // Asked for again only after the retry interval, as after a connection problem.
                responseErr                         = true;
              }
            }

            // Close connection
            webRequest.Dispose();
          }

          if (responseErr)
          {
            // A failed file is chosen again after the wait, because its adFileExisted stays false.
            downloadHandlerRemainingTimeForLoop     = DOWNLOAD_ADS_INTERVAL;
          }
          else
          {
            downloadHandlerRemainingTimeForLoop     = -1f;
          }
        }

        // Update counts the time down.
        yield return frame;
      }
    }
  }
  
  IEnumerator OnInitInternal()
  {
    // Waits at least one frame, then checks each frame until a VortexAd, active or not, is found
    // under the object named Canvas.
    while (false == ad)
    {
      yield return 0;
      ad                = GameObject.Find("Canvas").GetComponentInChildren<VortexAd>(true);
    }
    
    // Hidden before the checks below, so an init that shows nothing leaves the ad off.
    ad.gameObject.SetActive(false);

    if (false == App.IsCrossPromotionEnabled() || IapManager.instance.IsNoAdsPurchased() || App.IsRecordMode())
    {
      yield break;
    }

    // Example: with an increment of 3, inits 3, 6 and 9 pass and the others end here. Other
    // stores, or no banner ads, skip this test.
    if (App.GetTargetStore() == App.Store.GOOGLE_PLAY && App.AreBannerAdsEnabled() && initCount % App.GetCrossPromotionLevelIncrement() != 0)
    {
      yield break;
    }

    timePassedFromInit                  = 0f;

    // If no file is ready yet, keeps polling while downloads are running. Once the download loop
    // has stopped and nothing is showable, no ad is shown for this init.
    VortexAdData vortexAdData           = GetNextAdForShow();
    while (null == vortexAdData)
    {
      if(false == isDownloadHandlerActive)
      {
        yield break;
      }

      yield return new WaitForSecondsRealtime(CHECK_ADS_EXIST_INTERVAL);
      timePassedFromInit               += CHECK_ADS_EXIST_INTERVAL;

      vortexAdData                      = GetNextAdForShow();
    }

    // Also waits for AdManager's delay to pass before the show starts.
    while(false == AdManager.instance.IsLessAggressiveAdsDelayOver())
    {
      yield return 0;
    }

    showGameAdCoroutine = StartCoroutine(ShowGameAd(vortexAdData));
  }

  IEnumerator ShowGameAd(VortexAdData vortexAdData)
  {
    VortexAnalytics.OnVortexAdReady(vortexAdData.gameId, vortexAdData.adId);

    ad.Init(vortexAdData);

    // One frame passes between Init and the checks below.
    yield return 0;

    while(MessageManager.instance.AskBool("IsRoadMapVisible"))
    {
      yield return 0;
    }

    WaitForEndOfFrame   frame = new WaitForEndOfFrame();
    // Tops the wait up to AD_DELAY. For example, 0.2 s spent polling leaves about 0.05 s here;
    // with no polling, the full 0.25 s runs.
    while (timePassedFromInit    < AD_DELAY)
    {
      timePassedFromInit                       += GameTime.UnscaledDeltaTime;

      yield return frame;
    }

    // Counted and saved before showing; IsAdAvailableToShow compares this count with
    // MAX_AD_SHOW_COUNT.
    ++vortexAdData.showCount;
    Save();

    ad.gameObject.SetActive(true);
    ad.Show();
  }
  
  VortexAdData GetNextAdForShow()
  {
    // Ads that cannot be shown get weight 0. The weights go to Utils.DRandom.Index, whose result
    // indexes the list.
    int[]   probabilities = new int[vortexAdDataList.Length];
    bool    shouldShow    = false;
    for (int i = 0; i < vortexAdDataList.Length; ++i)
    {
      probabilities[i]  = IsAdAvailableToShow(vortexAdDataList[i]) ? vortexAdDataList[i].probability : 0;

      if (probabilities[i] > 0)
      {
        shouldShow      = true;
      }
    }

    // Also null when the list is empty, or when every showable ad has probability 0 or less.
    if (false == shouldShow)
    {
      return null;
    }
    
    return vortexAdDataList[Utils.DRandom.Index(probabilities)];
  }

  VortexAdData GetNextAdForDownload()
  {
    // Picks the downloadable ad with the highest probability. The strict comparison keeps the
    // first of equal weights and skips weights of 0 or less; for example, 3, 5, 5 gives index 1.
    int     max   = 0;
    int     index = -1;
    for (int i = 0; i < vortexAdDataList.Length; ++i)
    {
      if(IsAdAvailableToDownload(vortexAdDataList[i]) && max < vortexAdDataList[i].probability)
      {
        max   = vortexAdDataList[i].probability;
        index = i;
      }
    }
    
    if (index != -1)
    {
      return vortexAdDataList[index];
    }

    return null;
  }

  /// <summary>
  /// Showing needs the file present and downloading needs it absent. Both exclude clicked and
  /// installed ads and ads for the running game's own id.
  /// </summary>
  static bool IsAdAvailableToShow(VortexAdData vortexAdData)
  {
    return !vortexAdData.clicked && vortexAdData.showCount < MAX_AD_SHOW_COUNT && !vortexAdData.installed && vortexAdData.adFileExisted && vortexAdData.gameId != GetGameId();
  }

  static bool IsAdAvailableToDownload(VortexAdData vortexAdData)
  {
    return !vortexAdData.clicked && vortexAdData.showCount < MAX_AD_SHOW_COUNT && !vortexAdData.installed && !vortexAdData.adFileExisted && vortexAdData.gameId != GetGameId();
  }

  /***********************************|  Utils  |**********************************/

  static bool IsAdFileExists(string adId)
  {
    if (Utils.DFile.StreamingAssetExists("Vortex/" + adId))
    {
      return true;
    }

    if (Utils.DFile.PersistentDataExists("Vortex/" + adId))
    {
      return true;
    }

    return false;
  }

  static void InitStreamingAd(string id)
  {
    Utils.DFile.CopyFromStreamingToPersistent("Vortex/" + id, "Vortex/" + id);
  }

  /// <summary>
  /// Store name sent as plt; any store not listed reports Undefined.
  /// </summary>
  static string GetPlatform()
  {
    switch (App.GetTargetStore())
    {
      case App.Store.APP_STORE:    return "AppStore";
      case App.Store.GOOGLE_PLAY:  return "GooglePlay";
      case App.Store.CAFE_BAZAAR:  return "CafeBazaar";
      case App.Store.MYKET:       return "Myket";
      case App.Store.UNDEFINED:   return "Undefined";
      default:                    return "Undefined";
    }
  }

  /// <summary>
  /// Reads the config through instance, so Awake must have set the singleton. A non-empty ServerUrl
  /// wins; otherwise the address depends on the target store, with a fallback for stores not
  /// listed.
  /// </summary>
  static string GetVortexUrl()
  {
    if (false == string.IsNullOrEmpty(instance.config.ServerUrl))
    {
      return instance.config.ServerUrl;
    }

    App.Store   store = App.GetTargetStore();
    switch (store)
    {
      case App.Store.UNDEFINED:
      case App.Store.APP_STORE:
      case App.Store.GOOGLE_PLAY:  return "https://203.0.113.10/configs";
      case App.Store.CAFE_BAZAAR:
      case App.Store.MYKET:       return "https://203.0.113.20/configs";
    }

    return "https://203.0.113.10/configs";
  }

  /// <summary>
  /// The running app's identifier, sent as app in the query and used to keep the game from
  /// promoting itself.
  /// </summary>
  static string GetGameId()
  {
    return Application.identifier;
  }
}
