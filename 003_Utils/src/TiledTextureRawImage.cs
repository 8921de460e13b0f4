/*
 * On enable, sets the RawImage's uvRect width from its own rect's aspect ratio and its current uv
 * height, so the texture repeats rather than stretches.
 */
using UnityEngine;
using UnityEngine.UI;

public class TiledTextureRawImage : MonoBehaviour
{
    private void OnEnable()
    {
        SizeToParent();
    }

    //http://answers.unity.com/answers/997404/view.html
    public void SizeToParent(float padding = 0)
    {
        RawImage image = GetComponent<RawImage>();
        RectTransform parent = image.GetComponent<RectTransform>();
        // A 400 by 200 rect with uv height 3 gives (2 / 2) * 3 = 3. The x, y and height of the
        // uvRect are kept.
        float ratio = ((parent.rect.width / parent.rect.height) / 2) * image.uvRect.height;
        image.uvRect = new Rect(image.uvRect.x, image.uvRect.y, ratio, image.uvRect.height);
    }
}
