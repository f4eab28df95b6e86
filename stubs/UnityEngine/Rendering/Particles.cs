// Stand-in for UnityEngine.ParticleSystem: the modules hold their settings (module structs write through to
// the system, as in Unity) and the system records play/stop and how many particles it was told to emit.
// No particles are simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        [Serializable]
        private sealed class Settings
        {
            public float duration = 5f, gravityModifier;
            public bool loop = true, playOnAwake = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, rateOverTime = 10f, size = 1f;
            public MinMaxGradient startColor = Color.white, color = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles = 1000;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float angle = 25f, radius = 1f;
            public Vector3 shapeRotation;
            public bool colorOverLifetime, sizeOverLifetime;
        }

        private readonly Settings m_Settings = new Settings();

        /// <summary>
        /// isPlaying starts true even when main.playOnAwake is false. In Unity, a system with
        /// playOnAwake off does not play until Play is called.
        /// </summary>
        public bool isPlaying { get; private set; } = true;
        public bool isStopped => !isPlaying;
        /// <summary>Particles emitted through Emit since the system was made or last cleared.</summary>
        public int emittedCount { get; private set; }
        /// <summary>The velocity of the latest Emit(EmitParams, count) call.</summary>
        public Vector3 lastEmitVelocity { get; private set; }

        public MainModule main => new MainModule(m_Settings);
        public EmissionModule emission => new EmissionModule(m_Settings);
        public ShapeModule shape => new ShapeModule(m_Settings);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(m_Settings);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(m_Settings);

        public void Play() => Play(true);
        /// <summary>
        /// withChildren is ignored, so child particle systems are neither played nor stopped,
        /// unlike Unity.
        /// </summary>
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            isPlaying = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) emittedCount = 0;
        }
        public void Clear() => emittedCount = 0;
        /// <summary>
        /// The count is never capped by main.maxParticles and never falls, because no particles die
        /// here. A negative count adds nothing.
        /// </summary>
        public void Emit(int count) => emittedCount += Math.Max(0, count);
        public void Emit(EmitParams emitParams, int count) { lastEmitVelocity = emitParams.velocity; Emit(count); }

        public struct EmitParams
        {
            public Vector3 velocity { get; set; }
            public Vector3 position { get; set; }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; curveMultiplier = 0f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constant = 0f; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct MainModule
        {
            private readonly Settings s;
            internal MainModule(object settings) { s = (Settings)settings; }
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            /// <summary>
            /// Only the constant of the curve is kept, so a curve given here reads back as a plain
            /// constant, unlike Unity, which keeps the whole curve.
            /// </summary>
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value.constant; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly Settings s;
            internal EmissionModule(object settings) { s = (Settings)settings; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly Settings s;
            internal ShapeModule(object settings) { s = (Settings)settings; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float angle { get => s.angle; set => s.angle = value; }
            public float radius { get => s.radius; set => s.radius = value; }
            public Vector3 rotation { get => s.shapeRotation; set => s.shapeRotation = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly Settings s;
            internal ColorOverLifetimeModule(object settings) { s = (Settings)settings; }
            public bool enabled { get => s.colorOverLifetime; set => s.colorOverLifetime = value; }
            public MinMaxGradient color { get => s.color; set => s.color = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly Settings s;
            internal SizeOverLifetimeModule(object settings) { s = (Settings)settings; }
            public bool enabled { get => s.sizeOverLifetime; set => s.sizeOverLifetime = value; }
            public MinMaxCurve size { get => s.size; set => s.size = value; }
        }
    }
}
