/*
 * A HUD part that turns kill entries queued in Mod.killHistory into rows of icons stacked down
 * from the top-right corner of the screen. Each Update drains the queue. An entry with the same
 * killer, weapon and kill type as the newest row is added to that row as another victim, as long
 * as the row is not yet fading. Otherwise the entry starts a new row. Rows count down, fade over
 * ROW_FADE_TIME ticks and are then removed. Draw lays out each row from right to left: victims,
 * kill symbol, weapon, killer, over a translucent black bar.
 */
using HUD;
using System.Collections.Generic;
using UnityEngine;
using static KillFeed.Mod;

namespace KillFeed
{
    internal class KillFeed : HudPart
    {
        private FContainer container;

        private List<KillFeedRow> feed = new List<KillFeedRow>();

        /// <summary>
        /// Screen size, used as the top-right anchor; every row is placed by negative offsets from
        /// it.
        /// </summary>
        private Vector2 pos;

        /// <summary>
        /// Ticks a row spends fading after its displayTime reaches zero; the row is removed once
        /// displayTime reaches -20.
        /// </summary>
        const int ROW_FADE_TIME = 20;

        public KillFeed(HUD.HUD hud, FContainer container) : base(hud)
        {
            this.container = container;

            // Read only here, so the anchor stays at the screen size seen at construction.
            pos = hud.rainWorld.options.ScreenSize;
        }

        public override void Update()
        {
            if (Mod.killHistory.Count > 0)
            {
                // Only the newest row is a merge candidate, and only while displayTime >= 0; a
                // fading row never gains victims.
                KillFeedRow lastRow = feed.Count > 0 ? feed[feed.Count - 1] : null;
                while (Mod.killHistory.Count > 0)
                {
                    KillFeedEntry newEntry = Mod.killHistory.Dequeue();
                    if (lastRow != null && lastRow.IsPartOfKill(newEntry) && lastRow.displayTime >= 0)
                        lastRow.AppendKilled(newEntry.receiver);
                    else
                    {
                        // The option value times 40 gives a count of Update ticks; a value of 5
                        // gives 200 ticks before fading starts.
                        lastRow = new KillFeedRow(newEntry, container)
                        {
                            displayTime = (int)(Options.rowDisplayTime.Value * 40f)
                        };

                        feed.Add(lastRow);
                    }
                }
            }

            foreach (var row in feed)
                row.Update();

            // Walks backwards so RemoveAt does not shift a row that has not been checked yet.
            for (int i = feed.Count - 1; i >= 0; i--)
            {
                var row = feed[i];
                // With displayTime 200, the row is fully shown for 200 ticks, fades for 20 more
                // and is removed at -20.
                if (row.displayTime <= -ROW_FADE_TIME)
                {
                    row.RemoveSprites();
                    feed.RemoveAt(i);
                }
            }
        }

        public override void Draw(float timeStacker)
        {
            // Sums each row's smoothed fade progress (0 to 1); a row at displayTime -10 with
            // timeStacker 0 adds 0.5. Every row is lifted by this same total, so rows slide up as
            // faded rows disappear.
            float rowOffsetConsideringFade = 0;
            foreach (var row in feed)
                rowOffsetConsideringFade += Mathf.SmoothStep(0f, 1f, Mathf.Min(0f, (row.displayTime - timeStacker)) / -ROW_FADE_TIME);

            for (int i = 0; i < feed.Count; i++)
            {
                var row = feed[i];
                // Rows are 26 units apart, starting 20 below the top and 8 in from the right edge;
                // row 1 with a fade sum of 0.5 sits at y offset -20 - 26*0.5 = -33.
                Vector2 _pos = pos + new Vector2(-8f, -20f - 26f * (i - rowOffsetConsideringFade));

                row.Draw(timeStacker, _pos);
            }
        }

        /// <summary>
        /// Icon for a kill type, built from empty symbol data. Its colour and sprite are replaced,
        /// and its width is read from the atlas element of that sprite so layout spacing matches
        /// the image.
        /// </summary>
        private class KillSymbol : IconSymbol
        {
            public KillSymbol(KillType killType, FContainer container)
                : base(new IconSymbol.IconSymbolData(), container)
            {
                this.myColor = ColorOfKill(killType);
                this.spriteName = SpriteNameForKill(killType);
                this.graphWidth = Futile.atlasManager.GetElementWithName(spriteName).sourcePixelSize.x;
            }
            /// <summary>
            /// Any kill type not listed falls back to the rock symbol.
            /// </summary>
            public static string SpriteNameForKill(KillType killType)
            {
                const string symbolEmpty = "Symbol_Rock";
                switch (killType)
                {
                    case KillType.Stabbed:
                        return "kill_stab";
                    case KillType.Bitten:
                        return "kill_bite";
                    case KillType.Exploded:
                        return "kill_explode";
                    case KillType.Electrocuted:
                        return "kill_electric";
                    case KillType.Melted:
                        return "kill_melt";
                    case KillType.Bashed:
                        return "kill_fracture";
                    case KillType.Fell:
                        return "kill_pit";
                    case KillType.Stolen:
                        return "kill_taken";
                    case KillType.Bleed:
                        return "kill_bleed";
                    default:
                        return symbolEmpty;
                }
            }
            /// <summary>
            /// Stabbed, Bitten, Bashed, Fell and unlisted types fall through to the menu's medium
            /// grey.
            /// </summary>
            public static Color ColorOfKill(KillType killType)
            {
                switch (killType)
                {
                    case KillType.Stabbed:
                        break;
                    case KillType.Bitten:
                        break;
                    case KillType.Exploded:
                        return new Color(0.9f, 0.2f, 0.05f);
                    case KillType.Electrocuted:
                        return new Color(0.73333335f, 0.68235296f, 1f);
                    case KillType.Melted:
                        return new Color(0.41960785f, 0.5921569f, 0.18431373f);
                    case KillType.Bashed:
                        break;
                    case KillType.Fell:
                        break;
                    case KillType.Stolen:
                        return Color.white;
                    case KillType.Bleed:
                        return new Color(0.8f, 0.1f, 0);
                }

                return Menu.Menu.MenuRGB(Menu.Menu.MenuColors.MediumGrey);
            }
        }

        /// <summary>
        /// One feed line. Killer, weapon and kill type are kept to decide merging, and the symbols
        /// are kept for drawing. All sprites live in the shared HUD container.
        /// </summary>
        private class KillFeedRow
        {
            private Creature killerCreature;
            private PhysicalObject weapon;
            private KillType killType;

            public CreatureSymbol killerCreatureSymbol;
            public ItemSymbol weaponSymbol;
            public KillSymbol killTypeSymbol;
            public List<CreatureSymbol> killedCreatureSymbols = new List<CreatureSymbol>();

            public FContainer container;
            public FSprite bgSprite;

            /// <summary>
            /// Counts down once per Update and goes negative; zero and above means full opacity, -1
            /// to -20 means fading.
            /// </summary>
            public int displayTime = 0;

            public KillFeedRow(KillFeedEntry entry, FContainer container)
            {
                this.killerCreature = entry.sender;
                this.weapon = entry.weapon;
                this.killType = entry.killType;

                this.container = container;
                this.bgSprite = new FSprite("pixel", true);
                container.AddChild(bgSprite);


                // The first victim comes from the entry; later ones are added by AppendKilled.
                var killedCreatureSymbolData = CreatureSymbol.SymbolDataFromCreature(entry.receiver.abstractCreature);
                CreatureSymbol killedCreatureSymbol = new CreatureSymbol(killedCreatureSymbolData, container);

                // A slugcat victim is coloured by its player number; merged victims added by
                // AppendKilled use ShortCutColor instead.
                if (entry.receiver.abstractCreature.creatureTemplate.type == CreatureTemplate.Type.Slugcat)
                    killedCreatureSymbol.myColor = RainWorld.PlayerObjectBodyColors[((Player)entry.receiver).playerState.playerNumber];

                killedCreatureSymbol.Show(true);
                killedCreatureSymbols.Add(killedCreatureSymbol);

                this.killTypeSymbol = new KillSymbol(entry.killType, container);
                this.killTypeSymbol.Show(true);

                // The weapon icon exists only if there is a weapon and SymbolDataFromItem returns
                // data; otherwise Draw skips that slot.
                if (entry.weapon != null)
                {
                    var weaponSymbolData = ItemSymbol.SymbolDataFromItem(entry.weapon.abstractPhysicalObject);

                    if (weaponSymbolData != null)
                    {
                        this.weaponSymbol = new ItemSymbol(weaponSymbolData.Value, container);
                        this.weaponSymbol.Show(true);
                    }
                }

                // With no killer, the row ends at the weapon or kill symbol.
                if (entry.sender != null)
                {
                    var creatureSymbolData = CreatureSymbol.SymbolDataFromCreature(entry.sender.abstractCreature);

                    killerCreatureSymbol = new CreatureSymbol(creatureSymbolData, container);
                    killerCreatureSymbol.myColor = entry.sender.ShortCutColor();
                    killerCreatureSymbol.Show(true);
                }
            }

            public void Update()
            {
                displayTime--;
                killerCreatureSymbol?.Update();
                weaponSymbol?.Update();
                killTypeSymbol.Update();
                killedCreatureSymbols.ForEach(x => x.Update());
            }

            /// <summary>
            /// pos is the row's right edge; each symbol is drawn at its centre while pos.x walks
            /// left.
            /// </summary>
            public void Draw(float timeStacker, Vector2 pos)
            {
                Vector2 initPos = pos;
                pos.x -= 8.5f;
                pos.y -= 0.5f;

                // 1 while displayTime - timeStacker >= 0, then linear down to 0 at -20;
                // displayTime -5 with timeStacker 0.5 gives 1 - 5.5/20 = 0.725.
                float fade = 1 - Mathf.Min(0, displayTime - timeStacker) / -ROW_FADE_TIME;
                float width = 0f;

                // The newest victim is drawn rightmost and the list is walked backwards; the
                // constructor guarantees at least one entry.
                var prevCreature = killedCreatureSymbols[killedCreatureSymbols.Count - 1];
                pos.x -= prevCreature.graphWidth / 2f;
                width += prevCreature.graphWidth;
                prevCreature.myColor.a = fade;
                prevCreature.Draw(timeStacker, pos);

                for (int i = killedCreatureSymbols.Count - 2; i >= 0; i--)
                {
                    var currCreature = killedCreatureSymbols[i];


                    // Icons that CollapseCreatureSymbols pairs are stacked 5 units apart instead
                    // of being spaced out.
                    if (Menu.PlayerResultBox.CollapseCreatureSymbols(prevCreature.iconData, currCreature.iconData))
                    {
                        pos.x -= 5f;
                        width += 5f;
                    }
                    else
                    {
                        // Half of each width plus an 8-unit gap; widths 20 and 30 give a shift of
                        // 33.
                        float shift = (prevCreature.graphWidth + currCreature.graphWidth) / 2f + 8f;
                        pos.x -= shift;
                        width += shift;
                    }
                    prevCreature = currCreature;
                    prevCreature.myColor.a = fade;
                    prevCreature.Draw(timeStacker, pos);
                }

                // Steps past the left half of the last victim so the next symbol is measured from
                // that icon's left edge.
                pos.x -= prevCreature.graphWidth / 2f;

                pos.x -= killTypeSymbol.graphWidth / 2f + 8f;
                width += killTypeSymbol.graphWidth + 8f;
                killTypeSymbol.myColor.a = fade;
                killTypeSymbol.Draw(timeStacker, pos);

                pos.x -= killTypeSymbol.graphWidth / 2f;

                if (weaponSymbol != null)
                {
                    pos.x -= weaponSymbol.graphWidth / 2f + 8f;
                    width += weaponSymbol.graphWidth + 8f;
                    weaponSymbol.myColor.a = fade;
                    weaponSymbol.Draw(timeStacker, pos);
                    pos.x -= weaponSymbol.graphWidth / 2f;
                }

                if (killerCreatureSymbol != null)
                {
                    pos.x -= killerCreatureSymbol.graphWidth / 2f + 8f;
                    width += killerCreatureSymbol.graphWidth + 8f;
                    killerCreatureSymbol.myColor.a = fade;
                    killerCreatureSymbol.Draw(timeStacker, pos);
                }

                // With anchorX 1 the bar extends left from the row origin. It is 8 units wider
                // than the icons on each side, as tall as the 26-unit row spacing, and at most 75%
                // opaque.
                bgSprite.x = initPos.x;
                bgSprite.y = initPos.y;
                bgSprite.width = width + 16f;
                bgSprite.height = 26f;
                bgSprite.anchorX = 1f;
                bgSprite.color = new Color(0, 0, 0, fade * 0.75f);
            }

            /// <summary>
            /// Detaches every sprite this row added to the shared container; KillFeed calls it just
            /// before dropping the row.
            /// </summary>
            public void RemoveSprites()
            {
                killerCreatureSymbol?.RemoveSprites();
                weaponSymbol?.RemoveSprites();
                killTypeSymbol.RemoveSprites();
                killedCreatureSymbols.ForEach(x => x.RemoveSprites());
                bgSprite.RemoveFromContainer();
            }

            /// <summary>
            /// Matches only the same killer and weapon objects and the same kill type; a null
            /// killer or weapon matches null.
            /// </summary>
            public bool IsPartOfKill(KillFeedEntry entry)
            {
                return killerCreature == entry.sender && weapon == entry.weapon && killType == entry.killType;
            }

            /// <summary>
            /// Appended last, so the new victim is drawn rightmost.
            /// </summary>
            public void AppendKilled(Creature killedCreature)
            {
                var killedCreatureSymbolData = CreatureSymbol.SymbolDataFromCreature(killedCreature.abstractCreature);
                CreatureSymbol killedCreatureSymbol = new CreatureSymbol(killedCreatureSymbolData, container);
                killedCreatureSymbol.myColor = killedCreature.ShortCutColor();
                killedCreatureSymbol.Show(true);
                killedCreatureSymbols.Add(killedCreatureSymbol);
            }
        }
    }
}
