// Small working replacement of DOTween: Tween, Tweener and Sequence, with delays, loops, eases, callbacks, kill and complete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
    /// <summary>
    /// A tween's time is `elapsed` (loops included, delay excluded). A root tween starts on the first frame update
    /// after its delay, capturing its start value then; a nested tween starts when its sequence first reaches it.
    /// </summary>
    public abstract class Tween {
        /// <summary>Times this close to a boundary count as on it, so that 60 steps of 1/60 s make one second.</summary>
        internal const float Epsilon = 1e-4f;

        public object target;
        public bool active { get; internal set; }

        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal float delay, elapsedDelay;
        internal bool delayComplete = true;
        internal bool isIndependentUpdate;
        internal Ease easeType = DOTween.DefaultEase;
        internal AnimationCurve easeCurve;
        internal float easeOvershootOrAmplitude = DOTween.DefaultOvershoot, easePeriod;
        internal bool isPlaying = true;
        internal Sequence sequenceParent;
        internal bool startupDone, isComplete;
        internal float elapsed;
        internal TweenCallback onUpdate, onComplete, onKill;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>The time a nested tween takes in its sequence (infinite loops count once).</summary>
        internal float SpanInSequence => delay + duration * Math.Max(1, loops);

        /// <summary>Safe mode: a tween whose target was destroyed kills itself quietly.</summary>
        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal abstract void Startup();

        /// <summary>Shows the state at `elapsed`; `from` and `wasComplete` are the state before the move.</summary>
        internal abstract void ApplyAt(float from, bool wasComplete, bool sequenceCallbacks);

        /// <summary>Back to the start of the first loop, showing the start values.</summary>
        internal abstract void Rewind();

        //======================================================================
        // Time
        //======================================================================

        /// <summary>A root tween's frame step.</summary>
        internal void Update(float dt) {
            if (!active || !isPlaying) return;
            if (TargetGone) { KillQuietly(); return; }
            if (!delayComplete) {
                elapsedDelay += dt;
                if (elapsedDelay < delay - Epsilon) return;
                dt = Math.Max(0f, elapsedDelay - delay);
                elapsedDelay = delay;
                delayComplete = true;
            }
            GotoElapsed(elapsed + dt, true);
        }

        internal bool EnsureStartup() {
            if (startupDone) return true;
            try {
                Startup();
            }
            catch (Exception e) {
                Debug.LogException(e);
                KillQuietly();
                return false;
            }
            startupDone = true;
            return true;
        }

        /// <summary>Moves to a time, applies the value and runs OnUpdate and, on reaching the end, OnComplete.</summary>
        internal void GotoElapsed(float to, bool sequenceCallbacks) {
            if (!active) return;
            if (TargetGone) { KillQuietly(); return; }
            if (!EnsureStartup()) return;
            float total = FullDuration;
            if (to > total - Epsilon) to = total;
            if (to < 0f) to = 0f;
            float from = elapsed;
            bool wasComplete = isComplete;
            elapsed = to;
            isComplete = loops >= 0 && to >= total;
            try {
                ApplyAt(from, wasComplete, sequenceCallbacks);
            }
            catch (Exception e) {
                Debug.LogException(e);
                KillQuietly();
                return;
            }
            if (!active) return;
            Fire(onUpdate);
            if (!active || !isComplete || wasComplete) return;
            Fire(onComplete);
            if (active && sequenceParent == null) DoKill();
        }

        /// <summary>The loop that `e` falls in and the normalised time inside it.</summary>
        internal void LoopState(float e, bool complete, out int loop, out float t) {
            if (duration <= 0f) {
                loop = complete ? Math.Max(0, loops - 1) : 0;
                t = 1f;
                return;
            }
            if (complete) {
                loop = loops - 1;
                t = 1f;
                return;
            }
            loop = (int)Math.Floor((e + Epsilon) / duration);
            t = Mathf.Clamp01((e - loop * duration) / duration);
        }

        /// <summary>The eased time inside a loop; a Yoyo loop of odd index runs backwards.</summary>
        internal float EasedInLoop(int loop, float t) {
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) t = 1f - t;
            return EaseManager.Evaluate(this, t);
        }

        //======================================================================
        // Control
        //======================================================================

        internal void Kill(bool complete) {
            if (!active || sequenceParent != null) return;
            if (complete) {
                CompleteNow(true);
                if (!active) return;
            }
            DoKill();
        }

        internal void CompleteNow(bool withCallbacks) {
            if (!active || sequenceParent != null || loops < 0 || isComplete) return;
            delayComplete = true;
            GotoElapsed(FullDuration, withCallbacks);
        }

        internal void Goto(float to, bool andPlay) {
            if (!active || sequenceParent != null) return;
            delayComplete = true;
            GotoElapsed(to, false);
            if (active) isPlaying = andPlay;
        }

        internal void Restart(bool includeDelay) {
            if (!active || sequenceParent != null) return;
            if (startupDone) {
                try {
                    Rewind();
                }
                catch (Exception e) {
                    Debug.LogException(e);
                    KillQuietly();
                    return;
                }
            }
            if (includeDelay) {
                elapsedDelay = 0f;
                delayComplete = delay <= 0f;
            }
            isPlaying = true;
        }

        internal void DoKill() {
            if (!active) return;
            active = false;
            isPlaying = false;
            TweenManager.Remove(this);
            (this as Sequence)?.KillChildren();
            Fire(onKill);
        }

        /// <summary>Kills without completing and without an error (destroyed target, a setter that threw).</summary>
        internal void KillQuietly() => DoKill();

        internal static void Fire(TweenCallback callback) {
            if (callback == null) return;
            try {
                callback();
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>A tween of one value, from the value it has when the tween starts to the end value.</summary>
    public abstract class Tweener : Tween {
        internal abstract void CaptureStart();

        /// <summary>Sets the value at eased progress p (0 = start, 1 = end; Incremental loops add the loop index).</summary>
        internal abstract void ApplyProgress(float p);

        internal override void Startup() => CaptureStart();

        internal override void ApplyAt(float from, bool wasComplete, bool sequenceCallbacks) {
            LoopState(elapsed, isComplete, out int loop, out float t);
            float p = EasedInLoop(loop, t);
            if (loopType == LoopType.Incremental) p += loop;
            ApplyProgress(p);
        }

        internal override void Rewind() {
            elapsed = 0f;
            isComplete = false;
            if (startupDone) ApplyProgress(EaseManager.Evaluate(this, 0f));
        }
    }

    /// <summary>
    /// Tweens and callbacks placed on a timeline. Its duration is the end of its last item; its own time (eased,
    /// Linear by default) drives the nested tweens. Each new Restart loop rewinds the nested tweens, last first.
    /// </summary>
    public sealed class Sequence : Tween {
        sealed class Item {
            internal float time;
            internal Tween tween;
            internal TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsertTime;
        float drivenPos = -1f;
        int drivenLoop;

        internal Sequence() { easeType = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);

        /// <summary>Inserts at the time of the last tween, interval or callback added.</summary>
        public Sequence Join(Tween t) => Insert(lastInsertTime, t);

        public Sequence Insert(float atPosition, Tween t) {
            if (!active || t == null || !t.active || t.sequenceParent != null || t == this) return this;
            TweenManager.Remove(t);
            t.sequenceParent = this;
            AddItem(new Item { time = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.SpanInSequence);
            lastInsertTime = atPosition;
            return this;
        }

        public Sequence AppendInterval(float interval) {
            if (!active) return this;
            lastInsertTime = duration;
            duration += Math.Max(0f, interval);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback) {
            if (!active || callback == null) return this;
            AddItem(new Item { time = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            lastInsertTime = atPosition;
            return this;
        }

        void AddItem(Item item) {
            int i = items.Count;
            while (i > 0 && items[i - 1].time > item.time) i--;
            items.Insert(i, item);
        }

        internal override void Startup() {
            drivenPos = -1f;
            drivenLoop = 0;
        }

        float SeqPos(int loop, float t) => Mathf.Clamp01(EasedInLoop(loop, t)) * duration;

        internal override void ApplyAt(float from, bool wasComplete, bool sequenceCallbacks) {
            LoopState(elapsed, isComplete, out int toLoop, out float t);
            if (toLoop < drivenLoop) {
                RewindChildren();
                drivenLoop = toLoop;
                DriveTo(SeqPos(toLoop, t), false);
                return;
            }
            if (toLoop > drivenLoop) {
                if (!DriveTo(SeqPos(drivenLoop, 1f), sequenceCallbacks)) return;
                // Long jumps play at most the last whole loop before the target one.
                int next = Math.Max(drivenLoop + 1, toLoop - 1);
                for (int l = next; l <= toLoop; l++) {
                    if (loopType != LoopType.Yoyo) RewindChildren();
                    drivenLoop = l;
                    if (!DriveTo(l == toLoop ? SeqPos(l, t) : SeqPos(l, 1f), sequenceCallbacks)) return;
                }
                return;
            }
            DriveTo(SeqPos(toLoop, t), sequenceCallbacks);
        }

        /// <summary>Moves the timeline from drivenPos to `to`; false once the sequence was killed by a callback.</summary>
        bool DriveTo(float to, bool callbacks) {
            float from = drivenPos;
            drivenPos = to;
            if (to >= from) {
                foreach (var item in items.ToArray()) {
                    if (item.time > to + Epsilon) break;
                    if (item.callback != null) {
                        if (callbacks && item.time > from + Epsilon) Fire(item.callback);
                    }
                    else {
                        var c = item.tween;
                        if (!c.active) continue;
                        float span = c.SpanInSequence;
                        if (from >= item.time + span && c.isComplete) continue;
                        DriveChild(c, Mathf.Clamp(to - item.time, 0f, span), callbacks);
                    }
                    if (!active) return false;
                }
            }
            else {
                for (int i = items.Count - 1; i >= 0; i--) {
                    var item = items[i];
                    var c = item.tween;
                    if (c == null || !c.active || from < item.time) continue;
                    DriveChild(c, Mathf.Clamp(to - item.time, 0f, c.SpanInSequence), callbacks);
                    if (!active) return false;
                }
            }
            return active;
        }

        static void DriveChild(Tween c, float local, bool callbacks) {
            if (local < c.delay) {
                if (c.startupDone && c.elapsed > 0f) c.GotoElapsed(0f, callbacks);
                return;
            }
            c.GotoElapsed(local - c.delay, callbacks);
        }

        void RewindChildren() {
            for (int i = items.Count - 1; i >= 0; i--) {
                var c = items[i].tween;
                if (c == null || !c.active || !c.startupDone) continue;
                try {
                    c.Rewind();
                }
                catch (Exception e) {
                    Debug.LogException(e);
                    c.KillQuietly();
                }
            }
            drivenPos = -1f;
        }

        internal override void Rewind() {
            elapsed = 0f;
            isComplete = false;
            RewindChildren();
            drivenLoop = 0;
        }

        internal void KillChildren() {
            foreach (var item in items) {
                var c = item.tween;
                if (c == null || !c.active) continue;
                c.active = false;
                c.isPlaying = false;
                (c as Sequence)?.KillChildren();
                Fire(c.onKill);
            }
        }
    }
}
