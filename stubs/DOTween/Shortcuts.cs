// Small working replacement of DOTween: the Transform and Component shortcuts (DOMove, DORotate, DOScale, DOJump, DOLocalPath, DOShakePosition, DOKill, DOComplete).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening {
    /// <summary>Each shortcut's target is the object it was called on, so DOKill on that object kills it.</summary>
    public static class ShortcutExtensions {
        //======================================================================
        // Component
        //======================================================================

        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenManager.KillTarget(target, complete);

        /// <summary>Completes the tweens whose target is this component; returns how many.</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false) => TweenManager.CompleteTarget(target, withCallbacks);

        //======================================================================
        // Position
        //======================================================================

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            TweenManager.Vector(() => target.position, v => target.position = v, endValue, duration, snapping, target);

        public static TweenerCore<float, float, FloatOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Axis(() => target.position, v => target.position = v, 1, endValue, duration, snapping, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            TweenManager.Vector(() => target.localPosition, v => target.localPosition = v, endValue, duration, snapping, target);

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Axis(() => target.localPosition, v => target.localPosition = v, 1, endValue, duration, snapping, target);

        /// <summary>A Sequence moving the position to endValue in numJumps arcs of jumpPower height.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) {
            int jumps = Math.Max(1, numJumps);
            var move = new TweenerCore<Vector3, Vector3, VectorOptions> {
                getter = () => target.position, setter = v => target.position = v, endValue = endValue, target = target,
                readStart = v => v,
                evaluate = (tw, p) => {
                    // This stub does the whole jump as one linear tween. Each jump adds
                    // jumpPower·4u(1−u) to the straight line's y, where u is the place within that
                    // jump. For example, with 2 jumps at p = 0.25, u is 0.5 and the arc is at its
                    // top of jumpPower. DOTween builds this sequence from a linear x/z move and
                    // separate y tweens eased up and down.
                    var v = tw.startValue + (tw.endValue - tw.startValue) * p;
                    float u = p * jumps;
                    u -= (float)Math.Floor(u);
                    v.y += jumpPower * 4f * u * (1f - u);
                    return tw.plugOptions.snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
                },
            };
            move.plugOptions.snapping = snapping;
            TweenManager.Add(move, duration).SetEase(Ease.Linear);
            var s = DOTween.Sequence().SetTarget(target);
            s.Append(move);
            return s;
        }

        /// <summary>
        /// Moves the local position along a path from where the transform is when the tween starts, at constant speed.
        /// CubicBezier waypoints come in threes: the waypoint, the control point by the previous waypoint, the control
        /// point by this waypoint.
        /// </summary>
        public static TweenerCore<Vector3, Vector3[], PathOptions> DOLocalPath(this Transform target, Vector3[] path, float duration,
            PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) {
            var waypoints = (Vector3[])path.Clone();
            // samples is resolution × 4 curve points per CubicBezier segment and is unused for
            // Linear paths. pathMode is only stored and gizmoColor is ignored, whereas DOTween
            // uses them for look-at orientation and for the path gizmo in the editor.
            int samples = Math.Max(1, resolution) * 4;
            var t = new TweenerCore<Vector3, Vector3[], PathOptions> {
                getter = () => target.localPosition, setter = v => target.localPosition = v, endValue = waypoints, target = target,
                readStart = start => Polyline(start, waypoints, pathType, samples),
                evaluate = (tw, p) => AlongPolyline(tw.startValue, p),
            };
            t.plugOptions.pathType = pathType;
            t.plugOptions.mode = pathMode;
            return TweenManager.Add(t, duration);
        }

        /// <summary>Shakes the local position around where it is when the tween starts, ending back there.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true) {
            var t = new TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> {
                getter = () => target.localPosition, setter = v => target.localPosition = v, target = target,
                readStart = start => ShakePoints(start, duration, strength, vibrato, randomness, fadeOut),
                evaluate = (tw, p) => {
                    var v = AlongPoints(tw.startValue, p);
                    return tw.plugOptions.snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
                },
            };
            t.plugOptions.snapping = snapping;
            return TweenManager.Add(t, duration).SetEase(Ease.Linear);
        }

        //======================================================================
        // Rotation
        //======================================================================

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotation(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotation(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);

        /// <summary>
        /// Fast turns each Euler axis the short way to endValue; FastBeyond360 goes the whole way; WorldAxisAdd and
        /// LocalAxisAdd add endValue to the start rotation around the parent's or the object's own axes.
        /// </summary>
        static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotation(Transform target, DOGetter<Quaternion> getter, DOSetter<Quaternion> setter,
            Vector3 endValue, float duration, RotateMode mode) {
            var t = new TweenerCore<Quaternion, Vector3, QuaternionOptions> {
                getter = getter, setter = setter, endValue = endValue, target = target,
                readStart = q => mode == RotateMode.Fast || mode == RotateMode.FastBeyond360 ? NearestEuler(q, endValue) : q.eulerAngles,
                evaluate = (tw, p) => {
                    Vector3 s = tw.startValue, e = tw.endValue;
                    switch (mode) {
                        case RotateMode.Fast:
                            return Quaternion.Euler(s + new Vector3(Mathf.DeltaAngle(s.x, e.x), Mathf.DeltaAngle(s.y, e.y), Mathf.DeltaAngle(s.z, e.z)) * p);
                        case RotateMode.FastBeyond360:
                            return Quaternion.Euler(s + (e - s) * p);
                        case RotateMode.WorldAxisAdd:
                            return Quaternion.Euler(e * p) * Quaternion.Euler(s);
                        default:
                            return Quaternion.Euler(s) * Quaternion.Euler(e * p);
                    }
                },
            };
            t.plugOptions.rotateMode = mode;
            return TweenManager.Add(t, duration);
        }

        /// <summary>Of the two Euler triples of a rotation, the one whose axes lie closest to `to`.</summary>
        static Vector3 NearestEuler(Quaternion q, Vector3 to) {
            var a = q.eulerAngles;
            var b = new Vector3(180f - a.x, a.y + 180f, a.z + 180f);
            float da = Math.Abs(Mathf.DeltaAngle(a.x, to.x)) + Math.Abs(Mathf.DeltaAngle(a.y, to.y)) + Math.Abs(Mathf.DeltaAngle(a.z, to.z));
            float db = Math.Abs(Mathf.DeltaAngle(b.x, to.x)) + Math.Abs(Mathf.DeltaAngle(b.y, to.y)) + Math.Abs(Mathf.DeltaAngle(b.z, to.z));
            if (db >= da) return a;
            return new Vector3(Mathf.Repeat(b.x, 360f), Mathf.Repeat(b.y, 360f), Mathf.Repeat(b.z, 360f));
        }

        //======================================================================
        // Scale
        //======================================================================

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            TweenManager.Vector(() => target.localScale, v => target.localScale = v, endValue, duration, false, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<float, float, FloatOptions> DOScaleX(this Transform target, float endValue, float duration) =>
            TweenManager.Axis(() => target.localScale, v => target.localScale = v, 0, endValue, duration, false, target);

        public static TweenerCore<float, float, FloatOptions> DOScaleY(this Transform target, float endValue, float duration) =>
            TweenManager.Axis(() => target.localScale, v => target.localScale = v, 1, endValue, duration, false, target);

        public static TweenerCore<float, float, FloatOptions> DOScaleZ(this Transform target, float endValue, float duration) =>
            TweenManager.Axis(() => target.localScale, v => target.localScale = v, 2, endValue, duration, false, target);

        //======================================================================
        // Paths and shakes
        //======================================================================

        static Vector3[] Polyline(Vector3 start, Vector3[] waypoints, PathType type, int samples) {
            var points = new List<Vector3> { start };
            if (type == PathType.CubicBezier) {
                var prev = start;
                for (int i = 0; i + 2 < waypoints.Length; i += 3) {
                    Vector3 w = waypoints[i], c1 = waypoints[i + 1], c2 = waypoints[i + 2];
                    for (int k = 1; k <= samples; k++) {
                        float u = (float)k / samples, r = 1f - u;
                        points.Add(prev * (r * r * r) + c1 * (3f * r * r * u) + c2 * (3f * r * u * u) + w * (u * u * u));
                    }
                    prev = w;
                }
            }
            else {
                points.AddRange(waypoints);
            }
            return points.ToArray();
        }

        /// <summary>The point at fraction p of the polyline's length.</summary>
        static Vector3 AlongPolyline(Vector3[] points, float p) {
            if (points.Length == 1) return points[0];
            float total = 0f;
            for (int i = 1; i < points.Length; i++) total += (points[i] - points[i - 1]).magnitude;
            if (total <= 0f) return points[points.Length - 1];
            float d = Mathf.Clamp01(p) * total;
            for (int i = 1; i < points.Length; i++) {
                float len = (points[i] - points[i - 1]).magnitude;
                if (d <= len && len > 0f) return points[i - 1] + (points[i] - points[i - 1]) * (d / len);
                d -= len;
            }
            return points[points.Length - 1];
        }

        /// <summary>The point at fraction p of equally timed segments.</summary>
        static Vector3 AlongPoints(Vector3[] points, float p) {
            int segments = points.Length - 1;
            float x = Mathf.Clamp01(p) * segments;
            int i = Math.Min(segments - 1, (int)Math.Floor(x));
            return points[i] + (points[i + 1] - points[i]) * (x - i);
        }

        /// <summary>
        /// Start, then vibrato-per-second offsets of `strength` (shrinking to nothing when fadeOut), each turned from
        /// the opposite of the last by up to `randomness` degrees, then back to start.
        /// </summary>
        static Vector3[] ShakePoints(Vector3 start, float duration, float strength, int vibrato, float randomness, bool fadeOut) {
            int shakes = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector3[shakes + 1];
            points[0] = start;
            var dir = UnityEngine.Random.onUnitSphere;
            for (int i = 1; i < shakes; i++) {
                if (i > 1) dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-randomness, randomness), UnityEngine.Random.onUnitSphere) * -dir;
                float s = fadeOut ? strength * (1f - (float)(i - 1) / (shakes - 1)) : strength;
                points[i] = start + dir.normalized * s;
            }
            points[shakes] = start;
            return points;
        }
    }
}
