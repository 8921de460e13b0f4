/*
 * Skips the level through a rewarded ad, but only while playing. Time is nearly frozen during the
 * ad and restored in either callback, and SkipLevel is raised from the first callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class SkipLevelButton : MonoBehaviour {
    public void OnPressed() {
        if (!MessageManager.instance.AskBool("IsPlaying")) {
            return;
        }

        Time.timeScale = 0.001f;
        AdManager.instance.ShowRewardedAd("skip-level", () => {
            Time.timeScale = 1;
            EventManager.instance.Call<Events.Progression.SkipLevel>(null);
        }, () => {
            Time.timeScale = 1;
        });
    }
}
