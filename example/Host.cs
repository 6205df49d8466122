// The start: the host's part. It loads the scene, then turns each typed command into the mouse,
// field and button events Unity would deliver, and prints what changed.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the loaded scene from text commands, turning each one into Input values, SendMessage
/// calls and frames, then prints what changed.
/// </summary>
public class Host
{
    /// <summary>
    /// Building the Scene loads it into the static PlayerLoop, so creating a second Host replaces
    /// the behaviours the first one was running.
    /// </summary>
    public readonly Scene scene = new Scene();
    /// <summary>
    /// The last object the pointer entered. MoveTo sends it OnMouseExit on the next change; it is
    /// null until the first move and Release never clears it.
    /// </summary>
    private Component m_hovered;

    static void Main()
    {
        Host host = new Host();
        Console.WriteLine("grid ready: 4 beats of 4 steps; type show, or see README.md for the commands");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            host.Execute(line);
        }
    }

    public void Execute(string _line)
    {
        // Empty entries are dropped, so repeated spaces are ignored and a blank line does nothing.
        string[] words = _line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        GridEditor editor = scene.gridEditor;
        try
        {
            // The key joins the command word with its argument count, so paint 0 1 3 selects
            // paint/3 and a command with the wrong number of arguments falls to default.
            switch (words[0] + "/" + (words.Length - 1))
            {
                case "frames/1":
                    for (int frame = Number(words[1]); frame > 0; frame--)
                    {
                        Frame();
                    }
                    PrintPlayHead();
                    break;
                case "note/2":
                case "paint/3":
                    GridTrack track = At(scene.tracks, Number(words[1]));
                    GridToggle[] toggles = track.toggles;
                    int first = Number(words[2]);
                    int last = words.Length > 3 ? Number(words[3]) : first;
                    // Checks last before anything is pressed, so a bad end index is reported
                    // without leaving the mouse button held.
                    At(toggles, last);
                    Press(At(toggles, first));
                    // Steps one toggle at a time toward last, with a frame after each: for paint 0
                    // 5 2 the sign is -1 and the pointer visits toggles 4, 3 and 2.
                    for (int i = first; i != last; i += Math.Sign(last - first))
                    {
                        MoveTo(toggles[i + Math.Sign(last - first)]);
                        Frame();
                    }
                    // Counts as a click only when no drag happened, since only then is the release
                    // over the pressed toggle.
                    Release(toggles[last], first == last);
                    PrintTrack(track);
                    break;
                case "click/1":
                case "drag/2":
                    // Handles are numbered from 1 in commands, so click 0 becomes index -1 and is
                    // reported as a bad number.
                    GridHandle handle = At(scene.Handles(), Number(words[1]) - 1);
                    Press(handle);
                    if (words.Length > 2)
                    {
                        Input.mousePosition = new Vector3(Decimal(words[2]), Input.mousePosition.y, Input.mousePosition.z);
                        // Sixty frames of Scene.FRAME_TIME, one second in all, each preceded by an
                        // OnMouseDrag at the fixed target x.
                        for (int frame = 0; frame < 60; frame++)
                        {
                            handle.gameObject.SendMessage("OnMouseDrag");
                            Frame();
                        }
                    }
                    Release(handle, words.Length == 2);
                    PrintHandle(handle);
                    PrintKeys();
                    break;
                case "tempo/1":
                    // The text goes to the field unparsed, as typed; what the editor makes of it
                    // shows in the printed fields.
                    EndEdit(editor.tempoDisplay, words[1], editor.ChangeTempo);
                    break;
                case "beats/1":
                    EndEdit(editor.beatCountDisplay, words[1], editor.ChangeBeatCount);
                    break;
                case "subdiv/1":
                    EndEdit(editor.beatSubdivDisplay, words[1], editor.ChangeBeatSubdiv);
                    break;
                case "store/1":
                    int slot = Number(words[1]);
                    At(editor.grooves, slot);
                    editor.StoreGroove(slot);
                    Console.WriteLine($"groove {slot} stored");
                    break;
                case "blend/2":
                    Vector2 coordinates = new Vector2(Decimal(words[1]), Decimal(words[2]));
                    // Both coordinates must lie in -1..1, so blend 0.5 1.2 is reported as a bad
                    // number.
                    if (Math.Abs(coordinates.x) > 1f || Math.Abs(coordinates.y) > 1f)
                    {
                        throw new FormatException();
                    }
                    editor.InterpolateGrooves(coordinates);
                    Array.ForEach(scene.Handles(), PrintHandle);
                    PrintKeys();
                    break;
                case "show/0":
                    PrintFields();
                    Array.ForEach(scene.Handles(), PrintHandle);
                    PrintKeys();
                    Array.ForEach(scene.tracks, PrintTrack);
                    PrintPlayHead();
                    break;
                default:
                    Console.WriteLine($"unknown command: {_line} (frames N, note T I, paint T I J, click H, drag H X, "
                        + "tempo TEXT, beats TEXT, subdiv TEXT, store N, blend X Y, show)");
                    break;
            }
        }
        catch (Exception exception) when (exception is FormatException || exception is OverflowException)
        {
            // FormatException comes from parsing, from At's index check and from blend's range
            // check; any other exception leaves Execute and ends Main.
            Console.WriteLine($"bad number in: {_line}");
        }
    }

    private static int Number(string _word)
    {
        // Uses the invariant culture and integer style, so 1.5 gives a FormatException and a value
        // beyond int range gives an OverflowException.
        return int.Parse(_word, CultureInfo.InvariantCulture);
    }

    private static float Decimal(string _word)
    {
        return float.Parse(_word, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// An index out of range is a bad number too.
    /// </summary>
    private static T At<T>(T[] _items, int _index)
    {
        if (_index < 0 || _index >= _items.Length)
        {
            throw new FormatException();
        }
        return _items[_index];
    }

    private static void Frame()
    {
        PlayerLoop.RunFrame(Scene.FRAME_TIME);
    }

    private void MoveTo(Component _target)
    {
        Input.mousePosition = _target.transform.position;
        // Enter and exit are sent only when the hovered object changes, the old exit before the
        // new enter; moving again over the same object sends nothing.
        if (m_hovered != _target)
        {
            m_hovered?.gameObject.SendMessage("OnMouseExit");
            m_hovered = _target;
            _target.gameObject.SendMessage("OnMouseEnter");
        }
    }

    private void Press(Component _target)
    {
        MoveTo(_target);
        // The held flag is set before OnMouseDown and the frame, so handlers and Update see
        // GetMouseButton(0) as true.
        Input.mouseButtonHeld = true;
        _target.gameObject.SendMessage("OnMouseDown");
        Frame();
    }

    /// <summary>
    /// A release over the pressed object is also a click (OnMouseUpAsButton).
    /// </summary>
    private static void Release(Component _target, bool _overPressed)
    {
        Input.mouseButtonHeld = false;
        // mouseButtonReleased is true only for the one frame run here, so GetMouseButtonUp(0)
        // holds during that frame's Update and is cleared after it.
        Input.mouseButtonReleased = true;
        _target.gameObject.SendMessage("OnMouseUp");
        if (_overPressed)
        {
            _target.gameObject.SendMessage("OnMouseUpAsButton");
        }
        Frame();
        Input.mouseButtonReleased = false;
    }

    private void EndEdit(InputField _field, string _text, Action _onEndEdit)
    {
        _field.text = _text;
        _onEndEdit();
        PrintFields();
        Console.WriteLine($"handles: {scene.Handles().Length}");
    }

    private void PrintFields()
    {
        GridEditor editor = scene.gridEditor;
        Console.WriteLine($"tempo {editor.tempoDisplay.text}, beats {editor.beatCountDisplay.text}, subdiv {editor.beatSubdivDisplay.text}");
    }

    private void PrintHandle(GridHandle _handle)
    {
        // Inactive takes precedence; InterpolateMode is an editor-wide flag, so it marks every
        // active handle alike.
        string state = !_handle.isActive ? "inactive" : scene.gridEditor.InterpolateMode ? "active (interpolate)" : "active";
        Console.WriteLine(FormattableString.Invariant($"handle {_handle.handleId}: x {_handle.transform.localPosition.x:0.###} {state}"));
    }

    private void PrintKeys()
    {
        Console.WriteLine("keys: " + string.Join(" ", scene.gridEditor.GridCurve.keys.Select(
            _key => FormattableString.Invariant($"({_key.time:0.####}, {_key.value:0.####})"))));
    }

    private static void PrintTrack(GridTrack _track)
    {
        // Pads the name to five characters, then prints # for each toggled step and . otherwise,
        // then the note start times and duration as fract strings such as 1/4.
        Console.WriteLine($"{_track.name,-5} {string.Concat(_track.toggles.Select(_toggle => _toggle.isToggled ? '#' : '.'))}"
            + $"  notes: {string.Join(" ", _track.pattern.notes.Select(_note => _note.m_startTime))} of {_track.pattern.duration}");
    }

    private void PrintPlayHead()
    {
        Console.WriteLine(FormattableString.Invariant($"playhead {scene.musicManager.GetPlayHeadPosition():0.###}"));
    }
}
