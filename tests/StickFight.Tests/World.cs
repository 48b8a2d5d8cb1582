using System.IO;
using System.Linq;
using KillFeed;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plugin as BepInEx loads it with the other mods, once for the run, over a config file with keys it no longer binds.</summary>
static class World
{
    public const string Cfg = "BepInEx/config/stickfight.killfeed.cfg";

    static World()
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(Cfg, "[Feed]\nEnabled = true\nRetired = 1\n\n[Gone]\nKey = 2\n");
        Host.Load<PaintCan.Plugin>("stickfight.paintcan");
        Host.Load<EnhancedBots.Plugin>("stickfight.enhancedbots");
        Host.Load<WeaponFramework.Plugin>("stickfight.weaponframework");
        Host.Load<Plugin>(Plugin.Guid);
    }

    /// <summary>A new round of four players, with the overlay emptied of earlier lines.</summary>
    public static Controller[] Round()
    {
        Plugin.Enabled.Value = false;
        Host.Frames(1);
        Plugin.Enabled.Value = true;
        PauseManager.isPaused = false;
        Host.Round("Test", "1 Pistol", "2 Sword");
        return Enumerable.Range(0, 4).Select(i => Host.Player(i, i * 10f)).ToArray();
    }

    public static void Aim(Controller from, Controller at, string part) => from.GetComponent<Fighting>().aim = Host.Part(at, part);

    /// <summary>The overlay's texts, newest first, tags left in.</summary>
    public static string[] Texts() => Host.Lines().Select(l => l.GetChild(0).GetComponent<TextMeshProUGUI>().text).ToArray();

    public static string[] Plain() => Texts().Select(t => System.Text.RegularExpressions.Regex.Replace(t, "<[^>]*>", "")).ToArray();
}

static class Play
{
    public static void Attack(Controller c, int times = 1)
    {
        for (int i = 0; i < times; i++) c.GetComponent<Fighting>().Attack();
    }

    public static void Blast(Vector3 at, float radius, float damage, Controller damager = null)
    {
        var e = new GameObject("Explosion").AddComponent<Explosion>();
        e.transform.position = at;
        (e.radius, e.damage, e.damager) = (radius, damage, damager);
        e.Explode();
    }

    public static Vector3 At(Controller c, float up = 0f) => new Vector3(c.transform.position.x, up, 0f);
}
