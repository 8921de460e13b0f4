using UnityEngine;


public class VortexConfig : ScriptableObject
{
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

  [SerializeField]
  VortexAdManager.VortexAdData[] defaultAdData;

  public string             DefaultStorePath { get { return defaultStorePath; } }
  
  public string             DefaultDownloadPath { get { return defaultDownloadPath; } }

  public VortexAdManager.VortexAdData[] DefaultAdData { get { return defaultAdData; } }
}
