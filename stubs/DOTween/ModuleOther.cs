// Small working replacement of DOTween's Sprite and Audio modules and Material shortcuts: SpriteRenderer and Material colour/alpha, AudioSource volume.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening {
    public static class DOTweenModuleSprite {
        /// <summary>Tweens the colour's alpha only.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this SpriteRenderer target, float endValue, float duration) =>
            TweenManager.Alpha(() => target.color, c => target.color = c, endValue, duration, target);
    }

    public static class DOTweenModuleAudio {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration) =>
            TweenManager.Float(() => target.volume, v => target.volume = v, Mathf.Clamp01(endValue), duration, false, target);
    }

    public static class ShortcutExtensionsMaterial {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration) =>
            TweenManager.Color(() => target.color, c => target.color = c, endValue, duration, target);

        /// <summary>Tweens the colour's alpha only.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this Material target, float endValue, float duration) =>
            TweenManager.Alpha(() => target.color, c => target.color = c, endValue, duration, target);
    }
}
