// A plain stand-in for the Unity engine (vectors, colours and curves): it runs the scripts, it is not Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y)
        {
            x = _x;
            y = _y;
        }

        public static Vector2 operator -(Vector2 _v) { return new Vector2(-_v.x, -_v.y); }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

        public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
        public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
        public static Vector3 operator *(Vector3 _v, float _f) { return new Vector3(_v.x * _f, _v.y * _f, _v.z * _f); }
        public static Vector3 operator *(float _f, Vector3 _v) { return _v * _f; }

        public static float SqrMagnitude(Vector3 _v) { return _v.x * _v.x + _v.y * _v.y + _v.z * _v.z; }

        /// <summary>
        /// A plain exponential approach of the target within about smoothTime, no faster than maxSpeed.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 _current, Vector3 _target, ref Vector3 _currentVelocity,
            float _smoothTime, float _maxSpeed, float _deltaTime)
        {
            // The incoming _currentVelocity is ignored and only written, unlike Unity, which feeds
            // it into the next step's spring; here the approach depends only on distance and time.
            Vector3 step = (_target - _current) * (1f - (float) System.Math.Exp(-3f * _deltaTime / _smoothTime));
            float length = (float) System.Math.Sqrt(SqrMagnitude(step));
            if (length > _maxSpeed * _deltaTime)
            {
                step = step * (_maxSpeed * _deltaTime / length);
            }
            _currentVelocity = _deltaTime > 0f ? step * (1f / _deltaTime) : zero;
            return _current + step;
        }
    }

    public static class Mathf
    {
        public static float Abs(float _f) { return System.Math.Abs(_f); }
        public static float Max(float _a, float _b) { return System.Math.Max(_a, _b); }
        public static float Pow(float _f, float _p) { return (float) System.Math.Pow(_f, _p); }
        public static float Clamp(float _value, float _min, float _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
        public static float Lerp(float _a, float _b, float _t) { return _a + (_b - _a) * Clamp(_t, 0f, 1f); }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static Color black { get { return new Color { a = 1f }; } }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float _time, float _value)
        {
            time = _time;
            value = _value;
            inTangent = 0f;
            outTangent = 0f;
        }
    }

    /// <summary>
    /// Keys kept sorted by time; evaluated as a cubic Hermite between the two neighbouring keys,
    /// holding the end values outside the keys.
    /// </summary>
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_keys = new List<Keyframe>();

        /// <summary>
        /// A copy: edits to it only take effect through MoveKey.
        /// </summary>
        public Keyframe[] keys { get { return m_keys.ToArray(); } }

        public static AnimationCurve Linear(float _timeStart, float _valueStart, float _timeEnd, float _valueEnd)
        {
            float slope = (_valueEnd - _valueStart) / (_timeEnd - _timeStart);
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(new Keyframe(_timeStart, _valueStart) { inTangent = slope, outTangent = slope });
            curve.AddKey(new Keyframe(_timeEnd, _valueEnd) { inTangent = slope, outTangent = slope });
            return curve;
        }

        /// <summary>
        /// Returns the new key's index, or -1 when a key already sits at that time.
        /// </summary>
        public int AddKey(Keyframe _key)
        {
            int index = 0;
            while (index < m_keys.Count && m_keys[index].time < _key.time)
            {
                index++;
            }
            if (index < m_keys.Count && m_keys[index].time == _key.time)
            {
                return -1;
            }
            m_keys.Insert(index, _key);
            return index;
        }

        public void RemoveKey(int _index)
        {
            m_keys.RemoveAt(_index);
        }

        public int MoveKey(int _index, Keyframe _key)
        {
            // Moving a key onto the time of another key removes it and returns -1 in this stub,
            // unlike Unity, which keeps the moved key at its old time.
            RemoveKey(_index);
            return AddKey(_key);
        }

        public float Evaluate(float _time)
        {
            if (m_keys.Count == 0)
            {
                return 0f;
            }
            if (_time <= m_keys[0].time)
            {
                return m_keys[0].value;
            }
            for (int i = 1; i < m_keys.Count; i++)
            {
                if (_time < m_keys[i].time)
                {
                    Keyframe left = m_keys[i - 1];
                    Keyframe right = m_keys[i];
                    float width = right.time - left.time;
                    float t = (_time - left.time) / width;
                    float t2 = t * t;
                    float t3 = t2 * t;
                    return (2f * t3 - 3f * t2 + 1f) * left.value + (t3 - 2f * t2 + t) * width * left.outTangent
                        + (-2f * t3 + 3f * t2) * right.value + (t3 - t2) * width * right.inTangent;
                }
            }
            return m_keys[m_keys.Count - 1].value;
        }
    }
}
