/*
 * Drives a loading bar from combined progress, weighting resource loading at 90 percent and the
 * scene load at 10 percent. Each frame the fill moves toward the latest progress in equal steps
 * spread over the resource manager's update interval, while the label shows the target rounded up.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadingBar : UiElement
{
    bool firstUpdate = true;
    private CanvasGroup canvasGroup;
    private Image fill;
    private Vector3 angles;
    private float targetProgress;
    private float progressChangeStep;
    private TextMeshProUGUI percentageText;

	// Use this for initialization
	void Start ()
	{
	    canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 1;
	    

        fill = transform.Find("FillParent").Find("Fill").GetComponent<Image>();
        fill.fillAmount = 0;

        var fillGlow = fill.transform.GetChild(0).GetComponent<Image>();
        // The glow must be the fill's first child; it takes the app's signature color.
        fillGlow.color = App.GetSignatureColor();

        percentageText = transform.Find("Percentage").GetComponent<TextMeshProUGUI>();
        percentageText.text = "0%";

        angles = new Vector3(0, 0, 0);
        targetProgress = 0;
        progressChangeStep = 0;
	}
	
	// Update is called once per frame
	void Update () {

	    // Example: resources at 0.5 and scene at 0 give 0.45.
	    float progress = ResourceManager.instance.GetLoadingProgress() * 0.90f +
	                     SceneTransitionManager.instance.GetSceneLoadProgress() * 0.10f;
        if (fill.fillAmount != progress)
	    {
	        float trueFillAmount = fill.fillAmount;

	        if (targetProgress != progress)
	        {
	            // Recomputed only when the target moves: a 0.3 gap over 10 frames steps 0.03 per
	            // frame.
	            progressChangeStep = (progress - trueFillAmount) / ResourceManager.GetLoadingUpdateIntervalFrameCount();
                targetProgress = progress;
	        }

	        trueFillAmount += progressChangeStep;

	        // Make sure it doesn't overflow
	        if (trueFillAmount > targetProgress)
	        {
	            trueFillAmount = targetProgress;
	        }
	        else if (trueFillAmount > 1)
	        {
	            trueFillAmount = 1;
	        }

	        fill.fillAmount = trueFillAmount;

	        // Ceil rounds any fraction up, so 0.451 shows 46%.
	        int percentage = (int) Mathf.Ceil(progress * 100);
            percentageText.text = percentage.ToString() + "%";
        }

        angles.z += 0 * GameTime.UnscaledDeltaTime;
	    transform.localEulerAngles = angles;
    }
}
