/*
 * Places and sizes this rect to match the device's safe area, turning screen pixels into canvas
 * units by the parent scaler's height ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class SafeAreaIndicator : MonoBehaviour
{
    void Start()
    {
        RectTransform transform = GetComponent<RectTransform>();
        Rect safeArea = Screen.safeArea;
        float scale = GetCanvasScale();
        transform.anchoredPosition = new Vector2(safeArea.x, safeArea.y) * scale;
        transform.sizeDelta = new Vector2(safeArea.width, safeArea.height) * scale;
    }

    float GetCanvasScale()
    {
        CanvasScaler scaler = this.GetComponentInParent<CanvasScaler>();

        if (scaler)
        {
            // Example: reference height 1280 on a 2560-pixel screen gives 0.5. With no scaler,
            // pixels are used as they are.
            return scaler.referenceResolution.y / Screen.height;
        }
        else
        {
            return 1;
        }
    }

}
