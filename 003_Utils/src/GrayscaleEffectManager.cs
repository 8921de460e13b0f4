/*
 * When the recording-cursor config flag is set, registers a debug shortcut that flips a grayscale
 * flag and adds or removes GrayscaleEffect on every camera that exists at that moment.
 */
using UnityEngine;

public class GrayscaleEffectManager : MonoBehaviour
{

    private bool grayscale;

    private void Start()
    {
        if (App.GetShortcutsConfig().recordingCursor)
        {
            DebugShortcuts.Add(KeyCode.C, "Toggle grayscale", Toggle);
        }
    }

    private void Toggle()
    {
        grayscale = !grayscale;

        // Cameras created after a toggle get no effect until the next toggle. The null checks keep
        // a camera from getting a second component or a missing one destroyed.
        var cameras = FindObjectsOfType<Camera>();
        for (var i = 0; i < cameras.Length; i++)
        {
            var component = cameras[i].GetComponent<GrayscaleEffect>();
            if (grayscale)
            {
                if (component == null)
                {
                    cameras[i].gameObject.AddComponent<GrayscaleEffect>();
                }
            }
            else
            {
                if (component != null)
                {
                    Destroy(component);
                }
            }
        }
    }
}
