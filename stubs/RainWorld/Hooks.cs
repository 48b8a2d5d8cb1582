// Stand-in for the On. and IL. classes that MonoMod's HookGen makes from the game, not HookGen's own
// output: one orig/hook delegate pair and one event for each method the plugin hooks.
using HarmonyLib;
using MonoMod.Cil;
using MonoMod.RuntimeDetour.HookGen;

namespace On
{
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public static event hook_OnModsInit OnModsInit
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::RainWorld), "OnModsInit"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::RainWorld), "OnModsInit"), value);
        }
    }
}

namespace On
{
    public static class RainWorldGame
    {
        public delegate void orig_ctor(global::RainWorldGame self, global::ProcessManager manager);
        public delegate void hook_ctor(orig_ctor orig, global::RainWorldGame self, global::ProcessManager manager);
        public static event hook_ctor ctor
        {
            add => HookEndpointManager.Add(AccessTools.Constructor(typeof(global::RainWorldGame), new[] { typeof(global::ProcessManager) }), value);
            remove => HookEndpointManager.Remove(AccessTools.Constructor(typeof(global::RainWorldGame), new[] { typeof(global::ProcessManager) }), value);
        }
    }
}

namespace On.HUD
{
    public static class HUD
    {
        public delegate void orig_InitSinglePlayerHud(global::HUD.HUD self, global::RoomCamera cam);
        public delegate void hook_InitSinglePlayerHud(orig_InitSinglePlayerHud orig, global::HUD.HUD self, global::RoomCamera cam);
        public static event hook_InitSinglePlayerHud InitSinglePlayerHud
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::HUD.HUD), "InitSinglePlayerHud"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::HUD.HUD), "InitSinglePlayerHud"), value);
        }

        public delegate void orig_InitMultiplayerHud(global::HUD.HUD self, global::ArenaGameSession session);
        public delegate void hook_InitMultiplayerHud(orig_InitMultiplayerHud orig, global::HUD.HUD self, global::ArenaGameSession session);
        public static event hook_InitMultiplayerHud InitMultiplayerHud
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::HUD.HUD), "InitMultiplayerHud"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::HUD.HUD), "InitMultiplayerHud"), value);
        }
    }
}

namespace On
{
    public static class Weapon
    {
        public delegate void orig_HitAnotherThrownWeapon(global::Weapon self, global::Weapon obj);
        public delegate void hook_HitAnotherThrownWeapon(orig_HitAnotherThrownWeapon orig, global::Weapon self, global::Weapon obj);
        public static event hook_HitAnotherThrownWeapon HitAnotherThrownWeapon
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::Weapon), "HitAnotherThrownWeapon"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::Weapon), "HitAnotherThrownWeapon"), value);
        }
    }
}

namespace On
{
    public static class Spear
    {
        public delegate bool orig_HitSomething(global::Spear self, global::SharedPhysics.CollisionResult result, bool eu);
        public delegate bool hook_HitSomething(orig_HitSomething orig, global::Spear self, global::SharedPhysics.CollisionResult result, bool eu);
        public static event hook_HitSomething HitSomething
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::Spear), "HitSomething"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::Spear), "HitSomething"), value);
        }
    }
}

namespace On
{
    public static class Player
    {
        public delegate void orig_Collide(global::Player self, global::PhysicalObject otherObject, int myChunk, int otherChunk);
        public delegate void hook_Collide(orig_Collide orig, global::Player self, global::PhysicalObject otherObject, int myChunk, int otherChunk);
        public static event hook_Collide Collide
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::Player), "Collide"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::Player), "Collide"), value);
        }
    }
}

namespace On
{
    public static class Lizard
    {
        public delegate void orig_Bite(global::Lizard self, global::BodyChunk chunk);
        public delegate void hook_Bite(orig_Bite orig, global::Lizard self, global::BodyChunk chunk);
        public static event hook_Bite Bite
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::Lizard), "Bite"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::Lizard), "Bite"), value);
        }
    }
}

namespace On
{
    public static class Centipede
    {
        public delegate void orig_Shock(global::Centipede self, global::PhysicalObject shockObj);
        public delegate void hook_Shock(orig_Shock orig, global::Centipede self, global::PhysicalObject shockObj);
        public static event hook_Shock Shock
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::Centipede), "Shock"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::Centipede), "Shock"), value);
        }
    }
}

namespace On.MoreSlugcats
{
    public static class ElectricSpear
    {
        public delegate void orig_Electrocute(global::MoreSlugcats.ElectricSpear self, global::PhysicalObject shockObj);
        public delegate void hook_Electrocute(orig_Electrocute orig, global::MoreSlugcats.ElectricSpear self, global::PhysicalObject shockObj);
        public static event hook_Electrocute Electrocute
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::MoreSlugcats.ElectricSpear), "Electrocute"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::MoreSlugcats.ElectricSpear), "Electrocute"), value);
        }
    }
}

namespace On
{
    public static class AbstractCreature
    {
        public delegate void orig_IsEnteringDen(global::AbstractCreature self, global::WorldCoordinate den);
        public delegate void hook_IsEnteringDen(orig_IsEnteringDen orig, global::AbstractCreature self, global::WorldCoordinate den);
        public static event hook_IsEnteringDen IsEnteringDen
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::AbstractCreature), "IsEnteringDen"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::AbstractCreature), "IsEnteringDen"), value);
        }
    }
}

namespace On
{
    public static class ExplosiveSpear
    {
        public delegate void orig_Explode(global::ExplosiveSpear self);
        public delegate void hook_Explode(orig_Explode orig, global::ExplosiveSpear self);
        public static event hook_Explode Explode
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::ExplosiveSpear), "Explode"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::ExplosiveSpear), "Explode"), value);
        }
    }
}

namespace On
{
    public static class Vulture
    {
        public delegate void orig_AccessSkyGate(global::Vulture self, global::WorldCoordinate start, global::WorldCoordinate dest);
        public delegate void hook_AccessSkyGate(orig_AccessSkyGate orig, global::Vulture self, global::WorldCoordinate start, global::WorldCoordinate dest);
        public static event hook_AccessSkyGate AccessSkyGate
        {
            add => HookEndpointManager.Add(AccessTools.Method(typeof(global::Vulture), "AccessSkyGate"), value);
            remove => HookEndpointManager.Remove(AccessTools.Method(typeof(global::Vulture), "AccessSkyGate"), value);
        }
    }
}

namespace On
{
    public static class Creature
    {
        /// <summary>
        /// Only the orig/hook delegate pair for Die is declared here, with no Die event to attach a
        /// hook through, unlike HookGen's On.Creature, which also exposes an event for
        /// Creature.Die.
        /// </summary>
        public delegate void orig_Die(global::Creature self);
        public delegate void hook_Die(orig_Die orig, global::Creature self);
    }
}

namespace IL
{
    public static class Player
    {
        public static event ILContext.Manipulator GrabUpdate
        {
            add => HookEndpointManager.Modify(AccessTools.Method(typeof(global::Player), "GrabUpdate"), value);
            remove => HookEndpointManager.Unmodify(AccessTools.Method(typeof(global::Player), "GrabUpdate"), value);
        }

        public static event ILContext.Manipulator ClassMechanicsSaint
        {
            add => HookEndpointManager.Modify(AccessTools.Method(typeof(global::Player), "ClassMechanicsSaint"), value);
            remove => HookEndpointManager.Unmodify(AccessTools.Method(typeof(global::Player), "ClassMechanicsSaint"), value);
        }

        public static event ILContext.Manipulator TerrainImpact
        {
            add => HookEndpointManager.Modify(AccessTools.Method(typeof(global::Player), "TerrainImpact"), value);
            remove => HookEndpointManager.Unmodify(AccessTools.Method(typeof(global::Player), "TerrainImpact"), value);
        }
    }
}

namespace IL
{
    public static class ElectricDeath
    {
        public static event ILContext.Manipulator Update
        {
            add => HookEndpointManager.Modify(AccessTools.Method(typeof(global::ElectricDeath), "Update"), value);
            remove => HookEndpointManager.Unmodify(AccessTools.Method(typeof(global::ElectricDeath), "Update"), value);
        }
    }
}

namespace IL
{
    public static class UnderwaterShock
    {
        public static event ILContext.Manipulator Update
        {
            add => HookEndpointManager.Modify(AccessTools.Method(typeof(global::UnderwaterShock), "Update"), value);
            remove => HookEndpointManager.Unmodify(AccessTools.Method(typeof(global::UnderwaterShock), "Update"), value);
        }
    }
}

namespace IL
{
    public static class Creature
    {
        public static event ILContext.Manipulator Update
        {
            add => HookEndpointManager.Modify(AccessTools.Method(typeof(global::Creature), "Update"), value);
            remove => HookEndpointManager.Unmodify(AccessTools.Method(typeof(global::Creature), "Update"), value);
        }
    }
}

namespace IL
{
    public static class Explosion
    {
        public static event ILContext.Manipulator Update
        {
            add => HookEndpointManager.Modify(AccessTools.Method(typeof(global::Explosion), "Update"), value);
            remove => HookEndpointManager.Unmodify(AccessTools.Method(typeof(global::Explosion), "Update"), value);
        }
    }
}
