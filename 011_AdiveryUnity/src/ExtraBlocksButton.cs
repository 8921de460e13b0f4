/*
 * Shown again on each core Init event; a click runs a rewarded ad whose callback grants 10 extra
 * blocks, hides the button and blocks further clicks.
 */
using UnityEngine;

public class ExtraBlocksButton : UiElement
{
    /// <summary>
    /// Cleared only in OnInit, so the reward can be taken once per Init.
    /// </summary>
    private bool clicked = false;

    private void Start()
    {
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
    }

    private void OnInit()
    {
        clicked = false;
        Ui.Show(GetComponent<CanvasGroup>(), false, true);
    }

    public void OnClick()
    {
        if (clicked)
            return;

        AdManager.instance.ShowRewardedAd("extra-blocks",
            () =>
            {
                LevelGenerator.instance.Player.AddExtraBlocks(10, false);
                Ui.Hide(GetComponent<CanvasGroup>(), false, true);
                clicked = true;
            });
    }
}
