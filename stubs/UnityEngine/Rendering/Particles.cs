// Stand-in for UnityEngine.ParticleSystem and ParticleSystemForceField: particles are plain records that are emitted, age, move and die each frame; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    /// <summary>
    /// A particle system. Positions are kept in world space (as with simulationSpace World). While playing it emits
    /// emission.rateOverTime particles a second; every particle moves by its velocity, gravityModifier and the
    /// force fields of externalForces, loses remainingLifetime, and is removed at zero. Deactivating the object
    /// stops and clears it; activating it plays it again when playOnAwake is set.
    /// </summary>
    public class ParticleSystem : Behaviour {
        static readonly List<ParticleSystem> simulated = new List<ParticleSystem>();

        static ParticleSystem() {
            Engine.Updated += SimulateAll;
            Engine.Resetting += simulated.Clear;
        }

        // Main module
        float duration = 5f;
        bool looping = true;
        MinMaxCurve startLifetime = 5f;
        MinMaxCurve startSpeed = 5f;
        MinMaxCurve startSize = 1f;
        MinMaxGradient startColor = Color.white;
        MinMaxCurve gravityModifier = 0f;
        float simulationSpeed = 1f;
        bool playOnAwake = true;
        int maxParticles = 1000;
        bool useUnscaledTime;
        // Emission module
        bool emissionEnabled = true;
        MinMaxCurve rateOverTime = 10f;
        // External forces module
        bool externalForcesEnabled;
        float externalForcesMultiplier = 1f;
        List<ParticleSystemForceField> influences = new List<ParticleSystemForceField>();
        // State
        List<Particle> particles = new List<Particle>();
        bool playing;
        bool paused;
        float playTime;
        float emitCarry;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ExternalForcesModule externalForces => new ExternalForcesModule(this);

        public int particleCount => particles.Count;
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isEmitting => playing && !paused && (looping || playTime < duration);

        //======================================================================
        // Playback
        //======================================================================

        internal override void EngineEnabled() {
            if (!simulated.Contains(this)) simulated.Add(this);
            if (playOnAwake) PlaySelf();
        }

        internal override void EngineDisabled() {
            simulated.Remove(this);
            playing = false;
            paused = false;
            particles.Clear();
        }

        public void Play() => Play(true);

        public void Play(bool withChildren) {
            foreach (var ps in Systems(withChildren)) ps.PlaySelf();
        }

        void PlaySelf() {
            if (!isActiveAndEnabled) return;
            if (!playing || paused) {
                if (!paused) {
                    playTime = 0f;
                    emitCarry = 0f;
                }
                playing = true;
                paused = false;
            }
            else if (!looping && playTime >= duration) {
                playTime = 0f;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {
            foreach (var ps in Systems(withChildren)) {
                ps.playing = false;
                ps.paused = false;
                ps.playTime = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.particles.Clear();
            }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren) {
            foreach (var ps in Systems(withChildren)) {
                if (ps.playing) ps.paused = true;
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren) {
            foreach (var ps in Systems(withChildren)) ps.particles.Clear();
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        //======================================================================
        // Emission and particles
        //======================================================================

        /// <summary>Emits count particles at once, up to maxParticles, whether or not the system is playing.</summary>
        public void Emit(int count) => EmitInternal(count, default);

        public void Emit(EmitParams emitParams, int count) => EmitInternal(count, emitParams);

        void EmitInternal(int count, EmitParams p) {
            var t = transform;
            for (int i = 0; i < count && particles.Count < maxParticles; ++i) {
                // Start lifetime, speed and size are read at curve time 0 here, while Unity
                // evaluates them at the system's current point in its duration and draws a random
                // value per particle in the random modes.
                float lifetime = p.hasStartLifetime ? p.startLifetime : startLifetime.Value(0f);
                // Particles start at the emitter's position and move along its forward axis, while
                // Unity spreads positions and directions over its shape module.
                var position = p.hasPosition ? (p.applyShapeToPosition ? t.position + p.position : p.position) : t.position;
                particles.Add(new Particle {
                    position = position,
                    velocity = p.hasVelocity ? p.velocity : t.forward * startSpeed.Value(0f),
                    startLifetime = lifetime,
                    remainingLifetime = lifetime,
                    startSize = p.hasStartSize ? p.startSize : startSize.Value(0f),
                    startColor = p.hasStartColor ? p.startColor : startColor.Value(),
                    rotation = p.rotation
                });
            }
        }

        /// <summary>Copies up to size particles into the array and returns how many were copied.</summary>
        public int GetParticles(Particle[] particles) => GetParticles(particles, particles.Length, 0);

        public int GetParticles(Particle[] particles, int size) => GetParticles(particles, size, 0);

        public int GetParticles(Particle[] particles, int size, int offset) {
            int n = Mathf.Max(0, Mathf.Min(Mathf.Min(size, particles.Length), this.particles.Count - offset));
            this.particles.CopyTo(offset, particles, 0, n);
            return n;
        }

        /// <summary>Replaces the particles with the first size of the array; those at zero lifetime go at the next update.</summary>
        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length, 0);

        public void SetParticles(Particle[] particles, int size) => SetParticles(particles, size, 0);

        public void SetParticles(Particle[] particles, int size, int offset) {
            int n = Mathf.Max(0, Mathf.Min(Mathf.Min(size, particles.Length), maxParticles));
            if (offset == 0) this.particles.Clear();
            for (int i = 0; i < n; ++i) {
                if (offset + i < this.particles.Count) this.particles[offset + i] = particles[i];
                else this.particles.Add(particles[i]);
            }
        }

        static void SimulateAll() {
            foreach (var ps in simulated.ToArray()) {
                if (!ps.destroyed && ps.isActiveAndEnabled) ps.Step();
            }
        }

        void Step() {
            if (paused) return;
            float dt = (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * simulationSpeed;
            if (dt <= 0f) return;

            if (playing) {
                bool emittingNow = looping || playTime < duration;
                float normalized = duration > 0f ? (playTime % duration) / duration : 0f;
                playTime += dt;
                if (emittingNow && emissionEnabled) {
                    emitCarry += rateOverTime.Value(normalized) * dt;
                    int n = (int)emitCarry;
                    emitCarry -= n;
                    if (n > 0) Emit(n);
                }
            }

            // The gravity modifier is sampled at time 0 on every step, while Unity evaluates it
            // across the system's duration.
            var gravity = Physics.gravity * gravityModifier.Value(0f);
            for (int i = particles.Count - 1; i >= 0; --i) {
                var p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) {
                    particles.RemoveAt(i);
                    continue;
                }
                var v = p.velocity + gravity * dt;
                if (externalForcesEnabled) v = ApplyForces(p.position, v, dt);
                p.velocity = v;
                p.position += v * dt;
                particles[i] = p;
            }

            if (playing && !looping && playTime >= duration && particles.Count == 0) playing = false;
        }

        Vector3 ApplyForces(Vector3 position, Vector3 velocity, float dt) {
            // Only fields added through AddInfluence act here, as with Unity's List influence
            // filter; Unity's default layer-mask filter also applies other force fields in the
            // scene.
            foreach (var field in influences) {
                if (field == null || !field.isActiveAndEnabled) continue;
                var centre = field.transform.position;
                var toCentre = centre - position;
                float distance = toCentre.magnitude;
                // Every field acts as a sphere around its transform's position, while Unity's
                // force fields can also be hemisphere, cylinder or box shaped.
                if (distance > field.endRange || distance < field.startRange) continue;
                var accel = field.transform.rotation * new Vector3(field.directionX.Value(0f), field.directionY.Value(0f), field.directionZ.Value(0f));
                if (distance > 1e-5f) accel += toCentre / distance * field.gravity.Value(0f);
                velocity += accel * (externalForcesMultiplier * dt);
                float drag = field.drag.Value(0f) * externalForcesMultiplier;
                if (drag > 0f) velocity *= Mathf.Max(0f, 1f - drag * dt);
            }
            return velocity;
        }

        //======================================================================
        // Values and modules
        //======================================================================

        [Serializable]
        public struct MinMaxCurve {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;
            public AnimationCurve curve;
            public float curveMultiplier;

            public MinMaxCurve(float constant) {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = 0f;
                constantMax = constant;
                curve = null;
                curveMultiplier = 0f;
            }

            public MinMaxCurve(float min, float max) {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
                curve = null;
                curveMultiplier = 0f;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) {
                mode = ParticleSystemCurveMode.Curve;
                constantMin = 0f;
                constantMax = 0f;
                this.curve = curve;
                curveMultiplier = multiplier;
            }

            public float constant { get => constantMax; set => constantMax = value; }

            /// <summary>Two constants give their middle: there is no random pick here, so runs repeat.</summary>
            public float Evaluate(float time) => Value(time);

            internal float Value(float time) {
                switch (mode) {
                    case ParticleSystemCurveMode.TwoConstants: return (constantMin + constantMax) * 0.5f;
                    case ParticleSystemCurveMode.Curve:
                    case ParticleSystemCurveMode.TwoCurves: return curve != null ? curve.Evaluate(time) * curveMultiplier : 0f;
                    default: return constantMax;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color color) {
                mode = ParticleSystemGradientMode.Color;
                colorMin = new Color(0f, 0f, 0f, 0f);
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max) {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public Color color { get => colorMax; set => colorMax = value; }

            /// <summary>
            /// Two colours give their half-way blend, while Unity picks a random colour between
            /// them for each particle; the gradient modes fall back to colorMax here rather than
            /// sampling a gradient.
            /// </summary>
            internal Color Value() => mode == ParticleSystemGradientMode.TwoColors ? Color.Lerp(colorMin, colorMax, 0.5f) : colorMax;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        [Serializable]
        public struct Particle {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color startColor { get; set; }
            public float rotation { get; set; }
        }

        public struct EmitParams {
            Vector3 positionValue;
            Vector3 velocityValue;
            float startLifetimeValue;
            float startSizeValue;
            Color startColorValue;
            internal bool hasPosition, hasVelocity, hasStartLifetime, hasStartSize, hasStartColor;

            public Vector3 position { get => positionValue; set { positionValue = value; hasPosition = true; } }
            public Vector3 velocity { get => velocityValue; set { velocityValue = value; hasVelocity = true; } }
            public float startLifetime { get => startLifetimeValue; set { startLifetimeValue = value; hasStartLifetime = true; } }
            public float startSize { get => startSizeValue; set { startSizeValue = value; hasStartSize = true; } }
            public Color startColor { get => startColorValue; set { startColorValue = value; hasStartColor = true; } }
            public float rotation { get; set; }
            /// <summary>When set, the given position is an offset from the emitter instead of a world position.</summary>
            public bool applyShapeToPosition { get; set; }
        }

        public struct MainModule {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get => system.duration; set => system.duration = Mathf.Max(0.05f, value); }
            public bool loop { get => system.looping; set => system.looping = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public MinMaxCurve startSpeed { get => system.startSpeed; set => system.startSpeed = value; }
            public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
            public MinMaxCurve gravityModifier { get => system.gravityModifier; set => system.gravityModifier = value; }
            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = Mathf.Max(0, value); }
            public bool useUnscaledTime { get => system.useUnscaledTime; set => system.useUnscaledTime = value; }
        }

        public struct EmissionModule {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
            /// <summary>
            /// Only constantMax is read and written, so with a curve rate the multiplier has no
            /// effect, while Unity's multiplier scales the curve as well.
            /// </summary>
            public float rateOverTimeMultiplier { get => system.rateOverTime.constant; set { var r = system.rateOverTime; r.constant = value; system.rateOverTime = r; } }
        }

        public struct ExternalForcesModule {
            readonly ParticleSystem system;
            internal ExternalForcesModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.externalForcesEnabled; set => system.externalForcesEnabled = value; }
            public float multiplier { get => system.externalForcesMultiplier; set => system.externalForcesMultiplier = value; }
            public int influenceCount => system.influences.Count;

            public void AddInfluence(ParticleSystemForceField field) => system.influences.Add(field);
            public void RemoveInfluence(int index) => system.influences.RemoveAt(index);
            public void RemoveInfluence(ParticleSystemForceField field) => system.influences.Remove(field);
            public void RemoveAllInfluences() => system.influences.Clear();
            public ParticleSystemForceField GetInfluence(int index) => system.influences[index];
        }
    }

    /// <summary>Pulls the particles of the systems that list it as an influence: gravity toward its centre, a directional push, and drag, between startRange and endRange.</summary>
    public class ParticleSystemForceField : Behaviour {
        public float startRange { get; set; }
        public float endRange { get; set; } = 5f;
        public ParticleSystem.MinMaxCurve gravity { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve directionX { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve directionY { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve directionZ { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve drag { get; set; } = 0f;
    }
}
