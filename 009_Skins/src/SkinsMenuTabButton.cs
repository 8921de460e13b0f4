/*
 * Handles one skin-pack tab button. OnCreate reads the prefab's colors and starts index 0 as the
 * active tab. The base and label colors swap between the two states. UpdateState tweens colors
 * only when the state actually changes. A click forwards the pack id to SkinsMenuPagesManager, and
 * the label is re-localized whenever the locale changes.
 */
using DG.Tweening;
using Events.Localization;
using Utils;
using UnityEngine;
using UnityEngine.UI;

public class SkinsMenuTabButton : MonoBehaviour
{
    /// <summary>
    /// The inactive stroke color is fixed; the other three colors come from the prefab in OnCreate.
    /// </summary>
    Color inactiveStrokeColor = new Color(108f/255f, 202f/255f, 254f/255f);

    const float BASE_ACTIVE_Y = 10f;
    const float BASE_MOVE_DURATION = 0.2f;

    private Color activeColor;
    private Color inactiveColor;
    private Color activeStrokeColor;
    private Image image;
    private Image stroke;
    private bool active;
    private string packId;
    private int index;

    private Tweener colorTweener;
    private Tweener strokeTweener;
    private Tweener textColorTweener;
    private Tweener yTweener;

    TMPro.TextMeshProUGUI text;

    public void OnCreate(string packId, int index)
    {
        this.packId = packId;
        this.index = index;

        image = transform.Find("Base").GetComponent<Image>();

        stroke = transform.Find("Stroke").GetComponent<Image>();

        text = image.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>();

        // Store values.
        activeColor = image.color;
        // The label's prefab color serves as the inactive base color, so the active tab's text
        // uses the inactive color and the inactive tab's text uses the active one.
        inactiveColor = text.color;

        activeStrokeColor = stroke.color;

        image.color = (index == 0) ? activeColor : inactiveColor;
        stroke.color = index == 0 ? activeStrokeColor : inactiveStrokeColor;
        text.color = (index == 0) ? inactiveColor : activeColor;

        UpdateNameText();

        EventManager.instance.AddListener<LocaleChanged>(this, UpdateNameText);
    }

    public void OnClick()
    {
        SkinsMenuPagesManager.instance.OnTabClicked(packId);
    }

    public void UpdateState(bool active)
    {
        if (this.active != active)
        {
            this.active = active;
            UpdateColor(active);
            UpdateY(active);
        }
    }

    public string GetSkinPackId()
    {
        return packId;
    }

    void UpdateColor(bool active)
    {
        // Kills any running tweens first, so a quick toggle never leaves two tweens fighting over
        // the same color.
        colorTweener?.Kill();
        strokeTweener?.Kill();
        textColorTweener?.Kill();
        var duration = 0.15f;
        var ease = Ease.Linear;
        colorTweener = image.DOColor(active ? activeColor : inactiveColor, duration).SetEase(ease);
        strokeTweener = stroke.DOColor(active ? activeStrokeColor : inactiveStrokeColor, duration).SetEase(ease);
        textColorTweener = text.DOColor(active ? inactiveColor : activeColor, duration).SetEase(ease);
    }

    void UpdateY(bool active)
    {
    }

    void UpdateNameText()
    {
        // The key is "skins." plus the pack id; for example, pack "hats" gives "skins.hats".
        text.text = LocalizationUtils.GetLocalizedString("Game", "skins." + packId, packId);
    }
}
