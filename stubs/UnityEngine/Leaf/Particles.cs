// Stand-in for Unity's ParticleSystem (headless): nothing is simulated; modules write through to their system's kept values.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    /// <summary>
    /// Cone and Box are the first two values here, so their numbers differ from Unity's, where
    /// other shapes such as Sphere come first.
    /// </summary>
    public enum ParticleSystemShapeType { Cone, Box }
    /// <summary>
    /// Unity's enum also has Low before Medium, so Medium and High carry other numbers here than in
    /// Unity.
    /// </summary>
    public enum ParticleSystemNoiseQuality { Medium, High }
    public enum ParticleSystemAnimationMode { Grid, Sprites }

    internal static class ModuleValues
    {
        public static T G<T>(this Dictionary<string, object> d, T fallback, [CallerMemberName] string key = null) => d.TryGetValue(key, out var v) ? (T)v : fallback;
        public static void S<T>(this Dictionary<string, object> d, T value, [CallerMemberName] string key = null) => d[key] = value;
    }

    public class ParticleSystem : Component
    {
        readonly Dictionary<string, Dictionary<string, object>> _modules = new();
        readonly List<Sprite> _sheetSprites = new();
        Particle[] _particles = Array.Empty<Particle>();
        Dictionary<string, object> M(string module) => _modules.TryGetValue(module, out var d) ? d : _modules[module] = new();

        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(M("main"));
        public EmissionModule emission => new EmissionModule(M("emission"));
        public ShapeModule shape => new ShapeModule(M("shape"));
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(M("velocity"));
        public NoiseModule noise => new NoiseModule(M("noise"));
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(M("sheet"), _sheetSprites);
        public TrailModule trails => new TrailModule(M("trails"));
        public CollisionModule collision => new CollisionModule(M("collision"));

        /// <summary>
        /// Play only sets isPlaying and emits nothing, so GetParticles returns only what
        /// SetParticles last stored, unlike Unity, where playing spawns particles from the module
        /// settings.
        /// </summary>
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            isPlaying = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) Clear();
        }
        public void Clear(bool withChildren = true) => _particles = Array.Empty<Particle>();
        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _particles.Length);
            Array.Copy(_particles, particles, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size) => _particles = particles[..Math.Min(size, Math.Min(particles.Length, main.maxParticles))];

        public struct Particle
        {
            public Vector3 velocity { get; set; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant => constantMax;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public MinMaxGradient(Color color) { colorMin = colorMax = color; }
            public Color color => colorMax;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly Dictionary<string, object> _v;
            internal MainModule(Dictionary<string, object> v) { _v = v; }
            /// <summary>
            /// duration and loop, like shape position, velocity z and the trails and collision
            /// enabled flags, can be set but not read here, unlike Unity, where they also have
            /// getters.
            /// </summary>
            public float duration { set => _v.S(value); }
            public bool loop { set => _v.S(value); }
            public MinMaxCurve startLifetime { get => _v.G(new MinMaxCurve(5f)); set => _v.S(value); }
            public MinMaxCurve startSpeed { get => _v.G(new MinMaxCurve(5f)); set => _v.S(value); }
            public MinMaxCurve startSize { get => _v.G(new MinMaxCurve(1f)); set => _v.S(value); }
            public MinMaxGradient startColor { get => _v.G(new MinMaxGradient(Color.white)); set => _v.S(value); }
            public int maxParticles { get => _v.G(1000); set => _v.S(value); }
        }

        public struct EmissionModule
        {
            readonly Dictionary<string, object> _v;
            internal EmissionModule(Dictionary<string, object> v) { _v = v; }
            public bool enabled { get => _v.G(true); set => _v.S(value); }
            public MinMaxCurve rateOverTime { get => _v.G(new MinMaxCurve(10f)); set => _v.S(value); }
        }

        public struct ShapeModule
        {
            readonly Dictionary<string, object> _v;
            internal ShapeModule(Dictionary<string, object> v) { _v = v; }
            public ParticleSystemShapeType shapeType { get => _v.G(ParticleSystemShapeType.Cone); set => _v.S(value); }
            public Vector3 position { set => _v.S(value); }
            public Vector3 scale { get => _v.G(new Vector3(1, 1, 1)); set => _v.S(value); }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly Dictionary<string, object> _v;
            internal VelocityOverLifetimeModule(Dictionary<string, object> v) { _v = v; }
            public bool enabled { get => _v.G(false); set => _v.S(value); }
            public MinMaxCurve x { get => _v.G(new MinMaxCurve(0f)); set => _v.S(value); }
            public MinMaxCurve y { get => _v.G(new MinMaxCurve(0f)); set => _v.S(value); }
            public MinMaxCurve z { set => _v.S(value); }
        }

        public struct NoiseModule
        {
            readonly Dictionary<string, object> _v;
            internal NoiseModule(Dictionary<string, object> v) { _v = v; }
            public bool enabled { get => _v.G(false); set => _v.S(value); }
            public MinMaxCurve strength { get => _v.G(new MinMaxCurve(1f)); set => _v.S(value); }
            public float frequency { get => _v.G(0.5f); set => _v.S(value); }
            public MinMaxCurve scrollSpeed { get => _v.G(new MinMaxCurve(0f)); set => _v.S(value); }
            public ParticleSystemNoiseQuality quality { get => _v.G(ParticleSystemNoiseQuality.High); set => _v.S(value); }
        }

        public struct TextureSheetAnimationModule
        {
            readonly Dictionary<string, object> _v;
            readonly List<Sprite> _sprites;
            internal TextureSheetAnimationModule(Dictionary<string, object> v, List<Sprite> sprites) { _v = v; _sprites = sprites; }
            public bool enabled { get => _v.G(false); set => _v.S(value); }
            public ParticleSystemAnimationMode mode { get => _v.G(ParticleSystemAnimationMode.Grid); set => _v.S(value); }
            public int spriteCount => _sprites.Count;
            public Sprite GetSprite(int index) => _sprites[index];
            public void AddSprite(Sprite sprite) => _sprites.Add(sprite);
            public void RemoveSprite(int index) => _sprites.RemoveAt(index);
        }

        public struct TrailModule
        {
            readonly Dictionary<string, object> _v;
            internal TrailModule(Dictionary<string, object> v) { _v = v; }
            public bool enabled { set => _v.S(value); }
        }

        public struct CollisionModule
        {
            readonly Dictionary<string, object> _v;
            internal CollisionModule(Dictionary<string, object> v) { _v = v; }
            public bool enabled { set => _v.S(value); }
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
