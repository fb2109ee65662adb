using System;
using System.Collections.Generic;
using System.Linq;

namespace BeenThere
{
    /// <summary>
    /// The pure game logic, with nothing of the game in it: multipliers, catch-up credit,
    /// argument parsing, attacker lists and stack scaling.
    /// </summary>
    public static class Rules
    {
        /// <summary>The drop multiplier for a player, at least 1.</summary>
        public static float Multiplier(Settings s, PlayerRecord player, string item,
            string sourceTier = null, bool creature = false, bool stackable = true)
        {
            // m only rises through Math.Max, so the result is never below 1, and when both the
            // tier rate and the catch-up rate apply the larger one wins; they are never
            // multiplied.
            var m = 1f;
            var creditedTier = s.Tiers.OfItem(item);
            if (creditedTier != null && player != null && player.Kills.Contains(creditedTier.Name)
                && (s.TierRateMetals || !Exclusions.Metals.Contains(item))
                && (!creature || s.CreatureDrops))
                m = Math.Max(m, s.TierRate);

            // Catch-up applies only to stackable items that are not excluded.
            var catchUp = s.Tiers.ByName(EffectiveCatchUp(s, player));
            if (catchUp != null && stackable && !Exclusions.IsExcluded(s, item))
            {
                // An item with a tier of its own is judged by that tier. Only in Everywhere scope
                // does an untiered item fall back to the tier of the place it came from.
                Tier qualifies = creditedTier;
                if (qualifies == null && s.Scope == CatchUpScope.Everywhere)
                    qualifies = s.Tiers.ByName(sourceTier);
                // Creature drops count for catch-up when CreatureDrops is on, or always under
                // Everywhere scope.
                var scopeOk = !creature || s.CreatureDrops || s.Scope == CatchUpScope.Everywhere;
                // Catch-up covers every tier at or below the catch-up tier. With catch-up at index
                // 3, items of tiers 0 to 3 get CatchUpRate and tier 4 items do not.
                if (qualifies != null && scopeOk && catchUp.Index >= qualifies.Index)
                    m = Math.Max(m, s.CatchUpRate);
            }
            return m;
        }

        /// <summary>
        /// Drop rate when nobody is attributable, in the server's chosen no-attacker mode.
        /// ZoneOwner credits the player whose territory the drop happened on.
        /// </summary>
        public static float MultiplierNoAttacker(Settings s, string item, Func<string, bool> worldKeySet,
            PlayerRecord zoneOwner, string sourceTier = null, bool creature = false, bool stackable = true)
        {
            switch (s.NoAttacker)
            {
                case NoAttackerRule.WorldKey:
                {
                    var t = s.Tiers.OfItem(item);
                    if (t == null || (creature && !s.CreatureDrops) || (!s.TierRateMetals && Exclusions.Metals.Contains(item)))
                        return 1f;
                    // A tier with an empty WorldKey never gets the tier rate in this mode.
                    return t.WorldKey.Length > 0 && worldKeySet != null && worldKeySet(t.WorldKey)
                        ? s.TierRate : 1f;
                }
                case NoAttackerRule.ZoneOwner:
                    // The zone owner goes through the same rules as an attributed player, catch-up
                    // included.
                    return zoneOwner == null ? 1f
                        : Multiplier(s, zoneOwner, item, sourceTier, creature, stackable);
                default: return 1f;
            }
        }

        /// <summary>What a player's catch-up actually is: their own, or the server default, or none.</summary>
        public static string EffectiveCatchUp(Settings s, PlayerRecord player)
        {
            var raw = player != null ? player.CatchUp : null;
            // Only null falls back to the server default. An opted-out "" is kept, so a player who
            // opted out stays out whatever the default is.
            if (raw == null) raw = s.DefaultCatchUp;
            return IsNone(raw) ? "" : raw;
        }

        /// <summary>
        /// Does crediting this tier end the player's catch-up? It does when the catch-up tier
        /// is at or below the credited tier.
        /// </summary>
        public static bool CatchUpEndsWith(Settings s, PlayerRecord player, Tier credited)
        {
            var cap = s.Tiers.ByName(EffectiveCatchUp(s, player));
            // Example: with catch-up at index 2, crediting index 2 or any higher index ends it,
            // and crediting index 1 does not.
            return cap != null && credited != null && cap.Index <= credited.Index;
        }

        /// <summary>
        /// The distinct, non-empty names that pass the filter, in the order given.
        /// </summary>
        public static List<string> Attackers(IEnumerable<string> names, Func<string, bool> flagged)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var result = new List<string>();
            foreach (var n in names)
                if (!string.IsNullOrEmpty(n) && seen.Add(n) && flagged(n))
                    result.Add(n);
            return result;
        }

        public static bool IsNone(string tier)
            => string.IsNullOrWhiteSpace(tier) || tier.Equals("none", StringComparison.OrdinalIgnoreCase);

        /// <summary>Validates a catch-up request; returns the error to show, or null and the canonical tier.</summary>
        public static string ValidateCatchUp(Settings s, string requested, out string canonical)
        {
            canonical = "";
            if (IsNone(requested)) return null; // opting out is always allowed
            var t = s.Tiers.ByName(requested.Trim());
            if (t == null)
                return "unknown tier " + requested + "; tiers are "
                    + string.Join(", ", Array.ConvertAll(s.Tiers.Tiers.ToArray(), x => x.Name));
            // When AllowedCatchUp is blank, every known tier is allowed.
            if (!string.IsNullOrWhiteSpace(s.AllowedCatchUp))
            {
                var allowed = Array.ConvertAll(s.AllowedCatchUp.Split(','),
                    a => a.Trim()).Where(a => a.Length > 0).ToArray();
                if (!allowed.Contains(t.Name, StringComparer.OrdinalIgnoreCase))
                    return t.Name + " is not an allowed catch-up tier; allowed: " + s.AllowedCatchUp;
            }
            // When MaxCatchUp names no tier, there is no cap.
            var cap = s.Tiers.ByName(s.MaxCatchUp);
            if (cap != null && t.Index > cap.Index)
                return "catch-up is capped at " + cap.Name;
            canonical = t.Name;
            return null;
        }

        /// <summary>Validates a tier name; returns the error to show, or null and the canonical tier (empty for none).</summary>
        public static string ValidateTier(Settings s, string requested, out string canonical)
        {
            canonical = "";
            if (IsNone(requested)) return null;
            var t = s.Tiers.ByName(requested.Trim());
            if (t == null)
                return "unknown tier " + requested + "; tiers are "
                    + string.Join(", ", Array.ConvertAll(s.Tiers.Tiers.ToArray(), x => x.Name));
            canonical = t.Name;
            return null;
        }

        /// <summary>
        /// Splits `bthere &lt;cmd&gt; &lt;player name with spaces&gt; &lt;tier&gt;`: the tier is always the final
        /// argument, because character names may contain spaces.
        /// </summary>
        public static bool SplitPlayerAndTier(string[] args, int start, out string player, out string tier)
        {
            player = tier = null;
            // At least one word for the player and a final tier word must follow start. With start
            // 1, {"set","Red","Beard","Iron"} gives player "Red Beard" and tier "Iron".
            if (args == null || args.Length < start + 2) return false;
            tier = args[args.Length - 1];
            player = string.Join(" ", args, start, args.Length - 1 - start).Trim();
            return player.Length > 0;
        }

        public static string NameAfter(string[] args, int start)
        {
            if (args == null || args.Length <= start) return null;
            var n = string.Join(" ", args, start, args.Length - start).Trim();
            return n.Length > 0 ? n : null;
        }

        /// <summary>
        /// An integer part of count*m plus the chance of one more when the fraction is positive;
        /// never below count, exactly count for m &lt;= 1, and always a whole number.
        /// </summary>
        public static int Scale(int count, float m, Func<float> rng)
        {
            if (count <= 0 || m <= 1f) return count;
            // Example: count 3 and m 1.5 give 4.5, so the result is 4, or 5 half the time.
            float exact = count * m;
            var floor = (int)Math.Floor(exact);
            float fraction = exact - floor;
            if (fraction > 0 && rng() < fraction) floor++;
            // This keeps the never-below-count rule.
            return Math.Max(count, floor);
        }
    }
}
