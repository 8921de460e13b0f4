/*
 * Applies one color to the Image and the TextMeshProUGUI on this object, skipping whichever is
 * absent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColoredUiElement : MonoBehaviour
{
	public void SetColor(Color color)
	{
		Image imageComponent = GetComponent<Image>();
		if (imageComponent)
		{
			imageComponent.color = color;
		}
		TextMeshProUGUI textComponent = GetComponent<TextMeshProUGUI>();
		if (textComponent)
		{
			textComponent.color = color;
		}
	}
}
