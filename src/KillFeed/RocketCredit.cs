using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace KillFeed
{
    /// <summary>
    /// Keeps a short log of where each player's rockets went off, so that a rocket blast that carries no
    /// owner of its own can be credited to whoever detonated a rocket nearby a moment earlier.
    /// </summary>
    internal static class RocketCredit
    {
        /// <summary>
        /// One detonation: where a rocket went off, whose it was, and when, in Time.time seconds.
        /// </summary>
        struct Blast
        {
            public Vector3 Pos;
            public Controller Owner;
            public float At;
        }

        static readonly List<Blast> blasts = new List<Blast>();

        /// <summary>The player whose blast the current rocket hit is being resolved on, if any.</summary>
        public static Controller Current;

        /// <summary>Forgets every logged blast and the current owner.</summary>
        public static void Reset()
        {
            blasts.Clear();
            Current = null;
        }

        /// <summary>
        /// Prefers the damager recorded on a DamagerHolder above c. Failing that, the first non-AI
        /// player whose playerID equals the enclosing TeamHolder's team. Returns null when neither
        /// gives an owner.
        /// </summary>
        public static Controller OwnerOf(Component c)
        {
            var holder = c.GetComponentInParent<DamagerHolder>();
            if (holder != null && holder.damager != null) return holder.damager;

            var team = c.GetComponentInParent<TeamHolder>();
            var handler = ControllerHandler.Instance;
            if (team == null || handler == null || handler.players == null) return null;
            for (int i = 0; i < handler.players.Count; i++)
            {
                var p = handler.players[i];
                if (p != null && !p.isAI && p.playerID == team.team) return p;
            }
            return null;
        }

        public static void GoesOff(SpawnObject s)
        {
            var owner = OwnerOf(s);
            // A rocket with no resolvable owner is never logged, so no ownerless blast can later
            // be credited from it.
            if (owner == null) return;
            float now = Time.time;
            // Drop old blasts so the list doesn't grow over a long match.
            for (int i = blasts.Count - 1; i >= 0; i--)
                if (now - blasts[i].At > 2f) blasts.RemoveAt(i);
            // Logged at the time of detonation, so the 2 s pruning above and the 1.5 s window in
            // Find are both measured from here.
            blasts.Add(new Blast { Pos = s.transform.position, Owner = owner, At = now });
        }

        /// <summary>
        /// Walks from the newest entry, so when two blasts qualify the most recent one wins. Only
        /// blasts under 1.5 s old and closer than 1.5 units qualify; 2.25 is 1.5 squared, so a
        /// blast 1.4 units away (1.96) counts and one 1.6 units away (2.56) does not.
        /// </summary>
        public static Controller Find(Vector3 p)
        {
            float now = Time.time;
            for (int i = blasts.Count - 1; i >= 0; i--)
                if (now - blasts[i].At < 1.5f && (blasts[i].Pos - p).sqrMagnitude < 2.25f)
                    return blasts[i].Owner;
            return null;
        }
    }

    /// <summary>
    /// Logs every rocket that goes off through SpawnObject.GO, together with its owner.
    /// </summary>
    [HarmonyPatch(typeof(SpawnObject), "GO")]
    static class RocketGoesOffPatch
    {
        static void Prefix(SpawnObject __instance)
        {
            // An exception here would otherwise escape into SpawnObject.GO; it is swallowed so the
            // rocket still goes off, just without being logged.
            try { RocketCredit.GoesOff(__instance); } catch { }
        }
    }

    /// <summary>
    /// While an explosion without an owner runs, the player whose rocket went off nearby is the current owner.
    /// </summary>
    [HarmonyPatch(typeof(Explosion), "Explode")]
    static class RocketBlastPatch
    {
        static void Prefix(Explosion __instance)
        {
            // Cleared first so an owner from an earlier explosion cannot leak into this one if the
            // lookup throws.
            RocketCredit.Current = null;
            try
            {
                // An explosion that already has a damager needs no help; only ownerless ones are looked up.
                if (__instance.damager == null)
                    RocketCredit.Current = RocketCredit.Find(__instance.transform.position);
            }
            catch { }
        }

        /// <summary>
        /// Runs whether Explode returns or throws, so Current holds a value only for the duration
        /// of that one call. Returning the exception unchanged lets any error propagate as before.
        /// </summary>
        static System.Exception Finalizer(System.Exception __exception)
        {
            RocketCredit.Current = null;
            return __exception;
        }
    }

    /// <summary>
    /// While collision damage is dealt, its owner is the current owner.
    /// </summary>
    [HarmonyPatch(typeof(CollisionDamage), "OnCollisionEnter")]
    static class RocketImpactPatch
    {
        static void Prefix(CollisionDamage __instance)
        {
            RocketCredit.Current = null;
            try
            {
                // Current is set to whatever OwnerOf finds, which may be null; OwnerOf throwing
                // leaves it null from the line above.
                RocketCredit.Current = RocketCredit.OwnerOf(__instance);
            }
            catch { }
        }

        static System.Exception Finalizer(System.Exception __exception)
        {
            // Same scoping as the explosion finalizer: the owner is dropped once OnCollisionEnter
            // ends, normally or not.
            RocketCredit.Current = null;
            return __exception;
        }
    }
}
