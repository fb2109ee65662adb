using System;
using System.Collections.Generic;
using System.Linq;

namespace BeenThere
{
    /// <summary>The items that the rates leave alone.</summary>
    public static class Exclusions
    {
        /// <summary>The game's ores, scrap and bars: the tier rate leaves them alone unless TierRateMetals.</summary>
        public static readonly HashSet<string> Metals = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CopperOre", "Copper", "TinOre", "Tin", "IronScrap", "Iron", "SilverOre", "Silver",
            "BlackMetalScrap", "BlackMetal", "FlametalOreNew", "FlametalNew",
        };

        /// <summary>Whether the item is on the server's Excluded list, which catch-up never rates.</summary>
        public static bool IsExcluded(Settings s, string item)
            => s.Excluded.Split(',').Any(e => e.Trim().Equals(item, StringComparison.OrdinalIgnoreCase));
    }
}
