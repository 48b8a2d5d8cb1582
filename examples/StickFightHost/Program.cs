// Does BepInEx's part and the stickfight game's part for stickfight.killfeed: loads the plugin, plays
// two rounds with a handful of kills, steps frames and prints what the overlay shows. Given one
// argument, it loads the other mods first, as installed plugins, and plays two rounds more with them.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    /// <summary>BepInEx's part: the plugin onto a GameObject of its own, and into the list of loaded plugins.</summary>
    public static T Load<T>(string guid) where T : BaseUnityPlugin
    {
        var plugin = new GameObject(guid).AddComponent<T>();
        UnityEngine.Object.DontDestroyOnLoad(plugin);
        Chainloader.PluginInfos[guid] = new PluginInfo { Instance = plugin };
        return plugin;
    }

    /// <summary>A round: the game manager, the players' handler and the weapon list, weapon ids in child order.</summary>
    public static void Round(string scene, params string[] weapons)
    {
        SceneManager.LoadScene(scene);
        new GameObject("GameManager").AddComponent<GameManager>();
        new GameObject("ControllerHandler").AddComponent<ControllerHandler>();
        var list = new GameObject("Weapons").AddComponent<Weapons>();
        foreach (var w in weapons) new GameObject(w).transform.SetParent(list.transform);
    }

    /// <summary>A character: a body and a head that take hits, standing at <paramref name="x"/>.</summary>
    public static Controller Player(int id, float x, bool ai = false)
    {
        var body = new GameObject("Player " + (id + 1));
        body.transform.position = new Vector3(x, 0f, 0f);
        var c = body.AddComponent<Controller>();
        c.playerID = id;
        c.isAI = ai;
        body.AddComponent<CharacterInformation>();
        body.AddComponent<HealthHandler>();
        body.AddComponent<Fighting>();
        foreach (var part in new[] { "Torso", "Head" })
        {
            var p = new GameObject(part);
            p.transform.SetParent(body.transform);
            p.transform.position = body.transform.position;
            p.AddComponent<BodyPart>();
            if (part == "Head") p.AddComponent<Head>();
        }
        ControllerHandler.Instance.players.Add(c);
        return c;
    }

    public static BodyPart Part(Controller c, string name) => c.transform.GetChild(name == "Head" ? 1 : 0).GetComponent<BodyPart>();

    public static Weapon Hold(Controller c, string name, bool gun, float damage = 100f)
    {
        var w = new GameObject(name).AddComponent<Weapon>();
        w.transform.SetParent(c.transform);
        w.isGun = gun;
        w.cd = 0.25f;
        w.damage = damage;
        return c.GetComponent<Fighting>().weapon = w;
    }

    public static void Frames(int count, float seconds = 1f / 60f)
    {
        for (int i = 0; i < count; i++) Time.Step(seconds);
    }

    /// <summary>The overlay's lines, newest first.</summary>
    public static IEnumerable<RectTransform> Lines()
    {
        var root = GameObject.FindObjectsOfType<Canvas>().FirstOrDefault(c => c.name == "KillFeedCanvas")?.transform.GetChild(0);
        return Enumerable.Range(0, root?.childCount ?? 0).Reverse().Select(i => (RectTransform)root.GetChild(i));
    }

    /// <summary>What the overlay shows, newest first: text without tags, alpha, position, and any pattern copies.</summary>
    public static List<string> Overlay()
    {
        var shown = new List<string>();
        foreach (var line in Lines())
        {
            var text = line.GetChild(0).GetComponent<TextMeshProUGUI>();
            shown.Add($"{Plain(text.text),-34} alpha {line.GetComponent<CanvasGroup>().alpha:F2}  at {line.anchoredPosition}");
            for (int j = 0; j < text.transform.childCount; j++)
            {
                var copy = text.transform.GetChild(j).GetComponent<TextMeshProUGUI>();
                shown.Add($"    pattern {copy.fontSharedMaterial.name}: {Visible(copy.text)}");
            }
        }
        return shown;
    }

    /// <summary>The text that alpha tags leave showing: opaque until an alpha tag says otherwise.</summary>
    static string Visible(string s)
    {
        bool shown = true;
        var visible = "";
        foreach (var part in System.Text.RegularExpressions.Regex.Split(s, "(<alpha=#..>)"))
            if (part.StartsWith("<alpha=")) shown = part == "<alpha=#FF>";
            else if (shown) visible += part;
        return Plain(visible);
    }

    static string Plain(string s) => System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", "").Trim();
}

static class Program
{
    static void Show(string title)
    {
        Console.WriteLine("-- " + title);
        var shown = Host.Overlay();
        foreach (var line in shown.DefaultIfEmpty("(nothing)")) Console.WriteLine("  " + line);
    }

    static void Main(string[] args)
    {
        if (args.Length == 1)
        {
            Host.Load<PaintCan.Plugin>("stickfight.paintcan");
            Host.Load<EnhancedBots.Plugin>("stickfight.enhancedbots");
            Host.Load<WeaponFramework.Plugin>("stickfight.weaponframework");
        }
        var plugin = Host.Load<KillFeed.Plugin>(KillFeed.Plugin.Guid);

        Host.Round("Round 1", "1 Pistol", "2 Sword", "3 Rocket Launcher");
        var p = Enumerable.Range(0, 4).Select(i => Host.Player(i, i * 10f)).ToArray();
        Host.Hold(p[0], "Pistol", true);
        p[0].GetComponent<Fighting>().aim = Host.Part(p[1], "Head");
        Host.Frames(30);
        p[0].GetComponent<Fighting>().Attack();                       // a gun headshot
        p[2].GetComponent<Fighting>().aim = Host.Part(p[3], "Torso");
        for (int i = 0; i < 10; i++) p[2].GetComponent<Fighting>().Attack(); // punched out
        Host.Frames(30);
        Show("round 1, half a second in");

        Host.Round("Round 2", "1 Pistol", "2 Sword", "3 Rocket Launcher");
        p = Enumerable.Range(0, 4).Select(i => Host.Player(i, i * 10f)).ToArray();
        Throw(p[1], p[0], 1);                                         // "2 Sword", lands on P1 next frame
        Host.Hold(p[2], "Rocket Launcher", true);
        var rocket = new GameObject("Rocket");
        rocket.AddComponent<TeamHolder>().team = 2;
        rocket.transform.position = new Vector3(31f, 0f, 0f);
        Host.Frames(1);
        rocket.AddComponent<SpawnObject>().GO();                      // goes off beside P4
        Host.Frames(1);
        p[2].OnFallOut();                                             // P3 falls out of the level
        Host.Frames(20);
        Show("round 2, a third of a second in");
        Host.Frames(300);
        Show("round 2, five seconds later");
        if (args.Length == 1) WithMods(plugin);
    }

    /// <summary>A weapon from the list, thrown so that it lands on <paramref name="at"/> in the next frame.</summary>
    static void Throw(Controller from, Controller at, int id)
    {
        var thrown = new GameObject("Thrown").AddComponent<ThrownWeapon>();
        (thrown.weaponID, thrown.thrower, thrown.damage) = (id, from, 100f);
        thrown.transform.position = at.transform.position;
    }

    static void WithMods(BepInEx.BaseUnityPlugin plugin)
    {
        PaintCan.PaintCanApi.Patterns[0] = "Tiger stripes";
        foreach (var name in new[] { "Fists", "Pistol", "Light Saber", "Rocket Launcher" })
            WeaponFramework.WeaponRegistry.Weapons.Add(new WeaponFramework.WeaponInfo { Name = name });

        Host.Round("Round 3", "1 Pistol", "2 Sword", "3 Rocket Launcher");
        var p = Enumerable.Range(0, 4).Select(i => Host.Player(i, i * 10f, ai: i > 1)).ToArray();
        Host.Hold(p[0], "Pistol", true);
        p[0].GetComponent<Fighting>().aim = Host.Part(p[1], "Head");
        Host.Frames(30);
        p[0].GetComponent<Fighting>().Attack();                       // by the patterned P1
        EnhancedBots.Stalemate.Conceding.Add(p[3]);
        p[2].GetComponent<Fighting>().aim = Host.Part(p[3], "Torso");
        for (int i = 0; i < 10; i++) p[2].GetComponent<Fighting>().Attack(); // the bots' duel, conceded
        Throw(p[2], p[0], 1);                                         // "2 Sword", ModdedWeaponNames off
        Host.Frames(30);
        Show("round 3, with the other mods");

        plugin.Config.Bind("Feed", "ModdedWeaponNames", false, "").Value = true;
        Host.Round("Round 4", "1 Pistol", "2 Sword", "3 Rocket Launcher");
        p = Enumerable.Range(0, 4).Select(i => Host.Player(i, i * 10f)).ToArray();
        Throw(p[2], p[3], 1);                                         // "2 Sword", ModdedWeaponNames on
        Host.Frames(30);
        Show("round 4, ModdedWeaponNames on");
    }
}
