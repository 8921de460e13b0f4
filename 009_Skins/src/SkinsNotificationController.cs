/*
 * Shows a badge with the number of new unplayed skins for a pack, adding one when any skin can be
 * bought. It appears or disappears as that number crosses zero. Refresh initializes lazily, so it
 * works even when called before Start.
 */
using Events.Skins;
using TMPro;
using UnityEngine;

public class SkinsNotificationController : MonoBehaviour {
    private bool initialized = false;

    private bool showing = false;
    private int cachedNewSkinCount;
    private TextMeshProUGUI text;
    private CanvasGroup canvasGroup;

    private void Start() {
        if(!initialized) {
            Init();
        }
    }

    private void Init() {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        showing = false;
        text = transform.Find("Text").GetComponent<TextMeshProUGUI>();
        // -1 never matches a real count, so the first visible Refresh always writes the label.
        cachedNewSkinCount = -1;
        initialized = true;
    }

    public void Refresh(string packId, bool justOpened) {
        if(!initialized) {
            Init();
        }

        int count = GetNotificationCount(packId);
        if(!showing && count > 0) {
            Ui.PlayAppearAnimation(this.transform);
            canvasGroup.alpha = 1f;
            showing = true;
        } else if(showing && count == 0) {
            Ui.PlayDisappearAnimation(this.transform);
            showing = false;

        }

        // When the pack has just been opened with nothing to show, the badge is hidden
        // immediately.
        if(justOpened && count == 0) {
            canvasGroup.alpha = 0f;
        }

        if(showing && count != cachedNewSkinCount) {
            cachedNewSkinCount = count;
            text.text = count.ToString();
        }
    }

    private static int GetNotificationCount(string pack = null) {
        int count = SkinsManager.instance.GetNewUnplayedSkinCount(pack);
        // For example, 2 unplayed skins plus a buyable skin gives a count of 3.
        if(SkinsMenuPagesManager.instance.IsAnySkinBuyable(pack)) {
            count += 1;
        }

        return count;
    }
    
    public static int GetCount() {
        return GetNotificationCount(null);
    }
}
