/*
 * Shows the collected key count as a fraction of three, refreshed on the Init event and on each
 * KeyCountChanged event, such as those InventoryEffectsManager raises as key particles arrive.
 */
using Events;
using TMPro;
using Events.Core;
using Events.ChestRoom;
using UnityEngine;

public class KeyGroup : UiElement
{
    private bool listenersInitialized;

    private TextMeshProUGUI text;

    private int keyCount;

    /// <summary>
    /// Init only caches the text and subscribes; the number appears once an Init event arrives.
    /// </summary>
    public void Init()
    {
        text = base.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        if (!listenersInitialized)
        {
            listenersInitialized = true;
            EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
            EventManager.instance.AddListener<KeyCountChanged>(this, OnKeyCountChanged);
        }
    }

    public bool IsShowing()
    {
        return base.gameObject.activeSelf;
    }

    public void Show()
    {
        Ui.Show(GetComponent<CanvasGroup>());
    }

    public void Hide()
    {
        Ui.Hide(GetComponent<CanvasGroup>());
    }

    private void OnInit()
    {
        this.keyCount = ChestRoomManager.instance.GetKeyCount();
        UpdateKeys();
    }

    private void OnKeyCountChanged(KeyCountChanged data)
    {
        // The collect sound plays only for a rise of exactly one: 1 to 2 plays it, while 1 to 3 or
        // any fall is silent.
        if (data.keyCount == keyCount + 1)
        {
            AudioManager.Sfx.Play("chest-room", "key-collect");
        }
        keyCount = data.keyCount;
        UpdateKeys();
    }

    private void UpdateKeys()
    {
        text.text = keyCount + "/3";
    }
}
