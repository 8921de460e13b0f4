// Small working replacement of DOTween's UI and TextMeshPro modules: RectTransform anchors, CanvasGroup, Graphic, Image and TMP_Text shortcuts.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
    public static class DOTweenModuleUI {
        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Axis(() => target.anchoredPosition, v => target.anchoredPosition = v, 0, endValue, duration, snapping, target);

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Axis(() => target.anchoredPosition, v => target.anchoredPosition = v, 1, endValue, duration, snapping, target);

        public static TweenerCore<float, float, FloatOptions> DOAnchorPos3DY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Axis(() => target.anchoredPosition3D, v => target.anchoredPosition3D = v, 1, endValue, duration, snapping, target);

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            TweenManager.Float(() => target.alpha, a => target.alpha = a, endValue, duration, false, target);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) =>
            TweenManager.Color(() => target.color, c => target.color = c, endValue, duration, target);

        /// <summary>Tweens the colour's alpha only.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration) =>
            TweenManager.Alpha(() => target.color, c => target.color = c, endValue, duration, target);

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration) =>
            TweenManager.Float(() => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration, false, target);
    }

    /// <summary>DOTween Pro's TextMeshPro shortcuts.</summary>
    public static class ShortcutExtensionsTMPText {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this TMP_Text target, Color endValue, float duration) =>
            TweenManager.Color(() => target.color, c => target.color = c, endValue, duration, target);

        /// <summary>Tweens the colour's alpha only.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this TMP_Text target, float endValue, float duration) =>
            TweenManager.Float(() => target.alpha, a => target.alpha = a, endValue, duration, false, target);
    }
}
