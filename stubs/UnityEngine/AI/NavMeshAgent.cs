// Stand-in for UnityEngine.AI.NavMeshAgent and NavMeshObstacle: an agent walks in a straight line to its destination at its speed, turning to face the way it goes.
using System.Collections.Generic;

namespace UnityEngine.AI {
    /// <summary>
    /// Each frame an enabled agent with a path moves toward its destination by speed × Time.deltaTime (no
    /// acceleration ramp) and stops stoppingDistance short of it. Every enabled, active agent counts as on the NavMesh.
    /// </summary>
    public class NavMeshAgent : Behaviour {
        static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();

        static NavMeshAgent() {
            Engine.Updated += MoveAll;
            Engine.Resetting += agents.Clear;
        }

        Vector3 target;
        bool pathSet;
        Vector3 simulatedPosition;
        Vector3 currentVelocity;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }

        public bool isOnNavMesh => isActiveAndEnabled;
        public bool hasPath => pathSet;
        public bool pathPending => false;

        public Vector3 destination {
            get => pathSet ? target : Position;
            set => SetDestination(value);
        }

        /// <summary>The straight-line distance left to the destination; zero without a path.</summary>
        public float remainingDistance => pathSet ? Vector3.Distance(Position, target) : 0f;

        public Vector3 velocity { get => currentVelocity; set => currentVelocity = value; }

        /// <summary>The agent's own position, which the transform follows while updatePosition is set.</summary>
        public Vector3 nextPosition {
            get => Position;
            set {
                simulatedPosition = value;
                if (updatePosition) transform.position = value;
            }
        }

        Vector3 Position => updatePosition ? transform.position : simulatedPosition;

        internal override void EngineEnabled() {
            simulatedPosition = transform.position;
            if (!agents.Contains(this)) agents.Add(this);
        }

        internal override void EngineDisabled() {
            agents.Remove(this);
            pathSet = false;
            currentVelocity = Vector3.zero;
        }

        public bool SetDestination(Vector3 target) {
            if (!isOnNavMesh) {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            this.target = target;
            pathSet = true;
            return true;
        }

        public void ResetPath() {
            pathSet = false;
            currentVelocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition) {
            ResetPath();
            simulatedPosition = newPosition;
            transform.position = newPosition;
            return true;
        }

        static void MoveAll() {
            foreach (var agent in agents.ToArray()) {
                if (!agent.destroyed && agent.isActiveAndEnabled) agent.Step(Time.deltaTime);
            }
        }

        void Step(float dt) {
            if (updatePosition) simulatedPosition = transform.position;
            if (!pathSet || isStopped || dt <= 0f) {
                currentVelocity = Vector3.zero;
                return;
            }
            var toTarget = target - simulatedPosition;
            float left = toTarget.magnitude - stoppingDistance;
            if (left <= 1e-4f) {
                currentVelocity = Vector3.zero;
                return;
            }
            var direction = toTarget.normalized;
            float step = Mathf.Min(speed * dt, left);
            currentVelocity = direction * (step / dt);
            simulatedPosition += direction * step;
            if (updatePosition) transform.position = simulatedPosition;
            var flat = new Vector3(direction.x, 0f, direction.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f) {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            }
        }
    }

    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    /// <summary>Keeps its shape and carving settings; there is no NavMesh for it to carve.</summary>
    public class NavMeshObstacle : Behaviour {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Capsule;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public bool carving { get; set; }
        public bool carveOnlyStationary { get; set; } = true;
    }
}
