/*
 * Drives the kill feed HUD through the test host. Each test stages a spear kill, steps the host,
 * and reads back the sprites of HUD container 1, which are each row's background followed by its
 * icons. The tests check the layout and timing of a single row, and how consecutive matching kills
 * merge into one row. They also check that arena games get the feed and that a new game empties
 * Mod.killHistory.
 */
using System.Linq;
using KillFeed;
using UnityEngine;
using Xunit;

public class FeedTests
{
    /// <summary>
    /// Returns the feed's sprites in container order. For one row this is the background "pixel"
    /// first, then the victim, kill-kind, weapon and killer icons, as asserted below.
    /// </summary>
    static FSprite[] Sprites() => Host.Hud.fContainers[1].children.Cast<FSprite>().ToArray();

    static void Stab(Player p, Creature victim, Spear spear)
    {
        // A spearDamage of 2 makes one hit fatal. KillTests shows the default spear needing two
        // hits.
        spear.spearDamage = 2f;
        spear.HitSomething(new SharedPhysics.CollisionResult(victim, victim.mainBodyChunk), false);
    }

    [Fact]
    public void A_kill_becomes_a_row_at_the_top_right_that_lasts_its_display_time_then_fades_and_goes()
    {
        var p = World.Fresh();
        Options.rowDisplayTime.Value = 1f;
        Stab(p, World.Lizard(), World.Item<Spear>(p));
        Host.Updates(1);
        var s = Sprites();
        Assert.Equal(new[] { "pixel", "Kill_GreenLizard", "kill_stab", "Symbol_Spear", "Kill_Slugcat" }, s.Select(x => x.elementName));
        // The background is anchored at its right edge (anchorX 1). It is 126 by 26 units, with
        // that edge at x 1358.
        Assert.Equal((1358f, 748f, 126f, 26f, 1f), (s[0].x, s[0].y, s[0].width, s[0].height, s[0].anchorX));
        // The icon centres step left from the background's right edge by 31, 31 and then 28 units.
        Assert.Equal(new[] { 1339.5f, 1308.5f, 1277.5f, 1249.5f }, s.Skip(1).Select(x => x.x));
        Assert.Equal(RainWorld.PlayerObjectBodyColors[0], s[4].color);
        // With a display time of 1, the row stays fully opaque through 40 updates, counting the
        // one above.
        Host.Updates(39);
        Assert.Equal(1f, s[1].color.a);
        Host.Updates(10);
        Assert.Equal((0.5f, 0.375f), (s[1].color.a, s[0].color.a));
        // While fading, the row rises from 748 to 761. Ten updates later every sprite has been
        // removed.
        Assert.Equal(761f, s[0].y);
        Host.Updates(10);
        Assert.Empty(Host.Hud.fContainers[1].children);
    }

    [Fact]
    public void Kills_by_the_same_killer_weapon_and_kind_in_a_row_share_one_row()
    {
        var p = World.Fresh();
        var spear = World.Item<Spear>(p);
        Stab(p, World.Lizard(), spear);
        Stab(p, World.Lizard(20f), spear);
        Stab(p, World.Lizard(30f), World.Item<Spear>(p));
        Stab(p, World.Lizard(40f), spear);
        Host.Updates(1);
        // The first two kills share a row. The third uses another spear, which opens a row, and
        // the fourth returns to the first spear after it, which opens another. That gives three
        // rows 26 units apart.
        Assert.Equal(new[] { 748f, 722f, 696f }, Sprites().Where(x => x.elementName == "pixel").Select(x => x.y));
        // The shared row holds two lizard icons and one spear icon, and the other rows one of
        // each: 3 + 2 + 2 = 7.
        Assert.Equal(7, Sprites().Count(x => x.elementName == "Kill_GreenLizard") + Sprites().Count(x => x.elementName == "Symbol_Spear"));

        // After 200 more updates and a fifth kill with the first spear, four rows are counted. The
        // new kill does not join the earlier third row.
        Host.Updates(5 * 40);
        Stab(p, World.Lizard(50f), spear);
        Host.Updates(1);
        Assert.Equal(4, Sprites().Count(x => x.elementName == "pixel"));
    }

    [Fact]
    public void Arena_huds_get_the_feed_too_and_a_new_game_drops_queued_kills()
    {
        var p = World.Fresh();
        Stab(p, World.Lizard(), World.Item<Spear>(p));
        Host.NewGame(arena: true);
        Assert.Empty(Mod.killHistory);
        // The arena HUD ends up holding exactly one part, and it is the feed.
        Assert.IsType<KillFeed.KillFeed>(Assert.Single(Host.Hud.parts));
    }
}
