// Small working replacement of DOTween: the chained settings (SetEase, SetLoops, SetUpdate…), the controls (Kill, Complete…) and the eases.
using System;
using UnityEngine;

namespace DG.Tweening {
    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => SetEase(t, ease, DOTween.DefaultOvershoot);

        /// <summary>overshoot is the Back overshoot or the Elastic amplitude.</summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween {
            if (t == null || !t.active) return t;
            t.easeType = ease;
            t.easeCurve = null;
            t.easeOvershootOrAmplitude = overshoot;
            t.easePeriod = 0f;
            return t;
        }

        /// <summary>The curve is read over normalised time, scaled to the time of its last key.</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween {
            if (t == null || !t.active) return t;
            t.easeCurve = animCurve;
            return t;
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween {
            // Unlike DOTween, which ignores SetLoops once the tween has started, this stub changes
            // the loop count at any time.
            if (t == null || !t.active) return t;
            t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
            if (t == null || !t.active) return t;
            t.loopType = loopType;
            return SetLoops(t, loops);
        }

        /// <summary>true runs the tween on unscaled time, so it goes on while Time.timeScale is 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween {
            if (t == null || !t.active) return t;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween {
            // Unlike DOTween, which ignores SetDelay once the tween has started, this stub resets
            // the delay at any time.
            if (t == null || !t.active) return t;
            t.delay = Math.Max(0f, delay);
            t.elapsedDelay = 0f;
            t.delayComplete = t.delay <= 0f;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween {
            if (t == null || !t.active) return t;
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween {
            if (t != null && t.active) t.onUpdate = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween {
            if (t != null && t.active) t.onKill = action;
            return t;
        }
    }

    /// <summary>Controls; each does nothing on a null or killed tween, and nested tweens follow their sequence.</summary>
    public static class TweenExtensions {
        /// <summary>Kills the tween; with complete it first jumps to the end and runs OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);

        /// <summary>Jumps to the end and runs OnComplete. Infinite loops never complete.</summary>
        public static void Complete(this Tween t, bool withCallbacks = false) => t?.CompleteNow(withCallbacks);

        public static T Pause<T>(this T t) where T : Tween {
            if (t != null && t.active && t.sequenceParent == null) t.isPlaying = false;
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true) => t?.Restart(includeDelay);

        /// <summary>Sends the tween to a time (loops included); it is paused there unless andPlay.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false) => t?.Goto(to, andPlay);

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static float Duration(this Tween t, bool includeLoops = true) {
            if (t == null || !t.active) return 0f;
            if (!includeLoops) return t.duration;
            return t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;
        }
    }

    /// <summary>Robert Penner's easing equations over normalised time.</summary>
    internal static class EaseManager {
        internal static float Evaluate(Tween t, float x) {
            if (t.easeCurve != null) {
                var keys = t.easeCurve.keys;
                float length = keys.Length > 0 && keys[keys.Length - 1].time > 0f ? keys[keys.Length - 1].time : 1f;
                return t.easeCurve.Evaluate(x * length);
            }
            return Evaluate(t.easeType, x, t.easeOvershootOrAmplitude, t.easePeriod);
        }

        internal static float Evaluate(Ease ease, float x, float overshootOrAmplitude, float period) {
            switch (ease) {
                case Ease.Linear:
                    return x;
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * x) - 1f);
                case Ease.InQuad:
                    return x * x;
                case Ease.OutQuad:
                    return -x * (x - 2f);
                case Ease.InOutQuad:
                    return x < 0.5f ? 2f * x * x : 1f - 2f * (1f - x) * (1f - x);
                case Ease.InQuart:
                    return x * x * x * x;
                case Ease.OutQuart: {
                    float r = 1f - x;
                    return 1f - r * r * r * r;
                }
                case Ease.InOutQuart: {
                    if (x < 0.5f) return 8f * x * x * x * x;
                    float r = 1f - x;
                    return 1f - 8f * r * r * r * r;
                }
                case Ease.InQuint:
                    return x * x * x * x * x;
                case Ease.InOutExpo:
                    if (x <= 0f) return 0f;
                    if (x >= 1f) return 1f;
                    return x < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * x - 10) : 0.5f * (2f - (float)Math.Pow(2, -20 * x + 10));
                case Ease.OutElastic: {
                    if (x <= 0f) return 0f;
                    if (x >= 1f) return 1f;
                    double p = period == 0f ? 0.3 : period, a = overshootOrAmplitude, s;
                    if (a < 1) {
                        a = 1;
                        s = p / 4;
                    }
                    else {
                        s = p / (2 * Math.PI) * Math.Asin(1 / a);
                    }
                    return (float)(a * Math.Pow(2, -10 * x) * Math.Sin((x - s) * (2 * Math.PI) / p) + 1);
                }
                case Ease.InBack: {
                    float s = overshootOrAmplitude;
                    return x * x * ((s + 1f) * x - s);
                }
                // Eases not listed here run linear in this stub, unlike DOTween, which implements
                // every Ease value.
                default:
                    return x;
            }
        }
    }
}
