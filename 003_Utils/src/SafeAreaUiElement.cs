using UnityEngine;
using UnityEngine.UI;

public class SafeAreaUiElement : MonoBehaviour
{
    private const float ANDROID_NOTCHED_MARGIN_OFFSET = 0;
    private const float IOS_NOTCHED_MARGIN_OFFSET = 0;
    private const float NOTCHED_MARGIN_OFFSET_REFERENCE_HEIGHT = 1280;
    private RectTransform rectTransform;

    public void Adjust()
    {
        rectTransform = GetComponent<RectTransform>();
        Rect safeArea = GetSafeArea();
        float top = Screen.height - safeArea.yMax;
        float bottom = safeArea.yMin;
        float left = safeArea.xMin;
        float right = Screen.width - safeArea.xMax;
        float canvasScale = GetCanvasScale();
        top *= canvasScale;
        bottom *= canvasScale;
        left *= canvasScale;
        right *= canvasScale;
        AdjustTop(top);
        AdjustBottom(bottom);
        AdjustLeft(left);
        AdjustRight(right);
    }

    private void AdjustTop(float offset)
    {
        if (offset == 0 || rectTransform.anchorMax.y != 1)
        {
            return;
        }
        if (rectTransform.anchorMin.y == rectTransform.anchorMax.y)
        {
            AddPosition(0, -offset + GetNotchedMarginOffset());
        }
        else
        {
            AddOffsetMax(0, -offset + GetNotchedMarginOffset());
        }
    }

    private void AdjustBottom(float offset)
    {
        if (offset == 0 || rectTransform.anchorMin.y != 0)
        {
            return;
        }
        if (rectTransform.anchorMin.y == rectTransform.anchorMax.y)
        {
            AddPosition(0, offset);
        }
        else
        {
            AddOffsetMin(0, offset);
        }
    }

    private void AdjustLeft(float offset)
    {
        if (offset == 0 || rectTransform.anchorMin.x != 0)
        {
            return;
        }
        if (rectTransform.anchorMin.x == rectTransform.anchorMax.x)
        {
            AddPosition(offset, 0);
        }
        else
        {
            AddOffsetMin(offset, 0);
        }
    }

    private void AdjustRight(float offset)
    {
        if (offset == 0 || rectTransform.anchorMax.x != 1)
        {
            return;
        }
        if (rectTransform.anchorMin.x == rectTransform.anchorMax.x)
        {
            AddPosition(-offset, 0);
        }
        else
        {
            AddOffsetMax(-offset, 0);
        }
    }

    private void AddPosition(float x, float y)
    {
        var pos = rectTransform.anchoredPosition;
        pos.x += x;
        pos.y += y;
        rectTransform.anchoredPosition = pos;
    }

    private void AddOffsetMin(float x, float y)
    {
        var min = rectTransform.offsetMin;
        min.x += x;
        min.y += y;
        rectTransform.offsetMin = min;
    }

    private void AddOffsetMax(float x, float y)
    {
        var max = rectTransform.offsetMax;
        max.x += x;
        max.y += y;
        rectTransform.offsetMax = max;
    }

    private static Rect GetSafeArea()
    {
        return Screen.safeArea;
    }

    private float GetCanvasScale()
    {
        CanvasScaler scaler = GetComponentInParent<CanvasScaler>();
        if (scaler)
        {
            return (scaler).referenceResolution.y / Screen.height;
        }
        return 1;
    }

    private float GetNotchedMarginOffset()
    {
        float notchedMarginOffset = 0;
#if UNITY_ANDROID
        notchedMarginOffset = ANDROID_NOTCHED_MARGIN_OFFSET;
#elif UNITY_IOS
    notchedMarginOffset = IOS_NOTCHED_MARGIN_OFFSET;
#endif
        CanvasScaler scaler = GetComponentInParent<CanvasScaler>();
        if (!scaler)
        {
            return notchedMarginOffset;
        }
        return notchedMarginOffset * (scaler).referenceResolution.y / NOTCHED_MARGIN_OFFSET_REFERENCE_HEIGHT;
    }
}
