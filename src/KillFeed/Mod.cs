/*
 * Records creature deaths as kill-feed entries and keeps them in a shared queue. Initialize
 * installs On hooks around damaging calls and IL edits inside several update methods. Many of
 * these bracket the damage with PreViolenceCheck and PostViolenceCheck, which compare the victim's
 * dead flag before and after through the single static storedCreatureWasDead, so each Pre call has
 * to be followed by the Post call for the same creature. Some edits placed just before a Die call
 * instead check that the creature is still alive and report it directly. TryAddKillFeedEntry
 * applies the room and player filters from Options before AddKillFeedEntry enqueues into
 * killHistory, which is cleared for each new RainWorldGame and fed to a KillFeed part added to
 * single-player and multiplayer HUDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using BepInEx;
using HUD;
using Menu.Remix;
using Menu.Remix.MixedUI;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using Mono.Cecil.Cil;
using MoreSlugcats;
using UnityEngine;

namespace KillFeed
{
    internal static class Mod
    {
        /// <summary>
        /// Never assigned in this class, but Initialize and every IL edit log through it, so it has
        /// to be set before Initialize runs.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Logger;
        /// <summary>
        /// Set on the first Initialize call so that later calls return before any hook is added a
        /// second time; a duplicate hook would report every death twice.
        /// </summary>
        private static bool initialized;
        /// <summary>
        /// Kills in the order they were detected; AddKillFeedEntry appends at the tail and
        /// RainWorldGame_ctor_HK empties it.
        /// </summary>
        public static Queue<KillFeedEntry> killHistory = new Queue<KillFeedEntry>();

        public static void Initialize(On.RainWorld.orig_OnModsInit orig, RainWorld self)
        {
            // The game's own mod initialisation runs on every call, including repeat calls that
            // return early below.
            orig(self);
            if (initialized)
            {
                return;
            }

            // Do Init
            initialized = true;

            Futile.atlasManager.LoadAtlas("atlases/killcons");

            Logger.LogInfo("Hooking to game state changes events..");
            // Each new game clears the kill history, so entries from a previous session do not
            // carry over.
            On.RainWorldGame.ctor += RainWorldGame_ctor_HK;
            On.HUD.HUD.InitSinglePlayerHud += HUD_InitSinglePlayerHud_HK;
            On.HUD.HUD.InitMultiplayerHud += HUD_InitMultiplayerHud_HK;

            Logger.LogInfo("Hooking to violent actions..");
            // Unlike the hooks after it, this one reports nothing; it only reassigns which
            // creature owns each of two colliding thrown weapons.
            On.Weapon.HitAnotherThrownWeapon += Weapon_HitAnotherThrownWeapon_HK;
            On.Spear.HitSomething += Spear_HitSomething_HK; // Spear Impaling
            On.Player.Collide += Player_Collide_HK; // Player Bashing Creatures
            On.Lizard.Bite += Lizard_Bite_HK; // Lizard Biting
            IL.Player.GrabUpdate += Player_GrabUpdate_MB; // Player Gnawing
            IL.Player.ClassMechanicsSaint += Player_ClassMechanicsSaint_MB; // Red Ascend
            On.Centipede.Shock += Centipede_Shock_HK; // Centipede Shocks
            On.MoreSlugcats.ElectricSpear.Electrocute += ElectricSpear_Electrocute_HK; // Electric Spear
            IL.ElectricDeath.Update += ElectricDeath_Update_MB; // Disconnected 4-Way Socket
            IL.UnderwaterShock.Update += UnderwaterShock_Update_MB; // Underwater Shock
            On.AbstractCreature.IsEnteringDen += AbstractCreature_IsEnteringDen_HK; // Stealing Kill from Vulture Den
            On.ExplosiveSpear.Explode += ExplosiveSpear_Explode_HK; // Explosive Spear
            On.Vulture.AccessSkyGate += Vulture_AccessSkyGate_HK;
            IL.Player.TerrainImpact += Player_TerrainImpact_MB; // Impact Hazard Checker
            IL.Creature.Update += Creature_Update_MB; // Fluid Hazard Checker
            IL.Explosion.Update += Explosion_Update_MB; // Explosion Checker

            Logger.LogInfo("Ready to track kills!");

            // Makes Options.instance the settings page for this mod's GUID; the Options values are
            // read in TryAddKillFeedEntry on every reported death.
            MachineConnector.SetRegisteredOI(KillFeedPlugin.GUID, Options.instance); // Registering the options interface
        }

        /// <summary>
        /// Logs the declaring type and signature of every frame on the current call stack, then
        /// runs the original Die.
        /// </summary>
        private static void Creature_Die_HK(On.Creature.orig_Die orig, Creature self)
        {
            var currentTrace = new System.Diagnostics.StackTrace(true);
            for (int i = 0; i < currentTrace.FrameCount; i++)
            {
                var frame = currentTrace.GetFrame(i);
                Logger.LogInfo($"{frame.GetMethod().DeclaringType} - {frame.GetMethod()}");
            }

            orig(self);
        }

        private static void RainWorldGame_ctor_HK(On.RainWorldGame.orig_ctor orig, RainWorldGame self, ProcessManager manager)
        {
            orig(self, manager);

            // Runs after the original constructor, so the queue is empty once the new game exists.
            killHistory.Clear();
        }

        private static void HUD_InitSinglePlayerHud_HK(On.HUD.HUD.orig_InitSinglePlayerHud orig, HUD.HUD self, RoomCamera cam)
        {
            orig(self, cam);
            // Added after the vanilla HUD parts have been built and drawn into the second
            // container, fContainers[1]; the multiplayer hook below does the same for arena HUDs.
            self.AddPart(new KillFeed(self, self.fContainers[1]));
        }

        private static void HUD_InitMultiplayerHud_HK(On.HUD.HUD.orig_InitMultiplayerHud orig, HUD.HUD self, ArenaGameSession session)
        {
            orig(self, session);
            self.AddPart(new KillFeed(self, self.fContainers[1]));
        }

        /// <summary>
        /// Single shared slot holding the victim's dead state captured by the most recent
        /// PreViolenceCheck; a Pre call made between another pair's Pre and Post replaces it.
        /// </summary>
        public static bool storedCreatureWasDead = false;

        private static void PreViolenceCheck(Creature receiver)
        {
            // A null receiver counts as already dead, so a later PostViolenceCheck for the same
            // null receiver sees true before and after and reports nothing.
            storedCreatureWasDead = receiver?.dead ?? true;
        }

        private static void PostViolenceCheck(Creature receiver, KillType killType, Creature sender = null, PhysicalObject weapon = null)
        {
            bool currentlyDead = receiver?.dead ?? true;
            // A kill is reported only on a live-to-dead change: stored false and now true adds an
            // entry, while a creature that was already dead, or that survived, gives none.
            if (!storedCreatureWasDead && currentlyDead)
                TryAddKillFeedEntry(receiver, killType, sender, weapon);
        }

        private static void TryAddKillFeedEntry(Creature receiver, KillType killType, Creature sender = null, PhysicalObject weapon = null)
        {
            // When only the visible room is tracked, both victim and killer must be in the room
            // shown by the first camera.
            if (!Options.trackAllLoaded.Value)
            {
                // Assumes the current main loop is a RainWorldGame; any other loop makes the cast
                // yield null and the cameras access throw.
                Room currentRoom = (RWCustom.Custom.rainWorld.processManager.currentMainLoop as RainWorldGame).cameras[0].room;
                // A null sender passes this test; only a sender in another room blocks the entry.
                if (receiver.room != currentRoom || (sender != null && sender.room != currentRoom))
                {
                    return;
                }
            }

            // With no explicit killer, the creature named in the victim's kill tag is used if it
            // is realized; otherwise sender stays null.
            sender = sender ?? receiver.killTag?.realizedCreature;
            // Example: a lizard killing the player passes when trackPlayerReceive is on; two
            // non-players pass only with trackCreatureToCreature; a player killing a lizard needs
            // trackPlayerSend.
            if ((Options.trackPlayerReceive.Value && receiver is Player) || (Options.trackPlayerSend.Value && sender is Player) || (Options.trackCreatureToCreature.Value && !(receiver is Player) && !(sender is Player)))
            {
                AddKillFeedEntry(receiver, killType, sender, weapon);
            }
        }

        private static void AddKillFeedEntry(Creature receiver, KillType killType, Creature sender = null, PhysicalObject weapon = null)
        {
            Debug.Log("Adding a kill entry");

            // Stored as a value-type entry holding references to the live creatures and weapon.
            killHistory.Enqueue(new KillFeedEntry()
            {
                receiver = receiver,
                sender = sender,
                weapon = weapon,
                killType = killType
            });
        }

        private static void Weapon_HitAnotherThrownWeapon_HK(On.Weapon.orig_HitAnotherThrownWeapon orig, Weapon self, Weapon obj)
        {
            // Example: self thrown from (10, 5) and obj from (3, 8) swap owners, since 10 > 3,
            // even though 5 < 8.
            if (self.thrownPos.x > obj.thrownPos.x || self.thrownPos.y > obj.thrownPos.y)
            {
                var currentThrownBy = self.thrownBy;
                var objThrownBy = obj.thrownBy;
                // Each weapon takes the other's thrower, but keeps its own when the other has
                // none.
                self.thrownBy = objThrownBy ?? self.thrownBy;
                obj.thrownBy = currentThrownBy ?? obj.thrownBy;
            }
            // The original collision then runs with the swapped owners.
            orig.Invoke(self, obj);
        }

        private static bool Spear_HitSomething_HK(On.Spear.orig_HitSomething orig, Spear self, SharedPhysics.CollisionResult result, bool eu)
        {
            // Hitting a non-creature gives null here, which PreViolenceCheck stores as dead, so no
            // entry follows.
            Creature receiver = result.obj as Creature;
            PreViolenceCheck(receiver);
            bool hitSomething = orig(self, result, eu);
            // The thrower is the killer and the spear itself is recorded as the weapon.
            PostViolenceCheck(receiver, KillType.Stabbed, self.thrownBy, self);
            return hitSomething;
        }

        private static void Player_Collide_HK(On.Player.orig_Collide orig, Player self, PhysicalObject otherObject, int myChunk, int otherChunk)
        {
            // A collision with a non-creature object becomes null and reports nothing.
            Creature creature = otherObject as Creature;
            PreViolenceCheck(creature);
            orig.Invoke(self, otherObject, myChunk, otherChunk);
            // The colliding player is passed as the killer; no weapon is recorded.
            PostViolenceCheck(creature, KillType.Bashed, self);
        }

        private static void Explosion_Update_MB(ILContext il)
        {
            // Count is read before Add, so it is exactly the index of the local appended next.
            var creatureVariableIndex = il.Body.Variables.Count;
            var creatureVariableDefinition = new VariableDefinition(il.Module.ImportReference(typeof(Creature)));
            il.Body.Variables.Add(creatureVariableDefinition);

            ILCursor c = new ILCursor(il);

            // Pre-explosion code
            try
            {
                // Finds the loop step that fetches an object from the room's physicalObjects
                // through locals 2 and 3, casts it to Creature, and compares it with null.
                c.GotoNext(
                     x => x.MatchLdarg(0),
                     x => x.MatchLdfld<UpdatableAndDeletable>("room"),
                     x => x.MatchLdfld<Room>("physicalObjects"),
                     x => x.MatchLdloc(2),
                     x => x.MatchLdelemRef(),
                     x => x.MatchLdloc(3),
                     x => x.Match(OpCodes.Callvirt),
                     x => x.MatchIsinst<Creature>(),
                     x => x.MatchLdnull()
                );
                try
                {
                    // Eight instructions on, the cursor sits after isinst and before ldnull, with
                    // the cast creature (or null) on the stack.
                    c.Index += 8;
                    // The value is stored to the new local, loaded again for PreViolenceCheck, and
                    // loaded a third time so the original null comparison still finds it on the
                    // stack.
                    c.Emit(OpCodes.Stloc, creatureVariableIndex);
                    c.Emit(OpCodes.Ldloc, creatureVariableIndex);
                    c.EmitDelegate<Action<Creature>>(PreViolenceCheck);
                    c.Emit(OpCodes.Ldloc, creatureVariableIndex);
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Pre-Explosion Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Pre-Explosion Violence!");
                Logger.LogError(e);
            }

            // Post-explosion code
            try
            {
                // Matches the end of the stun argument calculation and the Violence call it feeds,
                // searching past the pre-explosion edit.
                c.GotoNext(
                     x => x.MatchConvR4(),
                     x => x.MatchDiv(),
                     x => x.MatchLdloc(4),
                     x => x.MatchLdarg(0),
                     x => x.MatchLdfld<Explosion>("stun"),
                     x => x.MatchMul(),
                     x => x.MatchCallvirt<Creature>("Violence")
                );
                try
                {
                    // Seven instructions on is just after Violence returns, where the damage has
                    // already been applied.
                    c.Index += 7;
                    c.Emit(OpCodes.Ldarg_0);
                    c.Emit(OpCodes.Ldloc, creatureVariableIndex);
                    // The explosion's kill-tag holder is the killer and its source object the
                    // weapon; the creature comes from the local filled by the pre-explosion edit.
                    c.EmitDelegate<Action<Explosion, Creature>>((Explosion explosion, Creature creature) => PostViolenceCheck(creature, KillType.Exploded, explosion.killTagHolder, explosion.sourceObject));
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Post-Explosion Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Post-Explosion Violence!");
                Logger.LogError(e);
            }
        }

        private static void Lizard_Bite_HK(On.Lizard.orig_Bite orig, Lizard self, BodyChunk chunk)
        {
            // A null chunk or a chunk owned by a non-creature yields null and no entry.
            Creature creature = chunk?.owner as Creature;
            PreViolenceCheck(creature);
            orig.Invoke(self, chunk);
            // The biting lizard is the killer.
            PostViolenceCheck(creature, KillType.Bitten, self);
        }

        private static void Player_GrabUpdate_MB(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            // Pre-gnaw Check
            var creatureVarIndex = 0;
            try
            {
                // The out-match records which local holds the gnawed creature, so both emits below
                // load the same variable the game uses.
                c.GotoNext(
                     x => x.MatchLdloc(out creatureVarIndex),
                     x => x.MatchLdarg(0),
                     x => x.MatchCall<Creature>("get_abstractCreature"),
                     x => x.MatchCallvirt<Creature>("SetKillTag")
                );
                try
                {
                    // The cursor is still before the matched ldloc, so the check runs before
                    // SetKillTag and before any damage.
                    c.Emit(OpCodes.Ldloc, creatureVarIndex);
                    c.EmitDelegate<Action<Creature>>(PreViolenceCheck);
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Pre-Gnaw Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Pre-Gnaw Violence!");
                Logger.LogError(e);
            }

            // Post-gnaw Check
            try
            {
                c.GotoNext(
                     x => x.MatchCallvirt<Creature>("Violence")
                );
                try
                {
                    // Step past the first Violence call after the pre-gnaw point so the creature's
                    // dead flag reflects the bite.
                    c.Index += 1;
                    c.Emit(OpCodes.Ldarg, 0);
                    c.Emit(OpCodes.Ldloc, creatureVarIndex);
                    // The gnawing player (argument 0) is the killer, with no weapon.
                    c.EmitDelegate<Action<Player, Creature>>((Player player, Creature creature) => PostViolenceCheck(creature, KillType.Bitten, player));
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Post-Gnaw Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Post-Gnaw Violence!");
                Logger.LogError(e);
            }
        }

        private static void Player_ClassMechanicsSaint_MB(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            // Pre-ascend Check
            var creatureVarIndex = 0;
            try
            {
                // Captures the local being cast to Creature for the Die call, which is the
                // creature killed by the ascension.
                c.GotoNext(
                     x => x.MatchLdloc(out creatureVarIndex),
                     x => x.MatchIsinst<Creature>(),
                     x => x.MatchCallvirt<Creature>("Die")
                );
                try
                {
                    // One step puts the cursor after the original load; the extra load is consumed
                    // by PreViolenceCheck, leaving the original value in place for isinst.
                    c.Index += 1;
                    c.Emit(OpCodes.Ldloc, creatureVarIndex);
                    c.EmitDelegate<Action<Creature>>(PreViolenceCheck);
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Pre-Ascend Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Pre-Ascend Violence!");
                Logger.LogError(e);
            }

            // Post-ascend Check
            try
            {
                // Finds the Die call that follows the pre-ascend insertion, the one just matched
                // above.
                c.GotoNext(
                     x => x.MatchCallvirt<Creature>("Die")
                );
                try
                {
                    c.Index += 1;
                    c.Emit(OpCodes.Ldarg, 0);
                    c.Emit(OpCodes.Ldloc, creatureVarIndex);
                    // Recorded as an explosion, with the player running the mechanic as the
                    // killer.
                    c.EmitDelegate<Action<Player, Creature>>((Player player, Creature creature) => PostViolenceCheck(creature, KillType.Exploded, player));
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Post-Ascend Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Post-Ascend Violence!");
                Logger.LogError(e);
            }
        }

        private static void Centipede_Shock_HK(On.Centipede.orig_Shock orig, Centipede self, PhysicalObject shockObj)
        {
            // Shocking a non-creature object gives null and no entry.
            Creature creature = shockObj as Creature;
            PreViolenceCheck(creature);
            orig.Invoke(self, shockObj);
            // The shocking centipede is the killer.
            PostViolenceCheck(creature, KillType.Electrocuted, self);
        }

        private static void ElectricSpear_Electrocute_HK(On.MoreSlugcats.ElectricSpear.orig_Electrocute orig, ElectricSpear self, PhysicalObject shockObj)
        {
            Creature creature = shockObj as Creature;
            PreViolenceCheck(creature);
            orig.Invoke(self, shockObj);
            // The killer is whoever threw the electric spear, so it is null for a spear that was
            // never thrown; TryAddKillFeedEntry then falls back to the kill tag.
            PostViolenceCheck(creature, KillType.Electrocuted, self.thrownBy);
        }

        private static void ElectricDeath_Update_MB(ILContext il)
        {
            var creatureVariableIndex = il.Body.Variables.Count;
            var creatureVariableDefinition = new VariableDefinition(il.Module.ImportReference(typeof(Creature)));
            il.Body.Variables.Add(creatureVariableDefinition);

            ILCursor c = new ILCursor(il);

            // Pre-Root Access Cable Check
            try
            {
                // Same shape as the explosion match, but with the loop indices in locals 4 and 5.
                c.GotoNext(
                     x => x.MatchLdarg(0),
                     x => x.MatchLdfld<UpdatableAndDeletable>("room"),
                     x => x.MatchLdfld<Room>("physicalObjects"),
                     x => x.MatchLdloc(4),
                     x => x.MatchLdelemRef(),
                     x => x.MatchLdloc(5),
                     x => x.Match(OpCodes.Callvirt),
                     x => x.MatchIsinst<Creature>(),
                     x => x.MatchLdnull()
                );
                try
                {
                    // Same stack juggling as the explosion edit: store, check, reload, so the
                    // following null comparison still sees the creature.
                    c.Index += 8;
                    c.Emit(OpCodes.Stloc, creatureVariableIndex);
                    c.Emit(OpCodes.Ldloc, creatureVariableIndex);
                    c.EmitDelegate<Action<Creature>>(PreViolenceCheck);
                    c.Emit(OpCodes.Ldloc, creatureVariableIndex);
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Pre-ElectricDeath Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Pre-ElectricDeath Violence!");
                Logger.LogError(e);
            }

            // Post-Root Access Cable Check
            try
            {
                c.GotoNext(
                     x => x.MatchCallvirt<Creature>("Violence")
                );
                try
                {
                    c.Index += 1;
                    c.Emit(OpCodes.Ldloc, creatureVariableIndex);
                    // No killer is passed, so TryAddKillFeedEntry uses the victim's kill tag.
                    c.EmitDelegate<Action<Creature>>((Creature creature) => PostViolenceCheck(creature, KillType.Electrocuted));
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Post-ElectricDeath Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Post-ElectricDeath Violence!");
                Logger.LogError(e);
            }
        }

        private static void UnderwaterShock_Update_MB(ILContext il)
        {
            var creatureVariableIndex = il.Body.Variables.Count;
            var creatureVariableDefinition = new VariableDefinition(il.Module.ImportReference(typeof(Creature)));
            il.Body.Variables.Add(creatureVariableDefinition);

            ILCursor c = new ILCursor(il);

            // Pre-Underwater Shock Check
            try
            {
                // Matches loading room.abstractRoom.creatures at local 1, reading its
                // realizedCreature and comparing it with null.
                c.GotoNext(
                     x => x.MatchLdarg(0),
                     x => x.MatchLdfld<UpdatableAndDeletable>("room"),
                     x => x.MatchCallvirt<Room>("get_abstractRoom"),
                     x => x.MatchLdfld<AbstractRoom>("creatures"),
                     x => x.MatchLdloc(1),
                     x => x.Match(OpCodes.Callvirt),
                     x => x.MatchCallvirt<AbstractCreature>("get_realizedCreature"),
                     x => x.MatchLdnull()
                );
                try
                {
                    // Seven instructions on is after get_realizedCreature, with the realized
                    // creature (or null) on the stack.
                    c.Index += 7;
                    c.Emit(OpCodes.Stloc, creatureVariableIndex);
                    c.Emit(OpCodes.Ldloc, creatureVariableIndex);
                    c.EmitDelegate<Action<Creature>>(PreViolenceCheck);
                    c.Emit(OpCodes.Ldloc, creatureVariableIndex);
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Pre-UnderwaterShock Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Pre-UnderwaterShock Violence!");
                Logger.LogError(e);
            }

            // Post-Underwater Shock Check
            try
            {
                c.GotoNext(
                     x => x.MatchCallvirt<Creature>("Violence")
                );
                try
                {
                    c.Index += 1;
                    c.Emit(OpCodes.Ldarg_0);
                    c.Emit(OpCodes.Ldloc, creatureVariableIndex);
                    // The shock's kill-tag holder is passed as the killer.
                    c.EmitDelegate<Action<UnderwaterShock, Creature>>((UnderwaterShock waterShocker, Creature creature) => PostViolenceCheck(creature, KillType.Electrocuted, waterShocker.killTagHolder));
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Post-UnderwaterShock Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Post-UnderwaterShock Violence!");
                Logger.LogError(e);
            }
        }

        private static void Player_TerrainImpact_MB(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            try
            {
                // Finds the Die call on the player itself.
                c.GotoNext(
                     x => x.MatchLdarg(0),
                     x => x.MatchCallvirt<Creature>("Die")
                );
                try
                {
                    // The cursor sits before the original ldarg.0, so the inserted check runs
                    // while the player is still alive and before Die executes.
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<Action<Creature>>((Creature creature) =>
                    {
                        // Reports only a living player, so an impact on an already-dead body adds
                        // no entry; this path skips the Pre/Post flag entirely.
                        if (!creature.dead)
                        {
                            TryAddKillFeedEntry(creature, KillType.Bashed);
                        }
                    });
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Death Impact!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Death Impact!");
                Logger.LogError(e);
            }
        }

        private static void Creature_Update_MB(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            // Pre-violence hazard (Any and all liquids)
            try
            {
                // Matches the start of an argument list: this, a null source, and a nullable
                // Vector2 built from (0, 5).
                c.GotoNext(
                     x => x.MatchLdarg(0),
                     x => x.MatchLdnull(),
                     x => x.MatchLdcR4(0),
                     x => x.MatchLdcR4(5),
                     x => x.MatchNewobj<Vector2>(),
                     x => x.MatchNewobj<Vector2?>()
                );
                try
                {
                    // Captures this creature's dead state just before that hazard damage is
                    // applied.
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<Action<Creature>>(PreViolenceCheck);
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Pre-Fluid Hazard Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Pre-Fluid Hazard Violence!");
                Logger.LogError(e);
            }

            // Post-violence hazard (Any and all liquids)
            try
            {
                c.GotoNext(
                     x => x.MatchCallvirt<Creature>("Violence")
                );
                try
                {
                    // Checks right after the next Violence call, the one whose arguments begin at
                    // the match above.
                    c.Index += 1;
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<Action<Creature>>((Creature creature) => PostViolenceCheck(creature, KillType.Melted));
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Post-Fluid Hazard Violence!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Post-Fluid Hazard Violence!");
                Logger.LogError(e);
            }

            // Bleed Out
            try
            {
                // Anchors on the block that reads the creature's health state when it is not yet
                // dead, so the following Die search starts in the bleeding section.
                c.GotoNext(
                     x => x.MatchCall<Creature>("get_dead"),
                     x => x.Match(OpCodes.Brtrue_S),
                     x => x.MatchLdarg(0),
                     x => x.MatchCall<Creature>("get_State"),
                     x => x.MatchIsinst<HealthState>(),
                     x => x.Match(OpCodes.Brfalse_S),
                     x => x.MatchLdarg(0),
                     x => x.MatchCall<Creature>("get_State"),
                     x => x.MatchIsinst<HealthState>(),
                     x => x.MatchCallvirt<HealthState>("get_health")
                );
                c.GotoNext( // This is in case we encounter a creature that COULD die without ending up in this section of IL, such as Drills
                     x => x.MatchCallvirt<Creature>("Die")
                );
                try
                {
                    // Inserted immediately before the Die call, with this creature already on the
                    // stack for it; the extra load is consumed by the delegate and leaves that
                    // stack unchanged.
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<Action<Creature>>(creature =>
                    {
                        if (!creature.dead) // Checking the bottom line of this method, it's possible to die without it being counting as bleeding out. Since we already count bleeding out when lacking KillTag, we can just not count it twice!
                        {
                            TryAddKillFeedEntry(creature, KillType.Bleed);
                        }
                    });
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Bleed Out!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Bleed Out!");
                Logger.LogError(e);
            }

            // Death Fall
            try
            {
                // Anchors on comparing the first body chunk's y position with local 0, the
                // out-of-bounds fall check.
                c.GotoNext(
                     x => x.MatchLdarg(0),
                     x => x.MatchCall<PhysicalObject>("get_bodyChunks"),
                     x => x.MatchLdcI4(0),
                     x => x.MatchLdelemRef(),
                     x => x.MatchLdflda<BodyChunk>("pos"),
                     x => x.MatchLdfld<Vector2>("y"),
                     x => x.MatchLdloc(0),
                     x => x.Match(OpCodes.Bge_Un)
                );
                // The report is inserted before the CoopAvailable check that follows the fall
                // test.
                c.GotoNext(
                     x => x.MatchLdsfld<ModManager>("CoopAvailable"),
                     x => x.Match(OpCodes.Brfalse_S),
                     x => x.MatchLdarg(0),
                     x => x.MatchCall<Creature>("get_State")
                );
                try
                {
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<Action<Creature>>(creature =>
                    {
                        // Only a still-living creature is reported as a fall, so a body that drops
                        // out of the room is not recorded twice.
                        if (!creature.dead)
                        {
                            TryAddKillFeedEntry(creature, KillType.Fell);
                        }
                    });
                }
                catch (Exception)
                {
                    Logger.LogError("Failed to inject for Death Fall!");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not find match for Death Fall!");
                Logger.LogError(e);
            }
        }

        private static void AbstractCreature_IsEnteringDen_HK(On.AbstractCreature.orig_IsEnteringDen orig, AbstractCreature self, WorldCoordinate den)
        {
            // Keyed by creature, so a creature attached by several sticks is checked once.
            Dictionary<Creature, bool> graspedCreatureWasDead = new Dictionary<Creature, bool>();

            // Captures the dead state of every creature stuck to this one before it enters the
            // den.
            foreach (AbstractPhysicalObject.AbstractObjectStick stick in self.stuckObjects)
            {
                Creature stuckCreature = stick.B.realizedObject as Creature;

                if (stuckCreature != null)
                {
                    graspedCreatureWasDead[stuckCreature] = stuckCreature.dead;
                }
            }

            orig.Invoke(self, den);

            foreach (var graspedCreature in graspedCreatureWasDead)
            {
                Creature creature = graspedCreature.Key;
                // Only creatures that died while being taken in are considered; the rest are
                // skipped.
                if (!graspedCreature.Value && creature.dead) // If the creature wasn't dead before and is dead now!
                {
                    // Only players are reported here, with the creature entering the den as the
                    // killer.
                    if (Options.trackPlayerReceive.Value && creature is Player)
                    {
                        TryAddKillFeedEntry(creature, KillType.Stolen, self.realizedCreature);
                    }
                }
            }
        }

        private static void ExplosiveSpear_Explode_HK(On.ExplosiveSpear.orig_Explode orig, ExplosiveSpear self)
        {
            // A spear that is not stuck in a creature runs its explosion with no kill check here;
            // the explosion's own IL edit can still report it.
            Creature stuckInCreature = self.stuckInObject as Creature;
            if (stuckInCreature != null)
            {
                PreViolenceCheck(stuckInCreature);
            }
            orig.Invoke(self);
            if (stuckInCreature != null)
            {
                // The thrower is the killer and the spear the weapon.
                PostViolenceCheck(stuckInCreature, KillType.Exploded, self.thrownBy, self);
            }
        }

        private static void Vulture_AccessSkyGate_HK(On.Vulture.orig_AccessSkyGate orig, Vulture self, WorldCoordinate start, WorldCoordinate dest)
        {
            foreach (var grasp in self.grasps)
            {
                if (grasp?.grabbed is Creature creature && !creature.dead)
                {
                    // Every living creature held when the vulture leaves through the sky gate is
                    // reported as stolen; a body was reported when it died, and a grasp holding a
                    // non-creature is skipped, since TryAddKillFeedEntry needs a receiver.
                    TryAddKillFeedEntry(creature, KillType.Stolen, self);
                }
            }

            // The held creatures are reported before the original runs.
            orig.Invoke(self, start, dest);
        }

        /// <summary>
        /// One kill as queued: sender may be null when no killer was passed and the kill tag has no
        /// realized creature, and weapon is null for kills without an object.
        /// </summary>
        public struct KillFeedEntry
        {
            public Creature sender;
            public Creature receiver;
            public PhysicalObject weapon;
            public KillType killType;
        }
    }
}
