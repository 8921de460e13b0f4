/*
 * Scrolls a RectTransform to the right of its starting anchored position at 10 units per unscaled
 * second, jumping back by 197 so the motion loops. It runs only while the object is active in the
 * hierarchy and its parent Canvas is enabled.
 */
using UnityEngine;

public class BuiltInShopBackgroundGemGroup : MonoBehaviour {

    const float SPEED = 10;
    const float MAX_MOVEMENT = 197;

    float currentMovement;
    
    RectTransform rect;
    
    Vector2 initialPosition;
    
    private void Start() {
        rect = GetComponent<RectTransform>();
        initialPosition = rect.anchoredPosition;
    }

    private void Update() {
        if (!IsActive()) {
            return;
        }
        currentMovement += SPEED * GameTime.UnscaledDeltaTime;
        if (currentMovement > MAX_MOVEMENT) {
            // Subtracting keeps the overshoot instead of snapping to zero. For example, 198
            // becomes 1, so the loop stays smooth.
            currentMovement -= MAX_MOVEMENT;
        }
        var pos = initialPosition;
        pos.x += currentMovement;
        rect.anchoredPosition = pos;
    }

    Canvas canvas;
    bool canvasInitialized;
    
    bool IsActive() {
        if (!canvasInitialized) {
            // Looked up once and cached. Passing true also finds a Canvas on an inactive parent.
            canvas = GetComponentInParent<Canvas>(true);
            canvasInitialized = true;
        }
        return gameObject.activeInHierarchy && canvas.enabled;
    }
    
}
