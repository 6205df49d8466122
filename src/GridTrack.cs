/*
 * Holds a track's sound settings and its note pattern for the music manager. Toggle changes
 * rebuild the notes, and AdaptPatterns fits existing notes onto a rebuilt grid.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridTrack : MonoBehaviour
{
    [Header("Settings")]
    public AudioClip clip;
    public int channel;
    public float velocity = 1f;

    [Header("Runtime")]
    public MusicManager musicManager;
    public GridToggle[] toggles;
    public GridEditor gridEditor;
    public Pattern pattern;

    void Start()
    {
        // A pattern with an empty name is replaced by a new empty one named after this object and
        // lasting grooveGridLength beats.
        if (pattern.name == "")
        {
            pattern = new Pattern(name, (fract) musicManager.grooveGridLength, new List<Note>());
        }
        musicManager.RegisterPattern(pattern);
    }

    public void OnToggleChanged(GridToggle _toggle)
    {
        // Rebuilds the whole note list from every toggle instead of editing one note.
        pattern.notes.Clear();
        foreach (GridToggle toggle in toggles)
        {
            if (toggle.isToggled)
            {
                pattern.notes.Add(new Note(toggle.beatValue, clip, 1f, channel, velocity));
            }
        }
        
        musicManager.RefreshPattern(pattern);
    }

    public void AdaptPatterns()
    {
        // The first pass keeps notes whose start matches a toggle's beat and switches that toggle
        // on. Other notes are removed, and i-- keeps the index on the next note.
        for (int i = 0; i < pattern.notes.Count; i++)
        {
            Note note = pattern.notes[i];
            bool hasValue = false;
            foreach (var toggle in toggles)
            {
                if (note.m_startTime == toggle.beatValue)
                {
                    hasValue = true;
                    if (!toggle.isToggled)
                    {
                        toggle.isToggled = true;
                        toggle.UpdateVisual();       
                    }
                    break;
                }
            }
            if (!hasValue)
            {
                pattern.notes.RemoveAt(i);
                i--;
            }
        }
        // When the pattern grows, toggles at or past the old duration turn on if their distance
        // from a note is a whole multiple of it. E.g. with an old duration of 4, a note at 1 and a
        // toggle at 5, 4/4 has denominator 1.
        foreach (var toggle in toggles)
        {
            if (toggle.beatValue >= pattern.duration)
            {
                // Iterates over a copy because Toggle rebuilds pattern.notes through
                // OnToggleChanged.
                foreach (var note in new List<Note>(pattern.notes))
                {
                    fract nOffset = toggle.beatValue + note.m_startTime * (fract) (-1);
                    if ((nOffset / pattern.duration).simplified.den == 1 && !toggle.isToggled)
                    {
                        toggle.Toggle();
                    }
                }
            }
        }

        // Updated last, because the pass above measures repeats against the old duration.
        pattern.duration = (fract) musicManager.grooveGridLength;
    }
}
