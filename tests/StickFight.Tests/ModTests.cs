/*
 * Checks how the feed lines react to other mods. A PaintCan pattern on player 0 adds one copy of
 * each line, in that pattern's material, showing only that player's name. An EnhancedBots bot that
 * has conceded its duel dies as a BOT STALEMATE. With modded names on, a numbered weapon is
 * renamed from the WeaponFramework registry.
 */
using System.Linq;
using EnhancedBots;
using KillFeed;
using PaintCan;
using TMPro;
using UnityEngine;
using WeaponFramework;
using Xunit;

public class ModTests
{
    [Fact]
    public void A_patterned_player_gets_a_copy_of_the_line_showing_only_its_name()
    {
        PaintCanApi.Patterns[0] = "Stripes";
        try
        {
            var p = World.Round();
            // A second controller with index 0 also shows as P1 and is painted with the same
            // pattern.
            var again = Host.Player(0, 50f);
            Play.Blast(Play.At(p[1]), 1f, 200f, p[0]);
            Play.Blast(Play.At(p[0]), 1f, 200f, p[2]);
            World.Aim(again, again, "Torso");
            Play.Attack(again, 10);
            Host.Frames(1);
            var copies = Host.Lines().Select(l => l.GetChild(0)).Select(t => Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).GetComponent<TextMeshProUGUI>()).ToArray()).ToArray();
            // Each of the three lines gets exactly one copy, in the "Stripes" material.
            Assert.Equal(new[] { 1, 1, 1 }, copies.Select(c => c.Length));
            Assert.Equal("Stripes", copies[0][0].fontSharedMaterial.name);
            // The copy keeps the whole text but sets every part other than P1 to alpha 00, so only
            // the patterned name shows.
            Assert.Equal(new[] {
                "<alpha=#00><alpha=#FF>P1<alpha=#00>  <size=80%>PUNCH  OWN GOAL</size>",
                "<alpha=#00>P3  <size=80%>KILLED</size>  <alpha=#FF>P1<alpha=#00>",
                "<alpha=#00><alpha=#FF>P1<alpha=#00>  <size=80%>KILLED</size>  P2" }, copies.Select(c => c[0].text));
        }
        finally { PaintCanApi.Patterns.Clear(); }
    }

    [Fact]
    public void A_bot_that_conceded_its_duel_reads_as_a_stalemate()
    {
        var p = World.Round();
        var bots = new[] { Host.Player(2, 50f, ai: true), Host.Player(3, 60f, ai: true) };
        // Marking the second bot as conceding turns its death into "P4  BOT STALEMATE" with no
        // killer. The other bot's death stays an ordinary kill.
        Stalemate.Conceding.Add(bots[1]);
        try
        {
            Play.Blast(Play.At(bots[0]), 1f, 200f, bots[1]);
            Play.Blast(Play.At(bots[1]), 1f, 200f, bots[0]);
            Host.Frames(1);
            Assert.Equal(new[] { "P4  BOT STALEMATE", "P4  KILLED  P3" }, World.Plain());
        }
        finally { Stalemate.Conceding.Clear(); }
    }

    [Fact]
    public void With_modded_names_on_a_weapon_takes_the_framework_name_for_its_index()
    {
        WeaponRegistry.Weapons.AddRange(new[] { "Fists", "Pistol", "Light Saber" }.Select(n => new WeaponInfo { Name = n }));
        try
        {
            // With modded names off, the leading number is stripped and the rest is kept.
            Assert.Equal("SWORD", Tracker.Clean("2 Sword"));
            KillFeed.Plugin.ModdedNames.Value = true;
            // With modded names on, index 2 names "Light Saber". Index 3 is past the three
            // registered weapons, so the text is used, and "Pistol" carries no index.
            Assert.Equal(("LIGHT SABER", "ROCKET LAUNCHER", "PISTOL"), (Tracker.Clean("2 Sword(Clone)"), Tracker.Clean("3 Rocket Launcher"), Tracker.Clean("Pistol")));
        }
        finally { KillFeed.Plugin.ModdedNames.Value = false; WeaponRegistry.Weapons.Clear(); }
    }
}
