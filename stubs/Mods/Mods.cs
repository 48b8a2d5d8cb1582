// Stand-ins for three other stickfight mods, not the mods themselves: each plugin holds only the type
// and member that stickfight.killfeed looks up through its GUID, answering from what it is given.
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace PaintCan
{
    [BepInPlugin("stickfight.paintcan", "PaintCan", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }

    public static class PaintCanApi
    {
        /// <summary>Each player's chosen pattern, by player id.</summary>
        public static readonly Dictionary<int, string> Patterns = new Dictionary<int, string>();

        /// <summary>The text material in the player's pattern, or null for a player without one.</summary>
        public static Material PatternedText(Controller player, Material font) =>
            Patterns.TryGetValue(player.playerID, out var pattern) ? new Material(font) { name = pattern } : null;
    }
}

namespace EnhancedBots
{
    [BepInPlugin("stickfight.enhancedbots", "Enhanced Bots", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }

    public static class Stalemate
    {
        /// <summary>Bots that gave up a duel that neither could win.</summary>
        public static readonly HashSet<Controller> Conceding = new HashSet<Controller>();

        public static bool Conceded(Controller bot) => bot.isAI && Conceding.Contains(bot);
    }
}

namespace WeaponFramework
{
    [BepInPlugin("stickfight.weaponframework", "Weapon Framework", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }

    public class WeaponInfo
    {
        public string Name { get; set; }
    }

    public static class WeaponRegistry
    {
        /// <summary>Every weapon, the game's and modded ones, by registry index.</summary>
        public static readonly List<WeaponInfo> Weapons = new List<WeaponInfo>();

        public static WeaponInfo GetByIndex(int index) => index >= 0 && index < Weapons.Count ? Weapons[index] : null;
    }
}
