using Events.Core;
using UnityEngine;

public class LightManager : MonoBehaviour {
    private bool lightsInitialized;

    // Start is called before the first frame update
    void Start() {
        // Lights change only when the Init event is raised, not at Start.
        EventManager.instance.AddListener<Init>(this, OnInit);
    }

    private void OnInit() {
        try {
            if (lightsInitialized == false) {
                // Let lights forced to vertex level pick their render mode automatically
                var lights = FindObjectsOfType<Light>();
                for (int i = 0; i < lights.Length; ++i) {
                    // Only lights set to ForceVertex are changed. All others keep their mode.
                    if (lights[i].renderMode == LightRenderMode.ForceVertex) {
                        lights[i].renderMode = LightRenderMode.Auto;
                    }
                }
            }
        }
        catch (System.Exception) {
        }
    }
}
