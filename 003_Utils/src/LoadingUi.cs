/*
 * Stretches this rect over its whole parent, then adjusts the Version label for the safe area,
 * sets it to the app version and shows it.
 */
using TMPro;
using UnityEngine;

public class LoadingUi : MonoBehaviour
{
	void Start ()
	{
        RectTransform transform = GetComponent<RectTransform>();
        transform.anchorMin = new Vector2(0, 0);
        transform.anchorMax = new Vector2(1, 1);

	    GameObject version = this.transform.Find("Version").gameObject;
        version.GetComponent<SafeAreaUiElement>().Adjust();
        version.GetComponent<TextMeshProUGUI>().text = Application.version;
	    version.SetActive(true);
    }
}
