/*
 * Reports a smoothed frame rate as an "AverageFPS" custom event. After the core Init event it
 * waits ten real-time seconds. From then on, each frame folds the clamped unscaled frame time into
 * a running average and sends the result about once a minute.
 */
using System.Collections;
using UnityEngine;
using Utils;

public class FpsAnalytics : MonoBehaviour
{
    private const float MIN_MEASURED_FRAME_TIME = 0.001f;
    private const float MAX_MEASURED_FRAME_TIME = 0.1f;
    private const float MEASURE_START_DELAY = 10;
    private const float SEND_INTERVAL = 60;

    private float frameTime;
    private int maxFrameRate;


    private void Start()
    {
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);

        // Reported fps is capped at the display refresh rate, kept between 60 and 240.
        maxFrameRate = Mathf.Clamp(Screen.currentResolution.refreshRate, 60, 240);
    }

    private void OnInit()
    {
        StartCoroutine(Measure());
    }

    private IEnumerator Measure()
    {
        yield return new WaitForSecondsRealtime(MEASURE_START_DELAY);

        // Starting far in the past makes the first interval check pass, so one value is sent right
        // after the delay.
        double lastMeasureTime = -600;

        while (true)
        {
            float deltaTime = Mathf.Clamp(Time.unscaledDeltaTime, MIN_MEASURED_FRAME_TIME, MAX_MEASURED_FRAME_TIME);

            if (DMath.Equals(frameTime, 0, MIN_MEASURED_FRAME_TIME))
            {
                frameTime = deltaTime;
            }
            else
            {
                // Moves halfway toward each new sample, so 0.016 and 0.032 give 0.024.
                frameTime += (deltaTime - frameTime) / 2;
            }

            if (GetTime() - lastMeasureTime >= SEND_INTERVAL)
            {
                // The clamp limits raw values to 10 to 1000 fps before the cap. For example, 0.024
                // gives 41.
                int frameRate = (int)(1 / frameTime);
                frameRate = Mathf.Min(frameRate, maxFrameRate);

                Analytics.SendCustomEvent("GA", "AverageFPS", frameRate);

                lastMeasureTime = GetTime();
            }

            // Yielding 0 resumes the loop on the next frame.
            yield return 0;
        }
    }

    private double GetTime()
    {
        return Time.unscaledTimeAsDouble;
    }
}
