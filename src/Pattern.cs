using System.Collections.Generic;

/// <summary>
/// Notes that loop over a duration in beats.
/// </summary>
[System.Serializable]
public class Pattern
{
    public string name;
    public fract duration;
    public List<Note> notes;

    public Pattern(string _name, fract _duration, List<Note> _notes)
    {
        name = _name;
        duration = _duration;
        notes = _notes;
    }
}
