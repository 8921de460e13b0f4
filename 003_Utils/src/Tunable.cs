/*
 * One slider row that edits a float through a caller-supplied setter, showing the name, current
 * value and range with two decimals. SetVariable looks up the child texts and slider on first use,
 * then fills in the text, range and value. OnSliderChange refreshes the value text and pushes
 * slider.value to the setter, and does nothing before initialization.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Tunable : MonoBehaviour
{
    private bool initialized = false;
    private const string FLOAT_FORMAT = "0.00";

    private Action<float> setter;

    private TextMeshProUGUI nameText;

    private TextMeshProUGUI valueText;

    private TextMeshProUGUI minText;

    private TextMeshProUGUI maxText;

    private Slider slider;

    private void Init()
    {
        nameText = transform.Find("Name").GetComponent<TextMeshProUGUI>();
        valueText = transform.Find("Value").GetComponent<TextMeshProUGUI>();
        minText = transform.Find("Min").GetComponent<TextMeshProUGUI>();
        maxText = transform.Find("Max").GetComponent<TextMeshProUGUI>();
        slider = transform.Find("Slider").GetComponent<Slider>();
        initialized = true;
    }

    public void SetVariable(string name, Action<float> setter, float value, float min, float max)
    {
        if (!initialized)
        {
            Init();
        }

        this.setter = setter;
        nameText.text = name;
        minText.text = min.ToString(FLOAT_FORMAT);
        maxText.text = max.ToString(FLOAT_FORMAT);
        // The text is updated before the range and value are set, so it still shows the slider's
        // previous value at this point. Setting slider.value below may call OnSliderChange, if
        // that is hooked to the slider, which refreshes the text and calls the setter.
        UpdateText();
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
    }

    public void OnSliderChange(float value)
    {
        if (!initialized) return;
        UpdateText();
        // The setter must be set before this runs, which SetVariable ensures.
        setter(slider.value);
    }

    /// <summary>
    /// Produces text such as "Speed: 1.50", with both parts read from the texts currently shown.
    /// </summary>
    public string GetSharableText()
    {
        return nameText.text + ": " + valueText.text;
    }

    private void UpdateText()
    {
        valueText.text = slider.value.ToString(FLOAT_FORMAT);
    }
}
