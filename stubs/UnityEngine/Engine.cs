// A plain stand-in for the Unity engine (host, renderer and sound device): it runs the scripts, it is not Unity.
// Nothing is drawn: renderers and shaders keep what they are given; a sound is a line on standard output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum StackTraceLogType { None, ScriptOnly, Full }

    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string _header)
        {
            header = _header;
        }
    }

    public static class Application
    {
        public static int targetFrameRate;

        public static void SetStackTraceLogType(LogType _logType, StackTraceLogType _stackTraceType)
        {
        }
    }

    /// <summary>
    /// Holds what the host sets for the frame.
    /// </summary>
    public static class Time
    {
        public static float deltaTime;
    }

    /// <summary>
    /// Holds what the host sets: the mouse position, whether the left button is held, and whether
    /// it was released this frame.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseButtonHeld;
        public static bool mouseButtonReleased;

        public static bool GetMouseButton(int _button) { return _button == 0 && mouseButtonHeld; }
        public static bool GetMouseButtonUp(int _button) { return _button == 0 && mouseButtonReleased; }
    }

    /// <summary>
    /// A screen point is the same world point.
    /// </summary>
    public class Camera
    {
        public static Camera main { get; } = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 _position) { return _position; }
    }

    public class Material
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        public void SetFloat(string _name, float _value) { m_floats[_name] = _value; }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, float> s_globalFloats = new Dictionary<string, float>();

        public static void SetGlobalFloat(string _name, float _value) { s_globalFloats[_name] = _value; }
    }

    public class SpriteRenderer : Component
    {
        public Color color;
        private Material m_material;

        /// <summary>
        /// The renderer's own material, made on first use.
        /// </summary>
        public Material material { get { return m_material ??= new Material(); } }
    }

    public class LineRenderer : Component
    {
        public int positionCount;
        private Vector3[] m_positions = new Vector3[0];

        public void SetPositions(Vector3[] _positions) { m_positions = (Vector3[]) _positions.Clone(); }
    }

    public class AudioClip
    {
        public string name;
    }

    /// <summary>
    /// The sound device's stand-in: each sound is one line on standard output.
    /// </summary>
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip _clip, float _volumeScale)
        {
            Console.WriteLine($"sound: {_clip.name} on {name}, volume {_volumeScale}");
        }
    }
}
