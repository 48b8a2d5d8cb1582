using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace SFQoL
{
	internal static class QolConfig
	{
		public static ConfigEntry<bool> Enabled(ConfigFile config, string section, string description) =>
			config.Bind(section, "Enabled", true, description);

		/// <summary>
		/// BepInEx keeps OrphanedEntries non-public, so it is reached by reflection; a null result
		/// turns every helper below into a no-op.
		/// </summary>
		private static Dictionary<ConfigDefinition, string> Orphans(ConfigFile config) =>
			Traverse.Create(config).Property("OrphanedEntries").GetValue<Dictionary<ConfigDefinition, string>>();

		/// <summary>
		/// Whatever the config file holds for a name no mod has bound, or null if there is none.
		/// </summary>
		public static string Old(ConfigFile config, string section, string key)
		{
			var orphans = Orphans(config);
			return orphans != null && orphans.TryGetValue(new ConfigDefinition(section, key), out var value) ? value : null;
		}

		/// <summary>
		/// Sets the value kept in the file for a name no mod has bound.
		/// </summary>
		public static void SetOld(ConfigFile config, string section, string key, string value)
		{
			var orphans = Orphans(config);
			if (orphans != null) orphans[new ConfigDefinition(section, key)] = value;
		}

		/// <summary>Drops every orphan and saves.</summary>
		public static void DropOld(ConfigFile config)
		{
			var orphans = Orphans(config);
			// Nothing to drop means no save, so the file is not rewritten on every start.
			if (orphans == null || orphans.Count == 0) return;
			orphans.Clear();
			config.Save();
		}

		/// <summary>
		/// Drops the orphans whose section is not in <paramref name="keep"/>, and saves if any went.
		/// </summary>
		public static void DropOld(ConfigFile config, params string[] keep)
		{
			var orphans = Orphans(config);
			if (orphans == null || orphans.Count == 0) return;

			// Keys are gathered first because the dictionary cannot be changed while it is being
			// enumerated.
			var drop = new List<ConfigDefinition>();
			foreach (var def in orphans.Keys)
				if (System.Array.IndexOf(keep, def.Section) < 0) drop.Add(def);
			// When every orphan's section is kept, the file is left untouched.
			if (drop.Count == 0) return;

			foreach (var d in drop) orphans.Remove(d);
			config.Save();
		}
	}
}
