using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the registered patterns in a loop of grooveGridLength beats at m_tempo, each note at the
/// time the groove curve gives its place in the loop.
/// </summary>
public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// From a place in the loop (0..1) to its time (0..1); the straight line is no groove.
    /// </summary>
    public AnimationCurve grooveCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public int grooveGridLength = 4;
    public float m_tempo = 120f;

    [Header("Refs")]
    public AudioSource[] m_audioSources;

    // What is played of each registered pattern: a copy taken at RegisterPattern, RefreshPattern
    // (notes only) and Restart.
    private readonly Dictionary<Pattern, Pattern> m_playedPatterns = new Dictionary<Pattern, Pattern>();
    private double m_playedBeats = 0.0;

    public void RegisterPattern(Pattern _pattern)
    {
        m_playedPatterns[_pattern] = CopyPattern(_pattern, _pattern.duration);
    }

    public void RefreshPattern(Pattern _pattern)
    {
        m_playedPatterns[_pattern] = CopyPattern(_pattern, m_playedPatterns[_pattern].duration);
    }

    public void Restart()
    {
        m_playedBeats = 0.0;
        foreach (Pattern pattern in new List<Pattern>(m_playedPatterns.Keys))
        {
            RegisterPattern(pattern);
        }
    }

    public void ChangeTempo(float _tempo)
    {
        // The playhead is kept in beats, so it keeps its place in the loop.
        m_tempo = _tempo;
    }

    /// <summary>
    /// The playhead's place in the loop, as a fraction of the loop's length in time.
    /// </summary>
    public double GetPlayHeadPosition()
    {
        return m_playedBeats % grooveGridLength / grooveGridLength;
    }

    void Update()
    {
        double from = m_playedBeats;
        m_playedBeats += Time.deltaTime * m_tempo / 60.0;

        foreach (Pattern pattern in m_playedPatterns.Values)
        {
            double duration = pattern.duration.value;
            foreach (Note note in pattern.notes)
            {
                // Each pass of the pattern plays the note once, at the first pass time not before
                // the frame's start.
                double noteBeat = grooveCurve.Evaluate(note.m_startTime.value / (float) duration) * duration;
                double passStart = System.Math.Ceiling((from - noteBeat) / duration) * duration;
                if (passStart + noteBeat < m_playedBeats)
                {
                    m_audioSources[note.m_channel].PlayOneShot(note.m_clip, note.m_velocity);
                }
            }
        }
    }

    private static Pattern CopyPattern(Pattern _pattern, fract _duration)
    {
        return new Pattern(_pattern.name, _duration, new List<Note>(_pattern.notes));
    }
}
