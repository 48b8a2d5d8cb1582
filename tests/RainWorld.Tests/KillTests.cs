/*
 * Checks kills reported through direct damage calls: spear hits, rolling bashes, bites, centipede
 * and electric-spear shocks, explosive spears, creatures dragged into dens and creatures carried
 * through sky gates. It also covers how colliding thrown weapons hand over their throwers. The
 * last test checks how the tracking options filter kills by who is involved and by room. Each
 * result is read from World.Kills() as victim, killer, weapon and kind tuples.
 */
using System.Linq;
using KillFeed;
using UnityEngine;
using Xunit;

public class KillTests
{
    /// <summary>
    /// Applies one spear hit to the victim's main body chunk through the spear's own hit routine,
    /// using whatever spearDamage the spear already has.
    /// </summary>
    static void Hit(Spear spear, Creature victim) => spear.HitSomething(new SharedPhysics.CollisionResult(victim, victim.mainBodyChunk), false);

    [Fact]
    public void A_spear_kill_is_reported_once_on_the_step_from_alive_to_dead()
    {
        var p = World.Fresh();
        var lizard = World.Lizard();
        var spear = World.Item<Spear>(p);
        Hit(spear, lizard);
        // At the default damage, the first hit wounds without reporting.
        Assert.Empty(World.Kills());
        Hit(spear, lizard);
        Hit(spear, lizard);
        // The second hit kills and is reported with the spear as weapon. The third lands on a
        // corpse and adds nothing.
        Assert.Equal(new[] { ((Creature)lizard, (Creature)p, (PhysicalObject)spear, KillType.Stabbed) }, World.Kills());
    }

    [Fact]
    public void Bashes_bites_shocks_blasts_dens_and_sky_gates_name_their_killer_and_kind()
    {
        var p = World.Fresh();
        var victims = Enumerable.Range(1, 5).Select(i => World.Lizard(i * 10f)).ToArray();
        p.rolling = true;
        // Rolling into the first lizard credits the player with a bash and no weapon.
        p.Collide(victims[0], 0, 0);
        p.Collide(victims[0], 0, 0);
        var biter = World.Lizard(-10f);
        // Two bites from another lizard kill the second victim, credited to the biter.
        biter.Bite(victims[1].mainBodyChunk);
        biter.Bite(victims[1].mainBodyChunk);
        var centipede = Host.Creature<Centipede>(CreatureTemplate.Type.Centipede, -20f);
        centipede.Shock(victims[2]);
        var electric = World.Item<MoreSlugcats.ElectricSpear>(p);
        // The electric spear's shock credits its owner, the player, with a null weapon. The
        // explosive spear below is instead named as the weapon.
        electric.Electrocute(victims[3]);
        var explosive = World.Item<ExplosiveSpear>(p);
        Hit(explosive, victims[4]);
        explosive.Explode();
        Assert.Equal(new[] {
            ((Creature)victims[0], (Creature)p, (PhysicalObject)null, KillType.Bashed),
            (victims[1], biter, null, KillType.Bitten),
            (victims[2], centipede, null, KillType.Electrocuted),
            (victims[3], p, null, KillType.Electrocuted),
            (victims[4], p, explosive, KillType.Exploded) }, World.Kills());

        // One shared stick links player and biter both ways. The biter entering a den then reports
        // the dead player as Stolen by the biter.
        p.abstractCreature.stuckObjects.Add(new AbstractPhysicalObject.AbstractObjectStick(biter.abstractCreature, p.abstractCreature));
        biter.abstractCreature.stuckObjects.Add(p.abstractCreature.stuckObjects[0]);
        biter.abstractCreature.IsEnteringDen(new WorldCoordinate(2));
        var vulture = Host.Creature<Vulture>(CreatureTemplate.Type.Vulture, 0f, 100f);
        var live = Host.Creature<Player>(CreatureTemplate.Type.Slugcat, 5f);
        // Of the three grasps, the rock is not a creature and the player is already dead. So the
        // sky gate adds only the live slugcat, Stolen by the vulture.
        vulture.grasps = new[] { new Creature.Grasp(Host.Item<Weapon>(AbstractPhysicalObject.AbstractObjectType.Rock, 0f)), new Creature.Grasp(p), new Creature.Grasp(live) };
        vulture.AccessSkyGate(new WorldCoordinate(0), new WorldCoordinate(1));
        Assert.Equal(new[] { ((Creature)p, (Creature)biter, (PhysicalObject)null, KillType.Stolen), (live, vulture, null, KillType.Stolen) }, World.Kills());
    }

    [Fact]
    public void Colliding_thrown_weapons_swap_throwers_and_a_missing_thrower_replaces_none()
    {
        var p = World.Fresh();
        var lizard = World.Lizard();
        var (a, b) = (World.Item<Spear>(p), World.Item<Spear>(lizard));
        a.thrownPos = new Vector2(50f, 0f);
        // The collision swaps throwers: a now has the lizard's and b the player's.
        a.HitAnotherThrownWeapon(b);
        Assert.Equal(((Creature)lizard, (Creature)p), (a.thrownBy, b.thrownBy));
        b.thrownBy = null;
        b.thrownPos = new Vector2(0f, 80f);
        // b has no thrower, so a keeps the lizard while b takes the lizard from a.
        b.HitAnotherThrownWeapon(a);
        Assert.Equal(((Creature)lizard, (Creature)lizard), (a.thrownBy, b.thrownBy));
    }

    [Fact]
    public void The_options_choose_whose_kills_count_and_in_which_rooms()
    {
        var p = World.Fresh();
        var spear = World.Item<Spear>(p);
        Options.trackCreatureToCreature.Value = false;
        // With creature-to-creature tracking off, a lizard biting a lizard is not reported.
        World.Lizard(-10f).Bite(World.Lizard().mainBodyChunk);
        Options.trackPlayerSend.Value = false;
        // With player-send tracking off, the player's two spear hits kill without a report.
        Hit(spear, World.Lizard(20f));
        Hit(spear, World.Lizard(30f));
        Assert.Empty(World.Kills());
        Options.trackPlayerSend.Value = true;
        Options.trackPlayerReceive.Value = false;
        // With player-receive tracking off, a bite on the player is not reported either.
        World.Lizard(-10f).Bite(p.mainBodyChunk);
        Assert.Empty(World.Kills());

        var elsewhere = new Room();
        var far = new[] { World.Lizard(0f, elsewhere), World.Lizard(0f, elsewhere) };
        Hit(spear, far[0]);
        Hit(spear, far[0]);
        // A kill in another room goes unreported. So does a kill here by a spear whose thrower is
        // in that other room.
        var thrownFromElsewhere = World.Item<Spear>(Host.Creature<Player>(CreatureTemplate.Type.Slugcat, 0f, 0f, elsewhere));
        thrownFromElsewhere.spearDamage = 2f;
        Hit(thrownFromElsewhere, World.Lizard(40f));
        Assert.Empty(World.Kills());
        // Turning on trackAllLoaded lets the next kill in the other room be reported.
        Options.trackAllLoaded.Value = true;
        Hit(spear, far[1]);
        Hit(spear, far[1]);
        Assert.Single(World.Kills());
    }
}
