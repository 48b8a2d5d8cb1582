/*
 * Checks the StickFight plugin's configuration and survival across scenes. A round binds the
 * settings and writes them to disk, and leaves out keys and sections nothing binds. The single
 * Feed object survives scene loads, while Tracker.LastHit is emptied on a non-additive load only.
 * The QolConfig helpers read, set and drop unbound entries, saving the file only when an entry was
 * dropped. Compat tells bot input devices apart and reports the other mods as absent.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using KillFeed;
using SFQoL;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void Start_binds_the_settings_drops_unbound_keys_and_keeps_the_feed_across_scenes()
    {
        World.Round();
        var saved = File.ReadAllText(World.Cfg);
        Assert.Contains("Enabled = True", saved);
        Assert.Contains("ModdedWeaponNames = False", saved);
        Assert.DoesNotContain("Retired", saved);
        Assert.DoesNotContain("[Gone]", saved);

        // Exactly one Feed exists. Its HideAndDontSave flags keep it out of the hierarchy and
        // through scene loads.
        var feed = Object.FindObjectsOfType<Feed>().Single();
        Assert.Equal(HideFlags.HideAndDontSave, feed.gameObject.hideFlags);
        Tracker.LastHit[ControllerHandler.Instance.players[0]] = new Hit();
        // An additive load leaves Tracker.LastHit alone. A single-mode load clears it, and the
        // same Feed instance remains.
        SceneManager.LoadScene("Overlay", LoadSceneMode.Additive);
        Assert.NotEmpty(Tracker.LastHit);
        SceneManager.LoadScene("Next");
        Assert.Empty(Tracker.LastHit);
        Assert.Same(feed, Object.FindObjectsOfType<Feed>().Single());
    }

    [Fact]
    public void Old_values_are_read_set_and_dropped_and_the_file_is_saved_only_when_something_went()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(path, "[A]\nEnabled = false\nOld = 1\n[B]\nOld = 2\n");
        var config = new ConfigFile(path, false);
        // Binding Enabled reads the false already in the file.
        Assert.False(QolConfig.Enabled(config, "A", "on or off").Value);
        // Old returns an unbound key's raw text ("1"). For a bound key, such as Enabled, it
        // returns null.
        Assert.Equal(("1", null), (QolConfig.Old(config, "A", "Old"), QolConfig.Old(config, "A", "Enabled")));
        QolConfig.SetOld(config, "B", "Old", "3");
        QolConfig.DropOld(config, "B");
        // After DropOld with "B", A's Old = 1 is gone while B's Old = 3 stays, and Enabled is
        // written with its description.
        Assert.Equal(new[] { "[A]", "# on or off", "Enabled = False", "", "[B]", "Old = 3", "" }, File.ReadAllLines(path));
        File.Delete(path);
        // Nothing is left to drop, so the deleted file is not written again.
        QolConfig.DropOld(config, "B");
        Assert.False(File.Exists(path));
        // DropOld with no section drops B's Old too, and saves. Repeating it finds nothing and
        // writes no file.
        QolConfig.DropOld(config);
        Assert.Null(QolConfig.Old(config, "B", "Old"));
        Assert.DoesNotContain("Old", File.ReadAllText(path));
        File.Delete(path);
        QolConfig.DropOld(config);
        Assert.False(File.Exists(path));
    }

    class BotDevice : InControl.InputDevice { }

    [Fact]
    public void Other_mods_read_as_absent_and_bot_pads_are_told_apart()
    {
        // A subclass of InputDevice counts as a bot pad. A plain device and null do not.
        Assert.True(Compat.IsBotDevice(new BotDevice()));
        Assert.False(Compat.IsBotDevice(new InControl.InputDevice()) || Compat.IsBotDevice(null));
        Host.Frames(2);
        Assert.False(Compat.Rounds || Compat.RoundsMatch || Compat.CardScreen);
    }
}
