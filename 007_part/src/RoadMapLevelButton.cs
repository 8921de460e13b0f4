/*
 * Sets up one level node on the road map by comparing its own number with the player's current
 * level. A lower number shows the node as finished, an equal one as current, and a higher one as
 * locked. The current node also gets a looping pulse on its circle sprite. Init can run again on
 * the same object: it first stops any running tweens, then restores the circle's scale and alpha
 * from values captured on the first call.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class RoadMapLevelButton : MonoBehaviour
{
    // Shifting circle size animation
    private float initialCircleScale = -1f;
    private float initialCircleAlpha = -1f;
    private int number;
    private TextMeshPro text;
    private Transform circle;

    public void Init(int buttonNumber, int levelNumber)
    {
        bool isCurrent = buttonNumber == levelNumber;
        // Only the Current or Unlocked label is looked up, so a locked button still finds the
        // Unlocked text object but never writes to it.
        text = transform.Find("Top").Find(isCurrent ? "Current" : "Unlocked").Find("Text").GetComponent<TextMeshPro>();

        number = buttonNumber;

        // For example, with the player on level 5, button 3 shows Unlocked top and Finished
        // bottom, button 5 shows both Current parts, and button 7 shows Locked top and Unfinished
        // bottom.
        bool isLocked = buttonNumber > levelNumber;
        if (!isLocked)
        {
            text.text = buttonNumber.ToString();
        }
        transform.Find("Top").Find("Locked").gameObject.SetActive(isLocked);
        transform.Find("Top").Find("Unlocked").gameObject.SetActive(!isLocked && !isCurrent);
        transform.Find("Top").Find("Current").gameObject.SetActive(isCurrent);

        bool isCompleted = buttonNumber < levelNumber;
        transform.Find("Bottom").Find("Finished").gameObject.SetActive(isCompleted);
        transform.Find("Bottom").Find("Unfinished").gameObject.SetActive(!isCompleted && !isCurrent);
        transform.Find("Bottom").Find("Current").gameObject.SetActive(isCurrent);

        circle = transform.Find("Circle");
        // Stopping both the transform and sprite tweens ensures a button that was current earlier
        // stops pulsing when it is re-initialised for another level.
        circle.DOKill();
        circle.GetComponent<SpriteRenderer>().DOKill();
        circle.gameObject.SetActive(buttonNumber == levelNumber);
        if (initialCircleScale == -1)
        {
            initialCircleScale = circle.localScale.x;
            initialCircleAlpha = circle.GetComponent<SpriteRenderer>().color.a;
        }
        if (buttonNumber == levelNumber)
        {
            InitCircleAnimation();
        }
    }

    public int GetNumber()
    {
        return number;
    }

    private void InitCircleAnimation()
    {
        float duration = 0.5f;
        float scaleMultiplier = 1.75f;
        // Reset to the captured scale and alpha, then grow to 1.75x (e.g. 1 to 1.75) while fading
        // out every 0.5 s; SetUpdate(true) keeps it running when timeScale is 0.
        circle.localScale = new Vector3(initialCircleScale, initialCircleScale, initialCircleScale);
        SpriteRenderer sprite = circle.GetComponent<SpriteRenderer>();
        Color color = sprite.color;
        color.a = initialCircleAlpha;
        sprite.color = color;
        circle.DOScale(initialCircleScale * scaleMultiplier, duration).SetEase(Ease.OutQuad).SetUpdate(true).SetLoops(-1);
        sprite.DOFade(0f, duration).SetEase(Ease.InQuad).SetUpdate(true).SetLoops(-1);
    }
}
