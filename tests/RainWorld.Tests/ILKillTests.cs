/*
 * Checks kills that are caught inside game routines rather than through a plain hit. These are
 * gnawing, ascension, explosions, electric sockets, underwater shocks, terrain impacts, lethal
 * liquid, bleeding and falling out of the room. Each test builds a fresh world, triggers one
 * routine directly or by stepping the room, and compares World.Kills() with victim, killer, weapon
 * and kind tuples. The last test asserts three lists in sequence, each holding only the newest
 * kill, so each World.Kills() call returns only kills reported since the previous call.
 */
using KillFeed;
using UnityEngine;
using Xunit;

public class ILKillTests
{
    /// <summary>
    /// Builds a tuple in World.Kills() order: victim, killer, weapon, kind. The weapon defaults to
    /// null for kills that have none.
    /// </summary>
    static (Creature, Creature, PhysicalObject, KillType) Kill(Creature victim, Creature killer, KillType type, PhysicalObject weapon = null) => (victim, killer, weapon, type);

    static void Updates(int count)
    {
        // Steps only Host.Room, so deaths that take several room updates arrive in the order the
        // last test asserts.
        for (int i = 0; i < count; i++) Host.Room.Update();
    }

    [Fact]
    public void Gnawing_a_held_creature_to_death_is_a_bite_by_the_player()
    {
        var p = World.Fresh();
        var prey = World.Lizard();
        p.grasps[0] = new Creature.Grasp(prey);
        p.gnawing = true;
        // Five grab updates while gnawing kill the held lizard. It is reported once, as Bitten,
        // with the player as killer.
        for (int i = 0; i < 5; i++) p.GrabUpdate(false);
        Assert.Equal(new[] { Kill(prey, p, KillType.Bitten) }, World.Kills());
    }

    [Fact]
    public void Ascending_kills_the_living_nearby_as_an_explosion_by_the_player()
    {
        var p = World.Fresh();
        var (near, corpse) = (World.Lizard(), World.Lizard(20f));
        // The lizard created at 500 and the corpse at 20 are both left out. Only the living lizard
        // nearby is reported.
        World.Lizard(500f);
        corpse.Die();
        p.ascending = true;
        p.ClassMechanicsSaint();
        Assert.Equal(new[] { Kill(near, p, KillType.Exploded) }, World.Kills());
    }

    [Fact]
    public void A_blast_reports_each_creature_it_kills_with_its_source_and_who_set_it_off()
    {
        var p = World.Fresh();
        var bomb = Host.Item<Weapon>(AbstractPhysicalObject.AbstractObjectType.Rock, 200f);
        var (a, b) = (World.Lizard(190f), Host.Creature<Centipede>(CreatureTemplate.Type.Centipede, 215f));
        World.Lizard(250f);
        // The explosion carries the rock as its source and the player as the one who set it off.
        // Both reported kills name these, and the lizard at 250 is not reported.
        Host.Room.AddObject(new Explosion(bomb.firstChunk.pos, 60f, 5f, 1f, bomb, p));
        Host.Room.Update();
        Assert.Equal(new[] { Kill(a, p, KillType.Exploded, bomb), Kill(b, p, KillType.Exploded, bomb) }, World.Kills());
    }

    [Fact]
    public void A_live_socket_kill_is_credited_through_the_victims_kill_tag()
    {
        var p = World.Fresh();
        var lizard = World.Lizard(100f);
        // The socket is built with only a position. The player's credit comes through the kill tag
        // set on the lizard.
        lizard.SetKillTag(p.abstractCreature);
        Host.Room.AddObject(new ElectricDeath { pos = new Vector2(110f, 0f) });
        Host.Room.Update();
        Assert.Equal(new[] { Kill(lizard, p, KillType.Electrocuted) }, World.Kills());
    }

    [Fact]
    public void An_underwater_shock_kill_is_credited_to_its_kill_tag_holder()
    {
        var p = World.Fresh();
        var lizard = World.Lizard(30f);
        // The shock is given the player directly, and the kill is credited to the player.
        Host.Room.AddObject(new UnderwaterShock(new Vector2(20f, 0f), 15f, 2f, p));
        Host.Room.Update();
        Assert.Equal(new[] { Kill(lizard, p, KillType.Electrocuted) }, World.Kills());
    }

    [Fact]
    public void A_deadly_impact_is_a_bash_reported_only_for_the_living()
    {
        var p = World.Fresh();
        // An impact of 50 leaves the player alive and the first impact of 70 kills. The second 70
        // lands on a corpse and adds nothing, so one Bashed kill with no killer is reported.
        p.TerrainImpact(0, 50f);
        p.TerrainImpact(0, 70f);
        p.TerrainImpact(0, 70f);
        Assert.Equal(new[] { Kill(p, null, KillType.Bashed) }, World.Kills());
    }

    [Fact]
    public void A_creature_melts_in_a_lethal_liquid_bleeds_out_or_falls_out_of_the_room()
    {
        var p = World.Fresh();
        var (melting, bleeding, falling) = (World.Lizard(), World.Lizard(20f), Host.Creature<Lizard>(CreatureTemplate.Type.GreenLizard, 30f, -150f));
        melting.mainBodyChunk.pos.y = -60f;
        Host.Room.lethalLiquidLevel = -50f;
        bleeding.SetKillTag(p.abstractCreature);
        ((HealthState)bleeding.State).health = -0.5f;
        // After one update only the lizard placed below the room has fallen.
        Updates(1);
        Assert.Equal(new[] { Kill(falling, null, KillType.Fell) }, World.Kills());
        // Three more updates melt the lizard sitting under the lethal liquid level of -50.
        Updates(3);
        Assert.Equal(new[] { Kill(melting, null, KillType.Melted) }, World.Kills());
        // Eight more updates let the lizard at -0.5 health bleed out. It is credited to its
        // kill-tag holder, the player.
        Updates(8);
        Assert.Equal(new[] { Kill(bleeding, p, KillType.Bleed) }, World.Kills());
    }
}
