/*
 * Exposes the shared UI config asset and registers itself as the static instance in Start, so
 * other UI can read settings through it.
 */
using UnityEngine;

public class CommonUi : MonoBehaviour {
    public static CommonUi instance;
    public CommonUiConfig Config => config;

    [SerializeField]
    CommonUiConfig config;

    void Start() {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    public bool ShouldShowLevelRewardsMultiplier() {
        return config.showLevelRewardsMultiplier;
    }
}
