// Does BepInEx's part and the RainWorld game's part for dranoria.killfeed: loads the plugin, runs
// mods-init, opens its options, then plays a game with a handful of kills and prints the feed.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using KillFeed;
using Menu.Remix;
using Menu.Remix.MixedUI;
using UnityEngine;

public static class Host
{
    public static RainWorld Game;
    public static Room Room;
    public static HUD.HUD Hud;

    /// <summary>BepInEx's part, adding the plugin (OnEnable runs), then the game's: mods-init, once.</summary>
    public static void Start()
    {
        Game = new GameObject("RainWorld").AddComponent<RainWorld>();
        RWCustom.Custom.rainWorld = Game;
        Game.processManager = new ProcessManager();
        var plugin = new GameObject(KillFeedPlugin.GUID).AddComponent<KillFeedPlugin>();
        Chainloader.PluginInfos[KillFeedPlugin.GUID] = new PluginInfo { Instance = plugin };
        Game.OnModsInit();
    }

    /// <summary>The options menu opening the plugin's options: each item, where it is and what it says.</summary>
    public static List<string> Options()
    {
        var oi = MachineConnector.GetRegisteredOI(KillFeedPlugin.GUID);
        oi.Initialize();
        return oi.Tabs.SelectMany(t => t.items).Select(i => $"{i.GetType().Name,-10} {i.pos} {(i as OpLabel)?.text ?? (i as OpCheckBox)?.cfgEntry.key ?? (i as OpUpdown)?.cfgEntry.key}: {i.description}").ToList();
    }

    /// <summary>A new game: one room, seen by its camera, and the HUD, single-player or arena.</summary>
    public static void NewGame(bool arena = false)
    {
        var game = new RainWorldGame(Game.processManager);
        Room = game.cameras[0].room = new Room();
        Hud = new HUD.HUD(new[] { new FContainer(), new FContainer() }, Game);
        if (arena) Hud.InitMultiplayerHud(new ArenaGameSession());
        else Hud.InitSinglePlayerHud(game.cameras[0]);
    }

    public static T Creature<T>(CreatureTemplate.Type type, float x, float y = 0f, Room room = null) where T : Creature
    {
        CreatureState state = type == CreatureTemplate.Type.Slugcat ? new PlayerState { playerNumber = 0 } : new HealthState();
        var creature = (T)Activator.CreateInstance(typeof(T), new AbstractCreature(type, state), new Vector2(x, y));
        (room ?? Room).AddObject(creature);
        return creature;
    }

    public static T Item<T>(AbstractPhysicalObject.AbstractObjectType type, float x) where T : PhysicalObject
    {
        var item = (T)Activator.CreateInstance(typeof(T), new AbstractPhysicalObject { type = type }, new Vector2(x, 0f));
        Room.AddObject(item);
        return item;
    }

    /// <summary>Game updates, 40 a second, each drawn once.</summary>
    public static void Updates(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Room.Update();
            Hud.Update();
            Hud.Draw(0f);
        }
    }

    /// <summary>The feed's sprites, in the order they were added: element, position, width and alpha.</summary>
    public static List<string> Feed() => Hud.fContainers[1].children.OfType<FSprite>()
        .Select(s => $"{s.elementName,-14} at ({s.x:F1}, {s.y:F1})" + (s.elementName == "pixel" ? $" width {s.width:F1}" : "") + $" alpha {s.color.a:F2}").ToList();
}

static class Program
{
    static void Show(string title)
    {
        Console.WriteLine("-- " + title);
        foreach (var line in Host.Feed().DefaultIfEmpty("(nothing)")) Console.WriteLine("  " + line);
    }

    static void Main()
    {
        Host.Start();
        Host.Game.OnModsInit();                                    // mods-init again: nothing more is hooked
        Console.WriteLine("-- options");
        foreach (var item in Host.Options()) Console.WriteLine("  " + item);

        Host.NewGame();
        var slugcat = Host.Creature<Player>(CreatureTemplate.Type.Slugcat, 0f);
        var lizard = Host.Creature<Lizard>(CreatureTemplate.Type.GreenLizard, 50f);
        var spear = Host.Item<Spear>(AbstractPhysicalObject.AbstractObjectType.Spear, 40f);
        spear.thrownBy = slugcat;
        spear.spearDamage = 2f;
        spear.HitSomething(new SharedPhysics.CollisionResult(lizard, lizard.mainBodyChunk), false);   // a spear thrown by the player

        var other = Host.Creature<Lizard>(CreatureTemplate.Type.GreenLizard, -50f);
        other.Bite(slugcat.mainBodyChunk);                            // a lizard bite
        other.Bite(slugcat.mainBodyChunk);

        var vulture = Host.Creature<Vulture>(CreatureTemplate.Type.Vulture, 0f, 100f);
        vulture.grasps[0] = new Creature.Grasp(slugcat);
        vulture.grasps[1] = new Creature.Grasp(Host.Creature<Player>(CreatureTemplate.Type.Slugcat, 20f));
        vulture.AccessSkyGate(new WorldCoordinate(0), new WorldCoordinate(1));   // leaves by the sky, with the body (no new kill) and a live slugcat

        Host.Updates(2);
        Show("three kills, just after");
        Host.Updates(5 * 40 + 10);                                   // the default five seconds, and half the fade
        Show("fading");
        Host.Updates(20);
        Show("after the fade");

        Host.NewGame();
        slugcat = Host.Creature<Player>(CreatureTemplate.Type.Slugcat, 0f);
        var prey = Host.Creature<Lizard>(CreatureTemplate.Type.GreenLizard, 10f);
        slugcat.grasps[0] = new Creature.Grasp(prey);
        slugcat.gnawing = true;
        for (int i = 0; i < 4; i++) slugcat.GrabUpdate(false);       // gnawed to death
        var bomb = Host.Item<Weapon>(AbstractPhysicalObject.AbstractObjectType.Rock, 200f);
        Host.Creature<Lizard>(CreatureTemplate.Type.GreenLizard, 190f);
        Host.Creature<Centipede>(CreatureTemplate.Type.Centipede, 215f);
        Host.Room.AddObject(new Explosion(bomb.firstChunk.pos, 60f, 5f, 1f, bomb, slugcat));   // goes off on the next update
        Host.Updates(2);
        Show("a gnaw, and one blast that kills two");
    }
}
