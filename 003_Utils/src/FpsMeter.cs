/*
 * Shows the frame rate as text, averaged over half-second windows of unscaled time, and reuses
 * prebuilt number strings for each update.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class FpsMeter : UiElement
{
    private const int MAX_CACHED_NUMBER = 120;
    private const float UPDATE_INTERVAL = 0.5f;

    private string[] cachedNumberStrings;
    private TextMeshProUGUI text;

    private void Start()
    {
        // Strings for 0 to 120 inclusive, hence the extra slot.
        cachedNumberStrings = new string[MAX_CACHED_NUMBER + 1];

        for (int i = 0; i <= MAX_CACHED_NUMBER; i++)
        {
            cachedNumberStrings[i] = i.ToString();
        }

        text = GetComponent<TextMeshProUGUI>();
        StartCoroutine(UpdateFps());
    }

    private IEnumerator UpdateFps()
    {
        int frameCount = 0;
        float time = 0;

        while (true)
        {
            frameCount++;
            time += Time.unscaledDeltaTime;

            if (time >= UPDATE_INTERVAL)
            {
                // Rounds to nearest: 31 frames in 0.52 s gives 59.6, plus 0.5 gives 60.
                int fps = (int) ((float) frameCount / time + 0.5f);
                // Keeps the index inside the cache; faster rates read as 120.
                fps = Mathf.Clamp(fps, 0, MAX_CACHED_NUMBER);
                text.text = cachedNumberStrings[fps];
                frameCount = 0;
                time = 0;
            }

            yield return 0;
        }
    }
}
