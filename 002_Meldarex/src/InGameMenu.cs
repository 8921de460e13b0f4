/*
 * Drives the in-game overlay. On show, it sets skip and restart button visibility from config, ad
 * readiness and record mode. Each frame it mirrors DJoystick state onto an on-screen joystick,
 * fading it over 0.1 s and placing it by converting screen positions to canvas coordinates. Child
 * transforms are looked up lazily on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameMenu : UiElement {
    const float JOYSTICK_FADE_DURATION = 0.1f;

    Transform joystick;
    Transform joystickBackground;
    Transform joystickHandle;

    public override void OnShow() {
        CheckInitJoystick();

        CanvasGroup skipCanvasGroup = transform.Find("SkipButton").GetComponent<CanvasGroup>();
        if (CanShowSkipButton()) {
            Ui.MakeVisible(skipCanvasGroup);
        } else {
            Ui.MakeInvisible(skipCanvasGroup);
        }

        if (!CommonUi.instance.Config.showRestartButton || App.IsRecordMode()) {
            // This class only ever disables the restart button; it never re-enables it on later
            // shows.
            transform.Find("RestartButton").gameObject.SetActive(false);
        }
        UpdateJoystickSize();
    }

    public void OnResetButtonPressed() {
        EventManager.instance.Call<Events.Progression.Restart>(null);
    }

    static bool CanShowSkipButton() {
        return CommonUi.instance.Config.showSkipLevelButton
            && AdManager.instance.IsRewardedAdReady()
            && !App.IsRecordMode();
    }

    void Update() {
        UpdateJoystick();
    }

    void UpdateJoystick() {
        CheckInitJoystick();

        if (!DJoystick.Enabled) {
            if (joystick.gameObject.activeSelf) {
                joystick.gameObject.SetActive(false);
            }
            return;
        }
        UpdateJoystickSize();

        CanvasGroup canvasGroup = joystick.GetComponent<CanvasGroup>();
        // Starting at alpha 0 when the joystick is activated makes it fade in rather than pop in.
        if (!joystick.gameObject.activeSelf) {
            joystick.gameObject.SetActive(true);
            canvasGroup.alpha = 0;
        }

        if ((DJoystick.Visible && DJoystick.Down) || DJoystick.AlwaysVisible) {
            if (canvasGroup.alpha < DJoystick.Alpha) {
                // Each step adds Alpha per 0.1 s of unscaled time, e.g. Alpha 0.5 at 60 fps adds
                // about 0.083 per frame and reaches full in six frames.
                canvasGroup.alpha += (Time.unscaledDeltaTime / JOYSTICK_FADE_DURATION) * DJoystick.Alpha;
            }
        } else if ((!DJoystick.Visible || !DJoystick.Down)) {
            if (!DJoystick.AlwaysVisible && canvasGroup.alpha > 0) {
                canvasGroup.alpha -= (Time.unscaledDeltaTime / JOYSTICK_FADE_DURATION) * DJoystick.Alpha;
            }
        }

        // The clamp removes overshoot from the last step, keeping alpha within 0 to Alpha.
        canvasGroup.alpha = Mathf.Clamp(canvasGroup.alpha, 0, DJoystick.Alpha);

        // Positions update only while the joystick is held or always visible; during fade-out it
        // keeps its last placement.
        if (canvasGroup.alpha == 0 || (!DJoystick.Down && !DJoystick.AlwaysVisible)) {
            return;
        }

        joystickBackground.GetComponent<RectTransform>()
            .anchoredPosition = GetCanvasPosition(DJoystick.StartPosition);
        joystickHandle.GetComponent<RectTransform>()
            .anchoredPosition = GetCanvasPosition(DJoystick.EndPosition);
    }

    void UpdateJoystickSize() {
        CheckInitJoystick();
        // The background is 3.5 radii wide and the handle 1.5, e.g. radius 40 gives 140 and 60.
        joystickBackground.GetComponent<RectTransform>().sizeDelta = new Vector2(DJoystick.Radius * 3.5f, DJoystick.Radius * 3.5f);
        joystickHandle.GetComponent<RectTransform>().sizeDelta = new Vector2(DJoystick.Radius * 1.5f, DJoystick.Radius * 1.5f);
    }

    void CheckInitJoystick() {
        if (joystick == null) {
            joystick = transform.Find("Joystick");
            joystickBackground = joystick.Find("Background");
            joystickHandle = joystick.Find("Handle");
        }
    }

    /// <summary>
    /// Maps pixels to canvas units by proportion, e.g. x 540 on a 1080-wide screen with an 800-wide
    /// canvas gives 400.
    /// </summary>
    Vector2 GetCanvasPosition(Vector2 screenPosition) {
        var canvasSize = GetComponent<RectTransform>().rect.size;
        return new Vector2(
            (screenPosition.x / Screen.width) * canvasSize.x,
            (screenPosition.y / Screen.height) * canvasSize.y
        );
    }
}
