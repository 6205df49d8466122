using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scene, the engine stand-in's loop and the scripts' statics are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the scene through the start's host, as a user starts it, and reads what it prints.
/// </summary>
public abstract class SceneTest : IDisposable
{
    private readonly TextWriter m_console = Console.Out;
    private readonly StringWriter m_output = new StringWriter();
    protected readonly Host host;

    protected SceneTest()
    {
        Console.SetOut(m_output);
        host = new Host();
    }

    public void Dispose()
    {
        Console.SetOut(m_console);
    }

    protected string Run(params string[] _commands)
    {
        m_output.GetStringBuilder().Clear();
        Array.ForEach(_commands, host.Execute);
        return m_output.ToString();
    }

    protected GridHandle Handle(int _handleId)
    {
        return host.scene.Handles()[_handleId - 1];
    }

    protected (float, float)[] Keys()
    {
        return host.scene.gridEditor.GridCurve.keys.Select(_key => (_key.time, (float) Math.Round(_key.value, 4))).ToArray();
    }

    protected fract[] Notes(int _trackId)
    {
        return host.scene.tracks[_trackId].pattern.notes.Select(_note => _note.m_startTime).ToArray();
    }

    protected static fract[] Beats(params int[] _quarters)
    {
        return _quarters.Select(_quarter => new fract(_quarter, 4)).ToArray();
    }
}
