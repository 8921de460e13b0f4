/*
 * Asset holding the switches and first-run data VortexAdManager reads at start: whether it runs at
 * all, whether it goes online, default store and download addresses, the default ad list and an
 * optional server address.
 */
using UnityEngine;


public class VortexConfig : ScriptableObject
{
  /// <summary>
  /// When false, VortexAdManager stops in Start and never registers for events.
  /// </summary>
  [SerializeField]
  bool                      enable                  = true;

  [SerializeField]
  bool                      online                  = true;

  public bool               Enable { get { return enable; } }
  public bool               Online { get { return online; } }

  [SerializeField]
  string                    defaultStorePath;
	
  [SerializeField]
  string                    defaultDownloadPath;

  /// <summary>
  /// Used as the ad list on first run, or after a save of an old version is found.
  /// </summary>
  [SerializeField]
  VortexAdManager.VortexAdData[] defaultAdData;

  // Server address; when set, it replaces the fixed address of the target store.
  [SerializeField]
  string                    serverUrl;

  public string             ServerUrl { get { return serverUrl; } }

  public string             DefaultStorePath { get { return defaultStorePath; } }
  
  public string             DefaultDownloadPath { get { return defaultDownloadPath; } }

  public VortexAdManager.VortexAdData[] DefaultAdData { get { return defaultAdData; } }
}
