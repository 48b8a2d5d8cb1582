/*
 * Holds the mod's settings and builds its options screen. The static configurables are bound to
 * the shared instance's config when the class first loads, so other code can read them without
 * touching the UI. Initialize builds a single tab holding a vertical column of controls. Each
 * control is bound to one configurable, takes its visible label from that configurable's first
 * tag, and takes its hover text from its info description.
 */
using Menu.Remix.MixedUI;
using UnityEngine;

namespace KillFeed
{
    class Options : OptionInterface
    {
        /// <summary>
        /// This field must stay above the Configurable fields. Static initializers run in textual
        /// order, so moving it below them would leave instance null when their Bind calls run.
        /// </summary>
        public static Options instance = new Options();

        /// <summary>
        /// The first tag in each ConfigurableInfo is the label text that Initialize shows beside
        /// the control, and the description doubles as hover text for both the control and its
        /// label.
        /// </summary>
        public static Configurable<bool> trackPlayerReceive = instance.config.Bind("trackPlayerReceive", true, new ConfigurableInfo("Track and display if anyhing kills the player.", tags: new object[] { "Track Player Receive Kill" }));
        public static Configurable<bool> trackPlayerSend = instance.config.Bind("trackPlayerSend", true, new ConfigurableInfo("Track and display if the player kills any creature.", tags: new object[] { "Track Player Send to Kill" }));
        public static Configurable<bool> trackCreatureToCreature = instance.config.Bind("trackCreatureToCreature", false, new ConfigurableInfo("Track and display if the creature kills any other creature.", tags: new object[] { "Track Creatures Kill Amongst Themselves" }));

        public static Configurable<bool> trackAllLoaded = instance.config.Bind("trackAllLoaded", false, new ConfigurableInfo("Track all rooms in the current region.", tags: new object[] { "Track All Rooms" }));

        /// <summary>
        /// The only numeric setting, defaulting to 5 seconds and limited to the range 1 to 20 by
        /// ConfigAcceptableRange.
        /// </summary>
        public static Configurable<float> rowDisplayTime = instance.config.Bind("rowDisplayTime", 5f, new ConfigurableInfo("How long a kill entry will display in the kill feed before fading away.", new ConfigAcceptableRange<float>(1f, 20f), tags: new object[] { "Kill Feed Row Display Time (Seconds)" }));

        public override void Initialize()
        {
            base.Initialize();

            Debug.Log("Initializing Config...");

            // Assigning a new array replaces any tabs from an earlier Initialize call rather than
            // adding to them.
            Tabs = new OpTab[] { new OpTab(this, "Options") };

            // This is the anchor for the column. Each row first moves down 40, so the five rows
            // sit at y 560, 520, 480, 440 and 400.
            Vector2 position = new Vector2(50f, 600f);

            // General option descriptions
            position.y -= 40f;

            OpCheckBox trackPlayerReceiveCheckBox = new OpCheckBox(trackPlayerReceive, position);
            trackPlayerReceiveCheckBox.description = trackPlayerReceive.info.description;
            // The label sits 30 units right of the checkbox and 3 units higher so it lines up with
            // the box. Its text is the first tag read as a string.
            OpLabel trackPlayerReceiveText = new OpLabel(position.x + 30, position.y + 3, trackPlayerReceive.info.Tags[0] as string, false) { description = trackPlayerReceive.info.description };
            Tabs[0].AddItems(new UIelement[] { trackPlayerReceiveCheckBox, trackPlayerReceiveText });

            position.y -= 40f;
            OpCheckBox trackPlayerSendCheckBox = new OpCheckBox(trackPlayerSend, position);
            trackPlayerSendCheckBox.description = trackPlayerSend.info.description;
            OpLabel trackPlayerSendText = new OpLabel(position.x + 30, position.y + 3, trackPlayerSend.info.Tags[0] as string, false) { description = trackPlayerSend.info.description };
            Tabs[0].AddItems(new UIelement[] { trackPlayerSendCheckBox, trackPlayerSendText });

            position.y -= 40f;
            OpCheckBox trackCreatureToCreatureCheckBox = new OpCheckBox(trackCreatureToCreature, position);
            trackCreatureToCreatureCheckBox.description = trackCreatureToCreature.info.description;
            OpLabel trackCreatureToCreatureText = new OpLabel(position.x + 30, position.y + 3, trackCreatureToCreature.info.Tags[0] as string, false) { description = trackCreatureToCreature.info.description };
            Tabs[0].AddItems(new UIelement[] { trackCreatureToCreatureCheckBox, trackCreatureToCreatureText });

            position.y -= 40f;
            OpCheckBox trackAllLoadedCheckBox = new OpCheckBox(trackAllLoaded, position);
            trackAllLoadedCheckBox.description = trackAllLoaded.info.description;
            OpLabel trackAllLoadedText = new OpLabel(position.x + 30, position.y + 3, trackAllLoaded.info.Tags[0] as string, false) { description = trackAllLoaded.info.description };
            Tabs[0].AddItems(new UIelement[] { trackAllLoadedCheckBox, trackAllLoadedText });

            position.y -= 40f;
            // The updown box is 70 units wide, so its label is offset 80 rather than 30 to clear
            // it.
            OpUpdown rowDisplayTimeUpdown = new OpUpdown(rowDisplayTime, position, 70f, 1);
            rowDisplayTimeUpdown.description = rowDisplayTime.info.description;
            OpLabel rowDisplayTimeText = new OpLabel(position.x + 80, position.y + 3, rowDisplayTime.info.Tags[0] as string, false) { description = rowDisplayTime.info.description };
            Tabs[0].AddItems(new UIelement[] { rowDisplayTimeUpdown, rowDisplayTimeText });
        }
    }
}
