/*
 * Sets the timer label's text at once and tweens its color over one second.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class LevelTimer : UiElement
{
    [SerializeField] private TextMeshProUGUI text;

    public void SetText(string text)
    {
        this.text.text = text;
    }

    public void SetColor(Color color)
    {
        text.DOColor(color, 1f);
    }
}
