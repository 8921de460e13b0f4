/*
 * Switch-style control: a Button click flips the state, shows the On or Off child, moves the
 * Toggle knob and the Text child to opposite ends, and sets a localized ON or OFF label. Children
 * are found by name in Init, which runs from Start or from the first SetState, whichever comes
 * first. The label is reapplied whenever the locale changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour
{
	private Button button;
	private bool initialized = false;
	private bool on;

	private GameObject onBase;
	private GameObject offBase;
	private GameObject toggle;
	private GameObject text;

	private void Start()
	{
		if (!initialized)
		{
			Init();
		}
	}

	private void Init()
	{
		button = GetComponent<Button>();

		onBase = transform.Find("On").gameObject;
		offBase = transform.Find("Off").gameObject;
		toggle = transform.Find("Toggle").gameObject;
		text = transform.Find("Text").gameObject;

		initialized = true;
		// Init defaults the state to on; a SetState(false) that triggered Init overrides it right
		// after.
		SetState(true);

		button.onClick.AddListener(Toggle);
		// Subscribes UpdateText to LocaleChanged so the label follows the current language.
		EventManager.instance.AddListener<Events.Localization.LocaleChanged>(this, UpdateText);
	}

	public bool IsOn()
	{
		return on;
	}

	public void SetState(bool on)
	{
		if (!initialized)
		{
			Init();
		}
		this.on = on;
		onBase.SetActive(on);
		offBase.SetActive(!on);

		// When on, the knob sits 20 units in from the right edge and the label 32 units from the
		// left; off mirrors this, with the knob 20 from the left and the label 37.5 from the
		// right.
		if (on)
		{
			toggle.GetComponent<RectTransform>().anchorMin = new Vector2(1, 0.5f);
			toggle.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0.5f);
			var pos = toggle.GetComponent<RectTransform>().anchoredPosition;
			pos.x = -20;
			toggle.GetComponent<RectTransform>().anchoredPosition = pos;
			text.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
			text.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
			pos = text.GetComponent<RectTransform>().anchoredPosition;
			pos.x = 32;
			text.GetComponent<RectTransform>().anchoredPosition = pos;
		}
		else
		{
			toggle.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
			toggle.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
			var pos = toggle.GetComponent<RectTransform>().anchoredPosition;
			pos.x = 20;
			toggle.GetComponent<RectTransform>().anchoredPosition = pos;
			text.GetComponent<RectTransform>().anchorMin = new Vector2(1, 0.5f);
			text.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0.5f);
			pos = text.GetComponent<RectTransform>().anchoredPosition;
			pos.x = -37.5f;
			text.GetComponent<RectTransform>().anchoredPosition = pos;
		}
		UpdateText();
	}

	private void UpdateText()
	{
		if (on)
		{
			text.GetComponent<TMPro.TextMeshProUGUI>().text = LocalizationUtils.GetLocalizedString("Meldarex.Framework.CommonUI", "settings-menu.on", "ON");
		}
		else
		{
			text.GetComponent<TMPro.TextMeshProUGUI>().text = LocalizationUtils.GetLocalizedString("Meldarex.Framework.CommonUI", "settings-menu.off", "OFF");
		}
	}

	public void Toggle()
	{
		SetState(!on);
		// Expects an AnimatedUiElement on the same object to play the press bounce.
		GetComponent<AnimatedUiElement>().OnToggle();
	}
}
