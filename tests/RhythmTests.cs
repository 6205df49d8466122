/*
 * Checks the fraction type's arithmetic and comparisons, and the timing of notes as the grid, the
 * groove and the tempo change. The timing tests step the host by frames and count "sound: kick"
 * lines in the printed output.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class RhythmTests : SceneTest
{
    [Fact]
    public void FractionsCompareAndSimplifyByValue()
    {
        // 6 × 4/16 = 24/16, which simplifies to 3/2.
        fract product = (fract) 6 * new fract(4, 16);
        Assert.Equal((3, 2), (product.num, product.den));
        // 4 ÷ (−32/2) = 4 ÷ −16 = −1/4, and the sign goes to the numerator.
        fract quotient = (fract) 4 / new fract(-32, 2);
        Assert.Equal((-1, 4), (quotient.num, quotient.den));

        Assert.True(new fract(2, 4) == new fract(1, 2));
        Assert.False(new fract(2, 4) != new fract(1, 2));
        Assert.True(new fract(3, 2) >= new fract(8, 6));
        Assert.False(new fract(8, 6) >= new fract(3, 2));
        Assert.True(new fract(6, 4) <= new fract(3, 2));

        // (11/2 − 3/2) / 4 = 4/4 = 1, so the simplified denominator is 1, while (11/2 − 1) / 4 =
        // 9/8.
        Assert.Equal(1, ((new fract(11, 2) + new fract(3, 2) * (fract) (-1)) / (fract) 4).simplified.den);
        Assert.NotEqual(1, ((new fract(11, 2) + (fract) (-1)) / (fract) 4).simplified.den);
    }

    [Fact]
    public void ChangingTheGridKeepsTheBeat()
    {
        // Notes at quarters 0 and 6 are copied 16 quarters later when the loop grows to 8 beats,
        // giving 0, 6, 16 and 22.
        Run("note 0 0", "note 0 6", "beats 8");
        Assert.Equal(Beats(0, 6, 16, 22), Notes(0));
        Assert.Equal(new[] { 0, 6, 16, 22 }, Lit(host.scene.tracks[0]));
        Assert.True(host.scene.tracks[0].pattern.duration == (fract) 8);
        Assert.Equal(4, Run("frames 230").Split("sound: kick").Length - 1);

        // With thirds, only the notes at 0 and 16 quarters fit the grid, and 16 quarters = 4 beats
        // = step 12.
        Run("subdiv 3");
        Assert.Equal(Beats(0, 16), Notes(0));
        Assert.Equal(new[] { 0, 12 }, Lit(host.scene.tracks[0]));
    }

    [Fact]
    public void NotesSoundAtTheirGroovedTime()
    {
        MusicManager music = host.scene.musicManager;
        Run("note 0 0", "note 0 8");
        music.Restart();
        List<double> times = KickTimes();
        Assert.Equal(2, times.Count);
        Assert.InRange(times[0], 0.0, 0.02);
        // The note at quarter 8, which is beat 2, sounds at 1 s of the 2 s loop.
        Assert.InRange(times[1], 1.0, 1.02);

        Run("drag 8 12");
        music.Restart();
        Assert.InRange(KickTimes()[1], 1.1, 2.0);

        Run("frames 30");
        double playHead = music.GetPlayHeadPosition();
        // A tempo change keeps the play head where it is, and only Restart resets it to 0.
        Run("tempo 60");
        Assert.Equal(playHead, music.GetPlayHeadPosition());
        music.Restart();
        Assert.Equal(0.0, music.GetPlayHeadPosition());
        Assert.Contains("sound: kick", Run("frames 1"));
    }

    /// <summary>
    /// The loop's times, in seconds, of the kicks heard over one loop of 2 s.
    /// </summary>
    private List<double> KickTimes()
    {
        List<double> times = new List<double>();
        for (int frame = 0; frame < 120; frame++)
        {
            if (Run("frames 1").Contains("sound: kick"))
            {
                // The play head is a fraction of the loop, so it is scaled by the 2 s loop length.
                times.Add(host.scene.musicManager.GetPlayHeadPosition() * 2.0);
            }
        }
        return times;
    }

    private static int[] Lit(GridTrack _track)
    {
        return Enumerable.Range(0, _track.toggles.Length).Where(_i => _track.toggles[_i].isToggled).ToArray();
    }
}
