/*
 * UI element that writes a given string into its assigned TextMeshPro label.
 */
using UnityEngine;

using TMPro;

public class TimeCount : UiElement
{
    [SerializeField]
    TextMeshProUGUI text;

    public void SetText(string text)
    {
        this.text.text = text;
    }
}
