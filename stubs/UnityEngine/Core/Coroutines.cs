// Stand-in for Unity's coroutine scheduler, yield instructions and MonoBehaviour.Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float waitUntil;
        internal bool finished;
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>
    /// The engine resumes this right after LateUpdate, because nothing is rendered; in Unity it
    /// waits until the frame's rendering is done.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        float waitUntil = -1f;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting {
            get {
                if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < waitUntil - 1e-5f;
                if (!wait) waitUntil = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction {
        internal string sceneName;
        bool done;
        float progressValue;

        public bool isDone => done;
        public float progress => progressValue;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        /// <summary>
        /// A handler added after Complete has run is never called in this stub, unlike Unity, which
        /// calls a late handler at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void SetProgress(float p) => progressValue = p;

        internal void Complete() {
            progressValue = 1f;
            done = true;
            completed?.Invoke(this);
        }
    }

    internal static class Coroutines {
        internal enum Phase { FixedUpdate, Update, EndOfFrame }

        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();

        class Invocation {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeatRate;
        }

        internal static void Clear() {
            running.Clear();
            invocations.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co) {
            co.finished = true;
            running.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine) {
            foreach (var co in running.Where(c => c.owner == owner && c.root == routine).ToArray()) Stop(co);
        }

        internal static void Stop(MonoBehaviour owner, string methodName) {
            foreach (var co in running.Where(c => (object)c.owner == owner && c.root.GetType().Name.Contains("<" + methodName + ">")).ToArray()) Stop(co);
        }

        internal static void StopAll(MonoBehaviour owner) {
            foreach (var co in running.Where(c => (object)c.owner == owner).ToArray()) Stop(co);
        }

        /// <summary>Resumes, once, each coroutine whose wait ends in this phase.</summary>
        internal static void Resume(Phase phase) {
            foreach (var co in running.ToArray()) {
                if (co.finished || !running.Contains(co)) continue;
                if (co.owner.destroyed) { Stop(co); continue; }
                if (IsReady(co, phase)) Step(co);
            }
            if (phase == Phase.Update) RunInvocations();
        }

        static bool IsReady(Coroutine co, Phase phase) {
            switch (co.waitingOn) {
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.time >= co.waitUntil - 1e-5f;
                case Coroutine other:
                    return phase == Phase.Update && other.finished;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                case IEnumerator custom:
                    return phase == Phase.Update && !custom.MoveNext();
                default:
                    return phase == Phase.Update;
            }
        }

        /// <summary>Runs the coroutine until its next yield; nested enumerators run in place.</summary>
        static void Step(Coroutine co) {
            co.waitingOn = null;
            while (co.stack.Count > 0) {
                var top = co.stack.Peek();
                bool more;
                try {
                    more = top.MoveNext();
                }
                catch (Exception e) {
                    Debug.LogException(e, co.owner);
                    Stop(co);
                    return;
                }
                if (co.finished) return;
                if (!more) {
                    co.stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) {
                    co.stack.Push(nested);
                    continue;
                }
                if (current is CustomYieldInstruction custom && !custom.keepWaiting) {
                    continue;
                }
                if (current is WaitForSeconds wait) co.waitUntil = Time.time + wait.seconds;
                co.waitingOn = current;
                return;
            }
            co.finished = true;
            running.Remove(co);
        }

        //======================================================================
        // Invoke
        //======================================================================

        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeatRate) =>
            invocations.Add(new Invocation { owner = owner, method = method, time = Time.time + delay, repeatRate = repeatRate });

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invocations.RemoveAll(i => (object)i.owner == owner && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            invocations.Any(i => (object)i.owner == owner && (method == null || i.method == method));

        static void RunInvocations() {
            foreach (var inv in invocations.ToArray()) {
                if (!invocations.Contains(inv) || Time.time < inv.time - 1e-5f) continue;
                if (inv.owner.destroyed) { invocations.Remove(inv); continue; }
                if (inv.repeatRate > 0) inv.time += inv.repeatRate;
                else invocations.Remove(inv);
                if (inv.owner.isActiveAndEnabled || inv.repeatRate <= 0) Messages.Callback(inv.owner, inv.method);
            }
        }
    }
}
