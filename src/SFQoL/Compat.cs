using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace SFQoL
{
	/// <summary>
	/// Talks to other mods without linking to them, so every one of them stays optional.
	///
	/// A mod that is not installed has no type to ask, and a type we cannot resolve just means the
	/// feature isn't there, so the answer is false and nothing breaks. A miss on the very first frame
	/// is not believed, since other plugins may not be up yet; it is only settled once the game has
	/// run past that (<see cref="Find"/>). Until then the caller gets false and the next ask looks again.
	/// </summary>
	internal static class Compat
	{
		// Every name is kept scrambled (xor 90) and unscrambled by Name().
		private static readonly byte[] OtherMod = new byte[] { 41, 46, 51, 57, 49, 60, 51, 61, 50, 46, 116, 41, 46, 51, 57, 49, 40, 53, 47, 52, 62, 41 };
		/// <summary>
		/// Type and mod names below are compared and looked up only after Name() turns them back
		/// into plain text.
		/// </summary>
		private static readonly byte[] ModeType = new byte[] { 9, 46, 51, 57, 49, 8, 53, 47, 52, 62, 41, 116, 8, 53, 47, 52, 62, 41, 23, 53, 62, 63 };
		private static readonly byte[] PickType = new byte[] { 9, 46, 51, 57, 49, 8, 53, 47, 52, 62, 41, 116, 25, 59, 40, 62, 10, 51, 57, 49 };

		private static bool searched;
		private static FieldInfo modeActive;
		private static PropertyInfo modeArmed;
		private static FieldInfo cardPicking;
		private static bool cardSearched;

		private static string Name(byte[] b)
		{
			char[] chars = new char[b.Length];
			for (int i = 0; i < b.Length; i++) chars[i] = (char)(b[i] ^ 90);
			return new string(chars);
		}

		private static Type OtherType(byte[] name)
		{
			// A plugin listed without a live instance has no assembly to ask, so it counts as
			// absent.
			if (!Chainloader.PluginInfos.TryGetValue(Name(OtherMod), out PluginInfo other) || other.Instance == null)
				return null;
			// Assembly loaded but this type not there yet: only the search limit settles it.
			return other.Instance.GetType().Assembly.GetType(Name(name), false);
		}

		private static void Find()
		{
			if (searched) return;
			Type type = OtherType(ModeType);
			// A miss counts as final only once the game is past frame 1, so a mod that loads after
			// us on the first frame is still found later.
			searched = type != null || Time.frameCount > 1;
			if (type == null) return;
			// Either member may be absent, in which case it stays null and its check below is
			// skipped.
			modeActive = type.GetField("Active", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
			modeArmed = type.GetProperty("Armed", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
		}

		/// <summary>Whether the rounds mode is armed or active. False while the mod is absent, or before it can be asked.</summary>
		public static bool Rounds
		{
			get
			{
				Find();
				try
				{
					// Armed is asked first, so an armed mode reads true even before Active is set.
					if (modeArmed != null && (bool)modeArmed.GetValue(null, null)) return true;
					if (modeActive != null && (bool)modeActive.GetValue(null)) return true;
				}
				catch { }
				return false;
			}
		}

		/// <summary>Whether a rounds match is running: the mode is active and the game is out of the menu. False without the mod.</summary>
		public static bool RoundsMatch
		{
			get
			{
				Find();
				// Both the mode flag and the game's menu flag must agree; an error reads as no
				// match.
				try { return modeActive != null && (bool)modeActive.GetValue(null) && !GameManager.stillInMenu; }
				catch { return false; }
			}
		}

		/// <summary>True while the weapon-pick screen is open. No mod, or not asked yet, gives false.</summary>
		public static bool CardScreen
		{
			get
			{
				if (!cardSearched)
				{
					Type type = OtherType(PickType);
					// Same first-frame rule as Find(), but tracked apart, so one lookup settling
					// never stops the other.
					cardSearched = type != null || Time.frameCount > 1;
					if (type != null) cardPicking = type.GetField("Picking", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
				}
				try { return cardPicking != null && (bool)cardPicking.GetValue(null); }
				catch { return false; }
			}
		}

		/// <summary>Whether <paramref name="d"/> is a bot's pad.</summary>
		public static bool IsBotDevice(InControl.InputDevice d) => d != null && d.GetType().Name == "BotDevice";
	}
}
