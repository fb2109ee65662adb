using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace BeenThere
{
    /// <summary>What catch-up rates: tiered items only, or also untiered items by the tier they come from.</summary>
    public enum CatchUpScope { TierItems, Everywhere }

    /// <summary>How drops that no player caused are rated.</summary>
    public enum NoAttackerRule { None, WorldKey, ZoneOwner }

    /// <summary>
    /// The server's settings, read from its config file and sent to clients as Key=value lines,
    /// the key being the field's name.
    /// </summary>
    public sealed class Settings
    {
        /// <summary>The tiers, lowest first.</summary>
        public readonly TierTable Tiers = new TierTable();
        /// <summary>The rate on a tier's items for a player whose kills hold that tier.</summary>
        public float TierRate = 2f;
        /// <summary>Whether TierRate also applies to Exclusions.Metals.</summary>
        public bool TierRateMetals;
        /// <summary>Whether the rates apply to what creatures drop.</summary>
        public bool CreatureDrops = true;
        /// <summary>The rate on items at or below a player's catch-up tier.</summary>
        public float CatchUpRate = 2f;
        /// <summary>Whether catch-up also rates untiered items by the tier they come from.</summary>
        public CatchUpScope Scope = CatchUpScope.TierItems;
        /// <summary>The catch-up of a player who has none of their own.</summary>
        public string DefaultCatchUp = "none";
        /// <summary>Comma-separated tiers a player may choose; empty: any.</summary>
        public string AllowedCatchUp = "";
        /// <summary>The highest tier a player may choose; empty: no cap.</summary>
        public string MaxCatchUp = "";
        /// <summary>How drops that no player caused are rated.</summary>
        public NoAttackerRule NoAttacker = NoAttackerRule.None;
        /// <summary>Comma-separated items that catch-up never rates.</summary>
        public string Excluded = "";

        /// <summary>
        /// Every public field but Tiers is a setting, so adding one adds a config key and a wire
        /// line. Tiers is left out because it holds no single value.
        /// </summary>
        private static readonly FieldInfo[] Fields
            = typeof(Settings).GetFields().Where(f => f.Name != nameof(Tiers)).ToArray();

        /// <summary>One Key=value line for each setting.</summary>
        public IEnumerable<string> Lines()
            => Fields.Select(f => f.Name + "=" + Convert.ToString(f.GetValue(this), CultureInfo.InvariantCulture));

        /// <summary>
        /// The defaults, each line overriding one setting; blank lines and '#' comments are skipped.
        /// Null and an error naming the line for anything unreadable.
        /// </summary>
        public static Settings FromLines(IEnumerable<string> lines, out string error)
        {
            // Starts from the defaults, so a setting the lines leave out keeps its default.
            var s = new Settings();
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                // Splits at the first '=', so a value may itself hold '='.
                int eq = line.IndexOf('=');
                if (eq < 0) { error = "setting without '=': " + line; return null; }
                var key = line.Substring(0, eq).Trim();
                // Keys ignore case: "tierrate" sets TierRate.
                var f = Fields.FirstOrDefault(x => x.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                if (f == null) { error = "unknown setting: " + line; return null; }
                var v = line.Substring(eq + 1).Trim();
                object value;
                try
                {
                    // Enum.Parse also takes digits such as "7", which the IsDefined check below
                    // refuses. An empty value fails for numbers and bools but gives "" for
                    // strings.
                    value = f.FieldType.IsEnum ? Enum.Parse(f.FieldType, v, true)
                        : Convert.ChangeType(v, f.FieldType, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    value = null;
                }
                // Any unreadable value refuses the whole input rather than skipping the line.
                if (value == null || (f.FieldType.IsEnum && !Enum.IsDefined(f.FieldType, value)))
                { error = "unreadable value: " + line; return null; }
                // A key given twice keeps its last value.
                f.SetValue(s, value);
            }
            error = null;
            return s;
        }
    }
}
