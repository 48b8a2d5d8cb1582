using System;
using System.IO;
using System.Linq;
using KillFeed;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plugin as BepInEx and the game start it, once for the run, with mods-init fired twice.</summary>
static class World
{
    public static readonly string Log;

    static World()
    {
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        try
        {
            Host.Start();
            Host.Game.OnModsInit();
        }
        finally { Console.SetOut(stdout); }
        Log = log.ToString();
    }

    /// <summary>A new game with every kind of kill tracked, in the camera's room only.</summary>
    public static Player Fresh()
    {
        _ = Log;
        Options.trackPlayerReceive.Value = Options.trackPlayerSend.Value = Options.trackCreatureToCreature.Value = true;
        Options.trackAllLoaded.Value = false;
        Options.rowDisplayTime.Value = 5f;
        Host.NewGame();
        return Host.Creature<Player>(CreatureTemplate.Type.Slugcat, 0f);
    }

    public static Lizard Lizard(float x = 10f, Room room = null) => Host.Creature<Lizard>(CreatureTemplate.Type.GreenLizard, x, 0f, room);

    public static T Item<T>(Creature thrower) where T : Weapon
    {
        var item = Host.Item<T>(AbstractPhysicalObject.AbstractObjectType.Spear, 0f);
        item.thrownBy = thrower;
        return item;
    }

    /// <summary>The kills queued since the last call: victim, killer, weapon and kind.</summary>
    public static (Creature, Creature, PhysicalObject, KillType)[] Kills()
    {
        var kills = Mod.killHistory.Select(e => (e.receiver, e.sender, e.weapon, e.killType)).ToArray();
        Mod.killHistory.Clear();
        return kills;
    }
}
