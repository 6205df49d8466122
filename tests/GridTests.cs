/*
 * Drives the grid editor through the host's text commands and checks the results on the scene's
 * handles, tracks, curve keys and displays. Each test starts from a fresh host built by SceneTest.
 * Run clears the captured console, runs the commands in order and returns what they printed.
 * Assertions on printed text therefore only see that one call's commands.
 */
using System.Linq;
using Xunit;

public class GridTests : SceneTest
{
    [Fact]
    public void StartLaysOutTheDefaultGrid()
    {
        GridHandle[] handles = host.scene.Handles();
        Assert.Equal(15, handles.Length);
        // Handle is 1-based, so Handle(4) is Handles()[3], and 4 × 18 / 16 gives 4.5.
        Assert.Equal(4.5f, Handle(4).transform.localPosition.x, 3);
        Assert.All(handles, _handle => Assert.Equal(_handle.handleId * 18f / 16f, _handle.transform.localPosition.x, 3));
        Assert.All(host.scene.tracks, _track =>
            Assert.Equal(Beats(Enumerable.Range(0, 16).ToArray()), _track.toggles.Select(_toggle => _toggle.beatValue)));
        Assert.StartsWith("tempo 120, beats 4, subdiv 4", Run("show"));
    }

    [Fact]
    public void PressAndPaintToggleNotes()
    {
        // Pressing the same note twice adds it and then removes it.
        Run("note 1 4");
        Assert.Equal(Beats(4), Notes(1));
        Run("note 1 4");
        Assert.Empty(Notes(1));
        // Paint fills every step from 3 to 7 inclusive, which is Beats(3..7), the quarters 3/4 to
        // 7/4.
        Run("paint 2 3 7");
        Assert.Equal(Beats(3, 4, 5, 6, 7), Notes(2));
        Assert.Equal("...#####........", string.Concat(host.scene.tracks[2].toggles.Select(_t => _t.isToggled ? '#' : '.')));
    }

    [Fact]
    public void ClicksToggleAKeyAndADragStopsAtTheActiveNeighbour()
    {
        Run("click 4");
        // A first click on handle 4 adds a key at (0.25, 0.25) between the fixed end keys, and a
        // second click removes it.
        Assert.Equal(new[] { (0f, 0f), (0.25f, 0.25f), (1f, 1f) }, Keys());
        Run("click 4");
        Assert.Equal(new[] { (0f, 0f), (1f, 1f) }, Keys());

        // Handle 5 is active at 5 × 18 / 16 = 5.625, so dragging handle 4 toward 9 stops there,
        // and the key's value becomes 5/16 = 0.3125.
        Run("click 4", "click 5", "drag 4 9");
        Assert.Equal(5.625f, Handle(4).transform.localPosition.x, 2);
        Assert.Equal((0.25f, 0.3125f), Keys()[1]);
        Assert.True(Handle(4).isActive && Handle(5).isActive);
    }

    [Fact]
    public void TempoFieldTakesNumbersOfOneOrMore()
    {
        Run("tempo 140");
        Assert.Equal(140f, host.scene.musicManager.m_tempo);
        // Text that is not a number leaves the tempo at 140, and the display is set back to "140".
        Run("tempo abc");
        Assert.Equal(140f, host.scene.musicManager.m_tempo);
        Assert.Equal("140", host.scene.gridEditor.tempoDisplay.text);
        // Zero is raised to the minimum of 1.
        Run("tempo 0");
        Assert.Equal(1f, host.scene.musicManager.m_tempo);
    }

    [Fact]
    public void StoredGrooveComesBackFromItsCornerOfThePad()
    {
        // The shaped curve and its active handles are stored in slot 1, then cleared.
        Run("click 4", "drag 4 6", "click 10", "store 1");
        var shaped = Keys();
        Run("click 4", "click 10");
        Assert.Equal(2, Keys().Length);

        // Blending fully to slot 1's corner brings back the stored keys and active handles and
        // turns on interpolate mode.
        Run("blend 1 0");
        Assert.Equal(shaped, Keys());
        Assert.Equal(new[] { 4, 10 }, host.scene.Handles().Where(_h => _h.isActive).Select(_h => _h.handleId));
        Assert.True(host.scene.gridEditor.InterpolateMode);
    }

    [Fact]
    public void UnchangedSubdivisionKeepsTheGroove()
    {
        Run("click 4", "subdiv 4");
        Assert.True(Handle(4).isActive);
        Assert.Contains((0.25f, 0.25f), Keys());
        // With 4 beats, subdivision 2 leaves 7 handles instead of 15.
        Run("subdiv 2");
        Assert.Equal(7, host.scene.Handles().Length);
    }

    [Fact]
    public void UnknownCommandsAndBadNumbersAreReportedAndTheHostGoesOn()
    {
        // "note 0 x", "note 0 16" and "store 4" each report a bad number, and "note 0 0" still
        // adds its note afterwards.
        string output = Run("hello", "note 0 x", "note 0 16", "store 4", "note 0 0");
        Assert.Contains("unknown command: hello", output);
        Assert.Equal(3, output.Split("bad number").Length - 1);
        Assert.Equal(Beats(0), Notes(0));
    }
}
