/*
 * Checks the on-screen overlay built from filed deaths. One frame after a death, a line appears
 * with coloured names, the weapon and any headshot. It slides in from the right while fading in,
 * and is removed after a few hundred frames. Lines are listed newest first and name how the death
 * happened. The overlay hides while the game is paused and shifts down while the win counter
 * shows. Switching the feed off drops both queued and shown lines.
 */
using System.Linq;
using KillFeed;
using UnityEngine;
using Xunit;

public class OverlayTests
{
    /// <summary>
    /// Sets up a pistol headshot by P1 on P2, waiting 30 frames first so the gun fires.
    /// </summary>
    static Controller[] Headshot()
    {
        var p = World.Round();
        Host.Hold(p[0], "Pistol", true);
        World.Aim(p[0], p[1], "Head");
        Host.Frames(30);
        Play.Attack(p[0]);
        return p;
    }

    [Fact]
    public void A_death_becomes_a_coloured_line_that_slides_in_and_goes_after_five_seconds()
    {
        Headshot();
        Host.Frames(1);
        var line = Assert.Single(Host.Lines());
        Assert.Equal("<color=#FFCC33>P1</color>  <color=#B0B0B0><size=80%>PISTOL  <color=#FF6B5E>HEADSHOT</color></size></color>  <color=#4C8CFF>P2</color>", World.Texts()[0]);
        // The line starts more than 60 units right and under 0.2 alpha. After 30 more frames it
        // rests at x 0, fully opaque.
        Assert.True(line.anchoredPosition.x > 60f && line.GetComponent<CanvasGroup>().alpha < 0.2f);
        Host.Frames(30);
        Assert.Equal((0f, 1f), (line.anchoredPosition.x, line.GetComponent<CanvasGroup>().alpha));
        Assert.Equal(1f, line.GetChild(1).localScale.y);
        // After 275 more frames the line has been removed.
        Host.Frames(275);
        Assert.Empty(Host.Lines());
    }

    [Fact]
    public void Lines_name_how_it_happened_newest_on_top_five_at_most()
    {
        var p = World.Round();
        var extra = Host.Player(1, 40f);
        World.Aim(p[0], p[3], "Torso");
        // p[0] hits p[3] without killing. p[3]'s later fall becomes "P1  RING OUT  P4".
        Play.Attack(p[0]);                                   // P4 was last hurt by P1
        World.Aim(p[2], p[2], "Torso");
        Host.Hold(p[2], "Sword", false);
        Play.Attack(p[2]);                                   // P3 kills itself
        Play.Blast(Play.At(p[1]), 1f, 200f);                 // P2, by the level alone
        p[3].OnFallOut();
        // A blast with a source but no weapon reads KILLED. p[0]'s head damage from extra, with no
        // weapon, reads HEADSHOT.
        Play.Blast(Play.At(extra), 1f, 200f, p[0]);          // no weapon, no punch
        Host.Part(p[0], "Head").TakeDamageWithParticle(200f, Vector3.zero, Vector3.zero, extra, DamageType.Other);
        Host.Frames(1);
        // Five deaths, newest first. A death with no source reads DIED, and a self-kill names its
        // weapon and OWN GOAL.
        Assert.Equal(new[] { "P2  HEADSHOT  P1", "P1  KILLED  P2", "P1  RING OUT  P4", "P2  DIED", "P3  SWORD  OWN GOAL" }, World.Plain());

        p = World.Round();
        World.Aim(p[1], p[0], "Torso");
        Play.Attack(p[1]);
        // The level's blast after P2's hit reads HAZARD with P2 credited. A fall with no earlier
        // hit reads FELL.
        Play.Blast(Play.At(p[0]), 1f, 200f);
        p[2].OnFallOut();
        Host.Frames(1);
        Assert.Equal(new[] { "P3  FELL", "P2  HAZARD  P1" }, World.Plain());
    }

    [Fact]
    public void Lines_hide_while_paused_and_the_panel_moves_down_while_the_win_counter_shows()
    {
        Headshot();
        Host.Frames(30);
        PauseManager.isPaused = true;
        Host.Frames(1);
        // While paused, the line's alpha drops to 0.
        Assert.Equal(0f, Host.Lines().Single().GetComponent<CanvasGroup>().alpha);
        PauseManager.isPaused = false;

        var counter = new GameObject("Wins").AddComponent<WinCounterUI>();
        var root = (RectTransform)Host.Lines().Single().parent;
        counter.Show(true);
        Host.Frames(120);
        // With the counter shown, the panel settles at -190 within 120 frames. After it hides, the
        // panel moves back gradually, ending at -34.
        Assert.Equal(-190f, root.anchoredPosition.y, 1);
        counter.Show(false);
        Host.Frames(10);
        Assert.InRange(root.anchoredPosition.y, -150f, -50f);
        Host.Frames(60);
        Assert.Equal(-34f, root.anchoredPosition.y, 1);
    }

    [Fact]
    public void Switched_off_the_feed_drops_what_is_queued_and_shown()
    {
        Headshot();
        Host.Frames(1);
        var p = World.Round();
        // Deaths filed while the feed is off never show. Re-enabling it leaves no lines and no
        // pending deaths.
        Plugin.Enabled.Value = false;
        World.Aim(p[0], p[1], "Torso");
        Play.Attack(p[0], 10);
        Host.Frames(1);
        Plugin.Enabled.Value = true;
        Host.Frames(1);
        Assert.Empty(Host.Lines());
        Assert.Empty(Tracker.Pending);
    }
}
