// Stand-in for Dreamteck Splines' SplineFollower: while following it moves along its forward axis for a set time, then reports its end once.
using UnityEngine;
using UnityEngine.Events;

namespace Dreamteck.Splines {
    public class SplineFollower : MonoBehaviour {
        /// <summary>Whether the follower moves; set to true to start a ride.</summary>
        public bool follow;

        /// <summary>Seconds (scaled time) from the start of the ride to its end.</summary>
        public float followDuration = 2f;

        /// <summary>Units per second along the follower's forward axis while following.</summary>
        public float followSpeed = 1f;

        /// <summary>How far along the ride the follower is, 0 to 1.</summary>
        public double progress;

        /// <summary>
        /// Invoked once when the ride reaches its end. The scene binds it (as Slide.OnComplete); listeners whose
        /// target is a component of the same prefab follow the copy on Instantiate.
        /// </summary>
        public UnityEvent onEndReached = new UnityEvent();

        bool endReported;

        void Update() {
            if (!follow || endReported) return;
            double remaining = (1.0 - progress) * followDuration;
            float step = remaining < Time.deltaTime ? (float)remaining : Time.deltaTime;
            progress = followDuration <= 0f || remaining <= Time.deltaTime + 1e-6 ? 1.0 : progress + step / followDuration;
            transform.position += transform.forward * (followSpeed * step);
            if (progress >= 1.0) {
                endReported = true;
                onEndReached.Invoke();
            }
        }
    }
}
