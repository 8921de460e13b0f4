// Stand-in for UnityEngine's Bounds: real maths, as the project calls it.
using System;
using System.Globalization;

namespace UnityEngine {
    // Axis-aligned box kept as centre and half-size, as Unity does.
    [Serializable]
    public struct Bounds : IEquatable<Bounds> {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size {
            get { return extents * 2f; }
            set { extents = value * 0.5f; }
        }
        public Vector3 min {
            get { return center - extents; }
            set { SetMinMax(value, max); }
        }
        public Vector3 max {
            get { return center + extents; }
            set { SetMinMax(min, value); }
        }

        public void SetMinMax(Vector3 min, Vector3 max) {
            extents = (max - min) * 0.5f;
            center = min + extents;
        }

        public void Encapsulate(Vector3 point) {
            Vector3 lo = min, hi = max;
            SetMinMax(new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
                new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
        }
        public void Encapsulate(Bounds bounds) {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public void Expand(float amount) {
            amount *= 0.5f;
            extents += new Vector3(amount, amount, amount);
        }
        public void Expand(Vector3 amount) { extents += amount * 0.5f; }

        public bool Contains(Vector3 point) {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }
        public bool Intersects(Bounds bounds) {
            Vector3 lo = min, hi = max, blo = bounds.min, bhi = bounds.max;
            return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
        }

        public bool Equals(Bounds other) { return center.Equals(other.center) && extents.Equals(other.extents); }
        public override bool Equals(object other) { return other is Bounds b && Equals(b); }
        public override int GetHashCode() { return center.GetHashCode() ^ (extents.GetHashCode() << 2); }
        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", center, extents);
        }
    }
}
