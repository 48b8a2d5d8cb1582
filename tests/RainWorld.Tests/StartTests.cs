/*
 * Checks start-up and the options screen. Starting a fresh world is expected to have set up the
 * mod, patched its hooks, loaded its icon atlas and registered the options interface, after which
 * a spear kill is reported. The second test reads the single options tab: four checkboxes, one
 * number field and a label for each setting, with every item's description taken from its
 * setting's info.
 */
using System.Linq;
using KillFeed;
using Menu.Remix;
using Menu.Remix.MixedUI;
using Xunit;

public class StartTests
{
    [Fact]
    public void Mods_init_sets_up_once_hooks_everything_and_registers_the_options()
    {
        var p = World.Fresh();
        Assert.Contains("Ready to track kills!", World.Log);
        // The absence of these messages in the log is how the test tells that every hook matched
        // and was injected.
        Assert.DoesNotContain("Could not find match", World.Log);
        Assert.DoesNotContain("Failed to inject", World.Log);
        // The "kill_stab" element being 26 pixels wide shows that the atlas is loaded.
        Assert.Equal(26f, Futile.atlasManager.GetElementWithName("kill_stab").sourcePixelSize.x);
        Assert.Same(Options.instance, MachineConnector.GetRegisteredOI("dranoria.killfeed"));

        var lizard = World.Lizard();
        World.Item<Spear>(p).spearDamage = 2f;
        Host.Room.updateList.OfType<Spear>().Single().HitSomething(new SharedPhysics.CollisionResult(lizard, lizard.mainBodyChunk), false);
        Assert.Single(World.Kills());
    }

    [Fact]
    public void The_options_screen_is_one_tab_of_four_checkboxes_and_a_number_field_each_labelled_from_its_tag()
    {
        World.Fresh();
        Host.Options();
        var items = Assert.Single(Options.instance.Tabs).items;
        // Each setting adds two items 40 units below the previous setting's pair, and the second
        // item of each pair sits 3 units higher.
        Assert.Equal(new[] { 560f, 563f, 520f, 523f, 480f, 483f, 440f, 443f, 400f, 403f }, items.Select(i => i.pos.y));
        Assert.Equal(4, items.OfType<OpCheckBox>().Count());
        var field = Assert.Single(items.OfType<OpUpdown>());
        // The display time is edited to one decimal place.
        Assert.Equal((Options.rowDisplayTime, (byte)1), (field.cfgEntry, field.decimalNum));
        var labels = items.OfType<OpLabel>().ToArray();
        Assert.Equal(new[] { "Track Player Receive Kill", "Track Player Send to Kill", "Track Creatures Kill Amongst Themselves", "Track All Rooms", "Kill Feed Row Display Time (Seconds)" }, labels.Select(l => l.text));
        Assert.Equal(130f, labels[4].pos.x);
        var infos = new[] { Options.trackPlayerReceive.info, Options.trackPlayerSend.info, Options.trackCreatureToCreature.info, Options.trackAllLoaded.info, Options.rowDisplayTime.info };
        // Each setting's description appears twice, once on its control and once on its label.
        Assert.Equal(infos.SelectMany(c => new[] { c.description, c.description }), items.Select(i => i.description));
    }
}
