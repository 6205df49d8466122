using UnityEngine;

/// <summary>
/// One note of a pattern: when it starts, in beats from the pattern's start, and what plays it.
/// </summary>
[System.Serializable]
public class Note
{
    public fract m_startTime;
    public AudioClip m_clip;
    public float m_duration;
    public int m_channel;
    public float m_velocity;

    public Note(fract _startTime, AudioClip _clip, float _duration, int _channel, float _velocity)
    {
        m_startTime = _startTime;
        m_clip = _clip;
        m_duration = _duration;
        m_channel = _channel;
        m_velocity = _velocity;
    }
}
