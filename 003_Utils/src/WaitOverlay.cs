/*
 * A UiElement that returns true for every back press, reporting it as handled while this overlay
 * is the element asked.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitOverlay : UiElement
{
    public override bool HandleBackButton()
    {
        return true;
    }
}
