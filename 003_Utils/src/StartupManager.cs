/*
 * Boots the app from the startup scene. Its Start coroutine waits until the preferences instance
 * exists, then applies the frame rate, vsync, ambient lighting and sleep settings. It queues
 * DOTween setup and shader warm-ups with the resource loader and hands over to the scene
 * transition manager, which processes that queue before loading the game scene. The static flag
 * reports that this hand-over has happened.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

public class StartupManager : MonoBehaviour
{
    private static bool initialized;

    [SerializeField]
    private ShaderVariantCollection shaderVariantCollection;

    private ShaderVariantCollection[] additionalShaderVariantCollections;

    private IEnumerator Start()
    {
        // Uses Unity's bool conversion, so a destroyed preferences object also counts as missing.
        while (!Preferences.instance)
        {
            yield return new WaitForEndOfFrame();
        }
        
        Init();
        LoadResources();
        
        SceneTransitionManager.instance.TransitionFromStartupSceneToGameScene();

        // Set as soon as the transition has started, not when it completes.
        initialized = true;
    }

    private static void Init()
    {
        // Targets 120 fps where the app reports high frame rates as supported, and 60 otherwise.
        Application.targetFrameRate = App.IsHighFrameRateSupported() ? 120 : 60;
        QualitySettings.vSyncCount = 1;
        RenderSettings.ambientMode = AmbientMode.Flat;

        if (App.ShouldPreventDeviceSleeping())
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    private void LoadResources()
    {
        // Init DoTween
        ResourceManager.instance.AddToLoadingQueue(() =>
        {
            const int tweenersCapacity = 400;
            const int sequencesCapacity = 150;
            DOTween.Init(false, true, LogBehaviour.Default);
            DOTween.SetTweensCapacity(tweenersCapacity, sequencesCapacity);
        }, "DOTween", uint.MaxValue);

        // Warmup default Shader variants
        if (shaderVariantCollection)
        {
            ResourceManager.instance.AddToLoadingQueue(() => { shaderVariantCollection.WarmUp(); },
                "Default Shader variants");
        }

        // The lambda below captures this array; null entries are skipped when the queue runs.
        var additionalShaderVariantCollections = App.GetAdditionalShaderVariantCollections();

        if (additionalShaderVariantCollections is { Length: > 0 })
        {
            ResourceManager.instance.AddToLoadingQueue(() =>
            {
                for (var i = 0; i < additionalShaderVariantCollections.Length; i++)
                {
                    if (additionalShaderVariantCollections[i])
                    {
                        additionalShaderVariantCollections[i].WarmUp();
                    }
                }
            }, "Additional Shader variants");
        }
    }

    public static bool IsInitialized()
    {
        return initialized;
    }
}
