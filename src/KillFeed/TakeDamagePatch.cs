/*
 * Before a character's health handler applies damage, remembers who dealt the hit and with what,
 * so the KillPlayer prefix can later credit the kill; blasts with no damager go to the launcher
 * RocketCredit holds.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace KillFeed
{
	[HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.TakeDamage), new Type[] {
		typeof(float), typeof(Controller), typeof(DamageType), typeof(bool), typeof(Vector3), typeof(Vector3) })]
	internal static class TakeDamagePatch
	{
		static void Prefix(HealthHandler __instance, Controller damager, DamageType dmgType, bool __runOriginal)
		{
			// When an earlier prefix skips the original, no damage lands, so nothing is recorded.
			if (!__runOriginal) return;

			Controller victim = __instance.GetComponent<Controller>();
			if (victim == null) return;
			CharacterInformation info = __instance.GetComponent<CharacterInformation>();
			// Hits on the dead are ignored, keeping the fatal hit remembered.
			if (info == null || info.isDead) return;

			// Blast damage comes without a damager; while a rocket's credit is pinned, it goes to the launcher.
			bool rocket = damager == null && RocketCredit.Current != null;
			if (rocket) damager = RocketCredit.Current;

			// Overwrites the earlier hit; thrown weapons and punches never count as headshots.
			Tracker.LastHit[victim] = new Hit {
				By = damager,
				Environment = damager == null,
				Head = Tracker.HittingHead && !Tracker.Throwing && dmgType != DamageType.PUNCH,
				Weapon = Tracker.Cause(damager, dmgType),
				Punch = dmgType == DamageType.PUNCH,
				Rocket = rocket,
			};
		}
	}
}
