using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KillFeed
{
	[BepInPlugin(Guid, Name, Version)]
	public class Plugin : BaseUnityPlugin
	{
		public const string Guid = "stickfight.killfeed";
		public const string Name = "Kill Feed";
		public const string Version = "1.0.6";

		internal static ManualLogSource Log;

		internal static ConfigEntry<bool> Enabled;
		internal static ConfigEntry<bool> ModdedNames;

		private void Awake()
		{
			Log = Logger;

			Enabled = SFQoL.QolConfig.Enabled(Config, "Feed", "Short lines in the top-right corner saying who killed whom and how.");
			ModdedNames = Config.Bind("Feed", "ModdedWeaponNames", false, "With Weapon Framework: name every weapon by its real name (modded ones too) instead of the game weapon it's built on.");
			// Every orphan is dropped here, so keys this plugin no longer binds are cleared from
			// the file at each start.
			SFQoL.QolConfig.DropOld(Config);

			new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

			// A scene load mid-round means whatever is remembered is about the round that just ended.
			SceneManager.sceneLoaded += (scene, mode) =>
			{
				// Additive loads leave the round running, so only a Single load wipes what is
				// remembered.
				if (mode == LoadSceneMode.Single)
				{
					Tracker.Reset();
					RocketCredit.Reset();
				}
			};

			GameObject host = new GameObject("KillFeed");
			UnityEngine.Object.DontDestroyOnLoad(host);
			// The host survives scene loads and stays out of the hierarchy and scene saves.
			host.hideFlags = HideFlags.HideAndDontSave;
			host.AddComponent<Feed>();

			Logger.LogInfo(Name + " " + Version + " loaded.");
		}
	}

	/// <summary>
	/// The last hit a controller took.
	/// </summary>
	internal sealed class Hit
	{
		public Controller By;       // null: no controller dealt it
		public bool Environment;
		public bool Head;
		public string Weapon;       // the weapon's name, uppercase, THROWN, PUNCH, or null
		public bool Punch;
		public bool Rocket;
	}

	internal sealed class Pending
	{
		public Controller Victim;
		public Controller Killer;
		public Hit Last;
		public bool Fell;
	}

	/// <summary>
	/// Who hit whom, last. The damage hook remembers each controller's last hit, and a death looks up
	/// who dealt it. Rockets are the exception: their blast comes without a damager, so
	/// <see cref="RocketCredit"/> names the launcher for it.
	/// </summary>
	internal static class Tracker
	{
		// Set while a body part is being hit: whether that part is the head.
		public static bool HittingHead;
		// Set while a thrown weapon is hitting something.
		public static bool Throwing;
		// The weapon id of what was thrown, or -1.
		public static int ThrownId = -1;

		public static readonly Dictionary<Controller, Hit> LastHit = new Dictionary<Controller, Hit>();
		public static readonly List<Pending> Pending = new List<Pending>();

		// The name of the gun each controller last fired.
		public static readonly Dictionary<Controller, string> LastFired = new Dictionary<Controller, string>();

		// A leading count in front of a weapon's object name.
		private static readonly Regex number = new Regex(@"^\d+\s*");

		// A leading registry index in front of a weapon's object name.
		private static readonly Regex index = new Regex(@"^(\d+)\s");

		// Weapon Framework's registry, looked for once on the first weapon that needs a name.
		private static bool lookedForFramework;
		private static MethodInfo byIndex;
		private static PropertyInfo infoName;

		/// <summary>A weapon's own name in the game's spelling, or null if there isn't one to give.</summary>
		public static string Clean(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;

			if (Plugin.ModdedNames.Value)
			{
				// With modded names on, a leading registry index such as "12 Sword" is asked of
				// the framework first; a miss falls through to the plain name.
				Match i = index.Match(name);
				if (i.Success && int.TryParse(i.Groups[1].Value, out int id))
				{
					string modded = FrameworkName(id);
					if (!string.IsNullOrEmpty(modded)) return modded.ToUpperInvariant();
				}
			}

			// "3 Pistol(Clone)" loses the clone suffix and the count, leaving "PISTOL"; a name
			// that is only a number gives null.
			string weapon = number.Replace(name.Replace("(Clone)", ""), "").Trim();
			return weapon.Length > 0 ? weapon.ToUpperInvariant() : null;
		}

		// Weapon Framework's own registry, asked through reflection where present.
		private static string FrameworkName(int i)
		{
			if (!lookedForFramework)
			{
				// Set before the lookup, so a framework that is missing or lacks the registry is
				// never searched for again.
				lookedForFramework = true;
				// By GUID, not a hard reference, so the framework stays optional.
				if (Chainloader.PluginInfos.TryGetValue("stickfight.weaponframework", out var info) && info.Instance != null)
				{
					Type registry = info.Instance.GetType().Assembly.GetType("WeaponFramework.WeaponRegistry");
					byIndex = registry?.GetMethod("GetByIndex", new[] { typeof(int) });
					infoName = byIndex?.ReturnType.GetProperty("Name");
				}
			}
			if (byIndex == null || infoName == null) return null;

			try
			{
				object info = byIndex.Invoke(null, new object[] { i });
				// An index the registry does not know, or a call that throws, gives null and the
				// plain name is used.
				return info != null ? infoName.GetValue(info, null) as string : null;
			}
			catch { return null; }
		}

		// The scene's weapon list, found on first use.
		private static Weapons weaponList;

		public static string WeaponById(int id)
		{
			if (id < 0) return null;
			// The list is cached per scene; Reset() clears it so the next scene finds its own.
			if (weaponList == null) weaponList = UnityEngine.Object.FindObjectOfType<Weapons>();
			// An id past the list's children gives null rather than an out-of-range error.
			if (weaponList == null || id >= weaponList.transform.childCount) return null;
			return Clean(weaponList.transform.GetChild(id).name);
		}

		public static string Held(Controller c)
		{
			Fighting f = c != null ? c.GetComponent<Fighting>() : null;
			return f != null && f.weapon != null ? Clean(f.weapon.name) : null;
		}

		public static void Reset()
		{
			LastHit.Clear();
			LastFired.Clear();
			Pending.Clear();
			// Throwing and HittingHead are cleared too, so a flag left over from the last scene
			// cannot mark the first hit of the next.
			weaponList = null;
			Throwing = false;
			HittingHead = false;
		}

		/// <summary>
		/// What the last blow was made with: the thrown weapon, the held weapon for a punch (or PUNCH),
		/// else the gun the damager last fired, else what it holds.
		/// </summary>
		public static string Cause(Controller damager, DamageType type)
		{
			if (Throwing)
			{
				string name = WeaponById(ThrownId);
				// A thrown weapon whose id resolves to nothing still reads as THROWN.
				return name != null ? "THROWN " + name : "THROWN";
			}
			if (damager == null) return null;
			// A punch names the held weapon if there is one, so a swing with a sword reads as the
			// sword.
			if (type == DamageType.PUNCH) return Held(damager) ?? "PUNCH";
			// The last gun fired wins over the held weapon, so a kill after a swap still names the
			// gun that shot.
			return LastFired.TryGetValue(damager, out string fired) ? fired : Held(damager);
		}
	}

	/// <summary>
	/// Remembers the gun a fighter fires, at the moment it fires.
	/// </summary>
	[HarmonyPatch(typeof(Fighting), "Attack")]
	internal static class AttackPatch
	{
		/// <summary>
		/// Runs before other prefixes, so the gun is recorded even if a later patch skips the
		/// attack.
		/// </summary>
		[HarmonyPriority(Priority.First)]
		static void Prefix(Fighting __instance)
		{
			Weapon w = __instance.weapon;
			// Only a gun whose cooldown has passed records, the same test that lets a shot go off.
			if (w == null || !w.isGun || __instance.counter <= w.cd) return;

			Controller c = __instance.GetComponent<Controller>();
			if (c != null)
			{
				Tracker.LastFired[c] = Tracker.Clean(w.name);
			}
		}
	}

	/// <summary>
	/// Marks the time a thrown weapon spends hitting something, with the weapon's id.
	/// </summary>
	[HarmonyPatch]
	internal static class ThrowPatch
	{
		static IEnumerable<MethodBase> TargetMethods()
		{
			yield return AccessTools.Method(typeof(ThrownWeapon), "LateUpdate");
			yield return AccessTools.Method(typeof(WeaponPickUp), "OnCollisionEnter");
			yield return AccessTools.Method(typeof(IsBeingThrown), "OnCollisionEnter");
		}

		/// <summary>
		/// The flag spans only the hit call; Finalizer clears it even if the call throws, so later
		/// damage is not taken for a throw.
		/// </summary>
		static void Prefix(Component __instance)
		{
			int id = -1;
			WeaponPickUp pickUp = __instance as WeaponPickUp;
			if (pickUp != null)
			{
				id = pickUp.id;
			}
			else
			{
				ThrownWeapon thrown = __instance as ThrownWeapon;
				// An IsBeingThrown instance gives no id, so its kills read as a bare THROWN.
				if (thrown != null) id = thrown.weaponID;
			}
			Tracker.ThrownId = id;
			Tracker.Throwing = true;
		}

		static Exception Finalizer(Exception __exception)
		{
			Tracker.Throwing = false;
			return __exception;
		}
	}

	/// <summary>
	/// Marks whether the body part being hit is the head.
	/// </summary>
	[HarmonyPatch]
	internal static class BodyPartPatch
	{
		static IEnumerable<MethodBase> TargetMethods()
		{
			// Every overload of that name is patched, since any may deal the damage.
			foreach (MethodInfo m in typeof(BodyPart).GetMethods())
				if (m.Name == "TakeDamageWithParticle") yield return m;
		}

		static void Prefix(BodyPart __instance)
		{
			// The flag lives only during the call; Finalizer resets it even on an exception.
			Tracker.HittingHead = __instance.GetComponent<Head>() != null;
		}

		static Exception Finalizer(Exception __exception)
		{
			Tracker.HittingHead = false;
			return __exception;
		}
	}

	/// <summary>
	/// Files a death with its killer and last hit. A rocket's hit credits the launcher; anything else
	/// goes to the game's own damager.
	/// </summary>
	[HarmonyPatch(typeof(GameManager), nameof(GameManager.KillPlayer))]
	internal static class KillPlayerPatch
	{
		static void Prefix(Controller playerToKill)
		{
			if (playerToKill == null) return;
			Tracker.LastHit.TryGetValue(playerToKill, out Hit last);
			// A rocket hit names the launcher; the game's own damager would be empty for a blast.
			Controller killer = last != null && last.Rocket ? last.By : playerToKill.damager;
			Tracker.Pending.Add(new Pending { Victim = playerToKill, Killer = killer, Last = last });
			// Removed once filed, so a respawned character starts with no stale hit.
			Tracker.LastHit.Remove(playerToKill);
		}
	}

	/// <summary>
	/// Marks every pending death of a character that fell out of the level.
	/// </summary>
	[HarmonyPatch(typeof(Controller), nameof(Controller.OnFallOut))]
	internal static class FallOutPatch
	{
		// After the original, since falling out is itself what files the death.
		static void Postfix(Controller __instance)
		{
			// Every matching pending entry is marked, since one character can have more than one
			// waiting.
			foreach (Pending p in Tracker.Pending)
				if (p.Victim == __instance) p.Fell = true;
		}
	}
}
