// Stand-in for Unity's engine components and settings (UnityEngine, UnityEngine.Rendering): cameras,
// renderers, materials, lights, animator, particles, render and quality settings, and Input and
// Time, whose values the host sets each frame. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera? main =>
            Object.Live.OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
    }

    public class Renderer : Component
    {
        private Material[] _materials = Array.Empty<Material>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        /// <summary>The color DynamicGI.SetEmissive last gave this renderer.</summary>
        public Color realtimeEmissive { get; internal set; }

        public Material[] materials
        {
            get => (Material[])_materials.Clone();
            set => _materials = (Material[])value.Clone();
        }

        /// <summary>The stand-in makes no per-renderer instances, so this is the same array.</summary>
        public Material[] sharedMaterials => materials;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class Collider : Component
    {
    }

    /// <summary>Named shader properties; HasProperty is true for those the material holds.</summary>
    public sealed class Material : Object
    {
        private readonly Dictionary<string, object> _properties;
        private readonly HashSet<string> _keywords;

        public Material()
        {
            _properties = new Dictionary<string, object>();
            _keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            _properties = new Dictionary<string, object>(source._properties);
            _keywords = new HashSet<string>(source._keywords);
        }

        /// <summary>2000, the geometry queue, until set.</summary>
        public int renderQueue { get; set; } = 2000;

        public bool HasProperty(string property) => _properties.ContainsKey(property);
        public Color GetColor(string property) => _properties.TryGetValue(property, out object? v) && v is Color c ? c : default;
        public void SetColor(string property, Color value) => _properties[property] = value;
        public void SetFloat(string property, float value) => _properties[property] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }

    public sealed class Light : Behaviour
    {
    }

    /// <summary>
    /// Holds the controller's state names; Play jumps to a state and Update moves its normalized
    /// time on by delta × speed.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        public List<string> stateNames = new List<string>();
        public float speed { get; set; } = 1f;
        public int currentStateHash;
        public float normalizedTime;

        public static int StringToHash(string name) =>
            name.Aggregate(17, (hash, c) => unchecked(hash * 31 + c));

        /// <summary>
        /// layerIndex is ignored here, so a state on any layer counts. Unity looks for the state
        /// only on the given layer.
        /// </summary>
        public bool HasState(int layerIndex, int stateId) => stateNames.Any(s => StringToHash(s) == stateId);

        /// <summary>
        /// The layer argument is ignored here.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            currentStateHash = stateNameHash;
            this.normalizedTime = normalizedTime;
        }

        public void Update(float deltaTime) => normalizedTime += deltaTime * speed;
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear
    }

    public sealed class ParticleSystem : Component
    {
        private bool _emissionEnabled = true;
        public bool isPlaying { get; private set; } = true;

        public EmissionModule emission => new EmissionModule(this);

        /// <summary>
        /// Both arguments are ignored here, so child systems are not stopped. Unity also stops the
        /// children when withChildren is true.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        /// <summary>A view onto its particle system, as Unity's modules are.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) => _system = system;

            public bool enabled
            {
                get => _system._emissionEnabled;
                set => _system._emissionEnabled = value;
            }
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color ambientLight { get; set; }
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>Records the color on the renderer; the stand-in has no global illumination to light.</summary>
        public static void SetEmissive(Renderer renderer, Color color) => renderer.realtimeEmissive = color;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>The host sets each frame's held keys, mouse axes and wheel with SetFrame.</summary>
    public static class Input
    {
        private static HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static float _mouseX;
        private static float _mouseY;

        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => _held.Contains(key);

        /// <summary>True on the first frame of a hold.</summary>
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);

        /// <summary>
        /// Any axis name other than the two mouse axes gives 0 here. Unity throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxisRaw(string axisName) =>
            axisName == "Mouse X" ? _mouseX : axisName == "Mouse Y" ? _mouseY : 0f;

        public static void SetFrame(IEnumerable<KeyCode> held, float mouseX, float mouseY, float wheel)
        {
            HashSet<KeyCode> now = new HashSet<KeyCode>(held);
            now.Remove(KeyCode.None);
            _down = new HashSet<KeyCode>(now.Except(_held));
            _held = now;
            _mouseX = mouseX;
            _mouseY = mouseY;
            mouseScrollDelta = new Vector2(0f, wheel);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    [Flags]
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }

    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum RenderQueue
    {
        Transparent = 3000
    }
}
