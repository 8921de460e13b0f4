// Small working replacement of DOTween: the static entry points, the enums and the manager that the frame loop drives.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening {
    public delegate void TweenCallback();

    public enum Ease { Linear, InOutSine, InQuad, OutQuad, InOutQuad, InQuart, OutQuart, InOutQuart, InQuint, InOutExpo, OutElastic, InBack }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public enum PathType { Linear, CubicBezier }

    public enum PathMode { Ignore, Full3D }

    public enum LogBehaviour { Default, ErrorsOnly }

    public interface IDOTweenInit {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public static class DOTween {
        internal const Ease DefaultEase = Ease.OutQuad;
        internal const float DefaultOvershoot = 1.70158f;

        sealed class Initializer : IDOTweenInit {
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) {
                SetTweensCapacity(tweenersCapacity, sequencesCapacity);
                return this;
            }
        }

        /// <summary>Keeps the settings; tweens work with or without it.</summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) {
            // Touch makes TweenManager run its static constructor, which hooks the frame loop.
            // recycleAllByDefault is ignored here, whereas DOTween uses it to turn on recycling
            // for new tweens.
            TweenManager.Touch();
            if (useSafeMode.HasValue) TweenManager.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue) TweenManager.logBehaviour = logBehaviour.Value;
            return new Initializer();
        }

        /// <summary>Only kept: the list of tweens grows as needed.</summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) {
            TweenManager.tweenersCapacity = tweenersCapacity;
            TweenManager.sequencesCapacity = sequencesCapacity;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            TweenManager.Float(getter, setter, endValue, duration, false);

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) {
            var t = new TweenerCore<int, int, NoOptions> {
                getter = getter, setter = setter, endValue = endValue,
                readStart = v => v,
                evaluate = (tw, p) => (int)Math.Round(tw.startValue + (double)(tw.endValue - tw.startValue) * p),
            };
            return TweenManager.Add(t, duration);
        }

        public static TweenerCore<long, long, NoOptions> To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration) {
            var t = new TweenerCore<long, long, NoOptions> {
                getter = getter, setter = setter, endValue = endValue,
                readStart = v => v,
                evaluate = (tw, p) => (long)Math.Round(tw.startValue + (double)(tw.endValue - tw.startValue) * p),
            };
            return TweenManager.Add(t, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            TweenManager.Vector(getter, setter, endValue, duration, false);

        public static Sequence Sequence() => TweenManager.Add(new Sequence(), 0f);
    }

    /// <summary>
    /// The live tweens. Every frame (Engine.Updated, after Update and the coroutines) each playing root tween
    /// advances by the scaled delta time, or the unscaled one when SetUpdate(true). A tween made during this pass
    /// first moves on the next frame. Nested tweens are driven by their sequence.
    /// </summary>
    internal static class TweenManager {
        static readonly List<Tween> tweens = new List<Tween>();
        internal static bool useSafeMode = true;
        /// <summary>
        /// Only stored. Nothing here reads it, whereas DOTween uses it to choose which of its own
        /// messages it logs.
        /// </summary>
        internal static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        internal static int tweenersCapacity = 200, sequencesCapacity = 50;

        static TweenManager() {
            Engine.Updated += Update;
            Engine.Resetting += Clear;
        }

        internal static void Touch() { }

        internal static T Add<T>(T t, float duration) where T : Tween {
            t.duration = Math.Max(0f, duration);
            t.active = true;
            tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        static void Update() {
            if (tweens.Count == 0) return;
            foreach (var t in tweens.ToArray()) {
                if (!t.active || t.sequenceParent != null) continue;
                float dt = t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                // useSafeMode is never read: every exception from a tween's update is logged and
                // that tween is killed quietly. DOTween only catches this way in safe mode and
                // lets the exception through when safe mode is off.
                try {
                    t.Update(dt);
                }
                catch (Exception e) {
                    Debug.LogException(e);
                    t.KillQuietly();
                }
            }
        }

        static void Clear() {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
            useSafeMode = true;
            logBehaviour = LogBehaviour.ErrorsOnly;
        }

        /// <summary>Kills the root tweens with this target (DOTween.Kill(target, complete)).</summary>
        internal static int KillTarget(object target, bool complete) {
            int count = 0;
            foreach (var t in tweens.ToArray()) {
                if (!t.active || t.sequenceParent != null || !ReferenceEquals(t.target, target)) continue;
                t.Kill(complete);
                count++;
            }
            return count;
        }

        /// <summary>Completes the root tweens with this target (DOTween.Complete(target, withCallbacks)).</summary>
        internal static int CompleteTarget(object target, bool withCallbacks) {
            int count = 0;
            foreach (var t in tweens.ToArray()) {
                if (!t.active || t.sequenceParent != null || !ReferenceEquals(t.target, target) || t.loops < 0) continue;
                t.CompleteNow(withCallbacks);
                count++;
            }
            return count;
        }

        //======================================================================
        // Value tweeners shared by DOTween.To and the shortcuts
        //======================================================================

        internal static TweenerCore<float, float, FloatOptions> Float(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping, object target = null) {
            var t = new TweenerCore<float, float, FloatOptions> {
                getter = getter, setter = setter, endValue = endValue, target = target,
                readStart = v => v,
                evaluate = (tw, p) => {
                    float v = tw.startValue + (tw.endValue - tw.startValue) * p;
                    return tw.plugOptions.snapping ? (float)Math.Round(v) : v;
                },
            };
            t.plugOptions.snapping = snapping;
            return Add(t, duration);
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping, object target = null) {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions> {
                getter = getter, setter = setter, endValue = endValue, target = target,
                readStart = v => v,
                evaluate = (tw, p) => {
                    var v = tw.startValue + (tw.endValue - tw.startValue) * p;
                    return tw.plugOptions.snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
                },
            };
            t.plugOptions.snapping = snapping;
            return Add(t, duration);
        }

        /// <summary>Tweens one axis (0 x, 1 y, 2 z) of a vector property, leaving the other axes as they are.</summary>
        internal static TweenerCore<float, float, FloatOptions> Axis(DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration, bool snapping, object target) =>
            Float(() => getter()[axis], value => {
                var v = getter();
                v[axis] = value;
                setter(v);
            }, endValue, duration, snapping, target);

        /// <summary>Tweens the alpha of a colour property only.</summary>
        internal static TweenerCore<float, float, FloatOptions> Alpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration, object target) =>
            Float(() => getter().a, a => {
                var c = getter();
                c.a = a;
                setter(c);
            }, endValue, duration, false, target);

        internal static TweenerCore<Color, Color, ColorOptions> Color(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, object target) {
            var t = new TweenerCore<Color, Color, ColorOptions> {
                getter = getter, setter = setter, endValue = endValue, target = target,
                readStart = v => v,
                evaluate = (tw, p) => {
                    Color a = tw.startValue, b = tw.endValue;
                    return new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p);
                },
            };
            return Add(t, duration);
        }
    }
}
