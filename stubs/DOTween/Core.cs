// Small working replacement of DOTween: the getter/setter delegates, the generic tweener (DG.Tweening.Core) and its option types (DG.Tweening.Plugins.Options).
using System;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core {
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// A tweener of a T1 value read with the getter and written with the setter. Its start (a T2) is taken from
    /// the getter when the tween starts; `evaluate` gives the value at an eased progress.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct {
        public T2 startValue, endValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal Func<T1, T2> readStart;
        internal Func<TweenerCore<T1, T2, TPlugOptions>, float, T1> evaluate;

        internal TweenerCore() { }

        internal override void CaptureStart() => startValue = readStart(getter());

        internal override void ApplyProgress(float p) => setter(evaluate(this, p));
    }
}

namespace DG.Tweening.Plugins.Options {
    public struct NoOptions { }

    public struct FloatOptions {
        public bool snapping;
    }

    public struct VectorOptions {
        public bool snapping;
    }

    public struct ColorOptions { }

    /// <summary>The rotation mode of a DORotate/DOLocalRotate tween.</summary>
    public struct QuaternionOptions {
        public RotateMode rotateMode;
    }

    public struct PathOptions {
        public PathType pathType;
        public PathMode mode;
    }

    public struct Vector3ArrayOptions {
        public bool snapping;
    }
}
