/*
 * Checks what Tracker records when a player is hurt and how deaths are filed. A hit stores its
 * attacker, a cleaned weapon name and whether it was a headshot, punch, rocket or environment hit
 * in Tracker.LastHit. The weapon is chosen from the thrown object, then the held weapon (PUNCH
 * when empty-handed), then the gun last fired. A lethal hit moves the entry into Tracker.Pending
 * as a death with victim, killer and last hit, which can also be marked as a fall. Rockets are
 * credited to their damager holder, else to the human player of their team, and nearby ownerless
 * blasts inherit that credit within a set distance and time.
 */
using HarmonyLib;
using KillFeed;
using UnityEngine;
using Xunit;

public class HitTests
{
    [Fact]
    public void A_gun_shot_to_the_head_is_remembered_with_its_shooter_gun_and_headshot()
    {
        var p = World.Round();
        // After a pistol is handed over, 30 frames pass before the shot so that it fires. The test
        // below shows a fresh gun not firing at once.
        Host.Hold(p[0], "Pistol", true, 10f);
        World.Aim(p[0], p[1], "Head");
        Host.Frames(30);
        Play.Attack(p[0]);
        var hit = Tracker.LastHit[p[1]];
        Assert.Same(p[0], hit.By);
        Assert.Equal(("PISTOL", true), (hit.Weapon, hit.Head));
        // A gun hit is not marked as a punch, an environment hit or a rocket hit.
        Assert.False(hit.Punch || hit.Environment || hit.Rocket);
    }

    [Fact]
    public void The_weapon_is_the_thrown_one_then_the_held_one_for_a_punch_then_the_gun_last_fired()
    {
        var p = World.Round();
        World.Aim(p[0], p[1], "Head");
        Play.Attack(p[0]);
        var hit = Tracker.LastHit[p[1]];
        // Empty-handed, the hit is a PUNCH and is not marked as a headshot, even when aimed at the
        // head.
        Assert.Equal(("PUNCH", true, false), (hit.Weapon, hit.Punch, hit.Head));
        Host.Hold(p[0], "Sword", false, 1f);
        Play.Attack(p[0]);
        Assert.Equal("SWORD", Tracker.LastHit[p[1]].Weapon);

        var thrown = new GameObject("Sword").AddComponent<WeaponPickUp>();
        (thrown.id, thrown.thrower, thrown.damage) = (1, p[2], 1f);
        thrown.OnCollisionEnter(new Collision(Host.Part(p[1], "Head").gameObject));
        hit = Tracker.LastHit[p[1]];
        // A thrown weapon is named "THROWN" plus its name, credited to its thrower, and not marked
        // as a headshot even on the head.
        Assert.Equal(("THROWN SWORD", false, p[2]), (hit.Weapon, hit.Head, hit.By));
        thrown.id = 7;
        thrown.OnCollisionEnter(new Collision(p[1].gameObject));
        // With id 7 only "THROWN" is left, so the name is added only for some ids.
        Assert.Equal("THROWN", Tracker.LastHit[p[1]].Weapon);

        // "3 Pistol(Clone)" is cleaned to PISTOL below.
        Host.Hold(p[2], "3 Pistol(Clone)", true, 1f);
        World.Aim(p[2], p[3], "Torso");
        Play.Attack(p[2]);
        Assert.False(Tracker.LastHit.ContainsKey(p[3]) || Tracker.LastFired.ContainsKey(p[2]));   // still cooling down
        Host.Frames(30);
        Play.Attack(p[2]);
        Host.Hold(p[2], "Grenade", false);
        Play.Blast(Play.At(p[3]), 1f, 1f, p[2]);
        // The grenade blast takes PISTOL, the gun p[2] last fired, as its weapon.
        Assert.Equal("PISTOL", Tracker.LastHit[p[3]].Weapon);
        Play.Blast(Play.At(p[1]), 1f, 1f, p[3]);
        // p[3] never fired a gun, so its blast records no weapon.
        Assert.Null(Tracker.LastHit[p[1]].Weapon);
    }

    static bool Skip() => false;

    [Fact]
    public void Hits_skipped_by_another_patch_or_on_a_dead_body_are_not_recorded()
    {
        var p = World.Round();
        World.Aim(p[0], p[1], "Torso");
        var other = new Harmony("test.skip");
        // A prefix that returns false and runs first stops TakeDamage from running, so the hit is
        // never recorded.
        other.Patch(AccessTools.Method(typeof(HealthHandler), "TakeDamage"), new HarmonyMethod(typeof(HitTests), nameof(Skip)) { priority = Priority.First });
        try { Play.Attack(p[0]); }
        finally { other.UnpatchAll("test.skip"); }
        Assert.False(Tracker.LastHit.ContainsKey(p[1]));
        // A hit on a body already marked dead is not recorded either.
        p[1].GetComponent<CharacterInformation>().isDead = true;
        Play.Attack(p[0]);
        Assert.False(Tracker.LastHit.ContainsKey(p[1]));
    }

    [Fact]
    public void A_death_is_filed_with_its_killer_and_last_hit()
    {
        var p = World.Round();
        World.Aim(p[0], p[1], "Torso");
        // Ten attacks kill the victim. The death carries the last hit (a punch), is not a fall,
        // and removes the victim's LastHit entry.
        Play.Attack(p[0], 10);
        var death = Assert.Single(Tracker.Pending);
        Assert.Equal((p[1], p[0], true, false), (death.Victim, death.Killer, death.Last.Punch, death.Fell));
        Assert.False(Tracker.LastHit.ContainsKey(p[1]));
    }

    [Fact]
    public void A_rocket_kill_names_the_launcher_and_falling_out_marks_the_death()
    {
        var p = World.Round();
        var rocket = new GameObject("Rocket");
        rocket.AddComponent<TeamHolder>().team = 0;
        rocket.transform.position = Play.At(p[1]);
        // The team-0 rocket beside p[1] kills it and is credited to p[0].
        rocket.AddComponent<SpawnObject>().GO();
        World.Aim(p[3], p[2], "Torso");
        Play.Attack(p[3]);
        // p[2] falls out after a hit from p[3]. The death names p[3] as killer and is marked as a
        // fall.
        p[2].OnFallOut();
        Assert.Equal(2, Tracker.Pending.Count);
        Assert.Equal((p[1], p[0], true, false), (Tracker.Pending[0].Victim, Tracker.Pending[0].Killer, Tracker.Pending[0].Last.Rocket, Tracker.Pending[0].Fell));
        Assert.Equal((p[2], p[3], true), (Tracker.Pending[1].Victim, Tracker.Pending[1].Killer, Tracker.Pending[1].Fell));
    }

    [Fact]
    public void A_rocket_belongs_to_its_damager_holder_else_to_the_human_player_of_its_team()
    {
        var p = World.Round();
        Host.Player(1, 90f, ai: true);
        // An AI player with index 1 is added and the list reversed, yet team 1 still resolves to
        // the human p[1].
        ControllerHandler.Instance.players.Reverse();
        var rocket = new GameObject("Rocket");
        var part = new GameObject("Body").AddComponent<CollisionDamage>();
        part.transform.SetParent(rocket.transform);
        rocket.AddComponent<TeamHolder>().team = 1;
        Assert.Same(p[1], RocketCredit.OwnerOf(part));
        // A DamagerHolder overrides the team and credits p[3].
        rocket.AddComponent<DamagerHolder>().damager = p[3];
        Assert.Same(p[3], RocketCredit.OwnerOf(part));
        var lone = new GameObject("Lone").AddComponent<TeamHolder>();
        lone.team = 1;
        p[1].isAI = true;
        // Once p[1] counts as AI, team 1 has no human player, and OwnerOf returns null.
        Assert.Null(RocketCredit.OwnerOf(lone));

        // The rocket part hitting p[0] records p[3] as attacker with the rocket flag set.
        part.OnCollisionEnter(new Collision(p[0].gameObject));
        var hit = Tracker.LastHit[p[0]];
        Assert.Equal((p[3], true), (hit.By, hit.Rocket));
    }

    [Fact]
    public void An_ownerless_blast_is_credited_only_within_one_and_a_half_units_and_seconds_of_a_rocket()
    {
        var p = World.Round();
        var rocket = new GameObject("Rocket");
        rocket.AddComponent<TeamHolder>().team = 0;
        rocket.transform.position = Play.At(p[1], 5f);
        rocket.AddComponent<SpawnObject>().GO();
        // The rocket is spawned 5 units away from p[1], so it records nothing for p[1].
        Assert.False(Tracker.LastHit.ContainsKey(p[1]));

        // An ownerless blast at 3.6 is 1.4 from the rocket. That is within 1.5, so the blast is
        // credited to the rocket's owner p[0].
        Play.Blast(Play.At(p[1], 3.6f), 4f, 1f);
        Assert.Equal((p[0], true), (Tracker.LastHit[p[1]].By, Tracker.LastHit[p[1]].Rocket));
        // A blast given its own source, p[2], keeps that source and is not marked as a rocket hit.
        Play.Blast(Play.At(p[1], 3.6f), 4f, 1f, p[2]);
        Assert.Equal((p[2], false), (Tracker.LastHit[p[1]].By, Tracker.LastHit[p[1]].Rocket));
        // At 3.4 the blast is 1.6 away, beyond 1.5, so no owner is recorded.
        Play.Blast(Play.At(p[1], 3.4f), 4f, 1f);
        Assert.Null(Tracker.LastHit[p[1]].By);
        // Once 95 frames have passed, a blast at the same 3.6 gets no rocket credit.
        Host.Frames(95);
        Play.Blast(Play.At(p[1], 3.6f), 4f, 1f);
        Assert.Null(Tracker.LastHit[p[1]].By);
    }
}
