using System;
using System.Collections.Generic;
using System.Linq;

namespace BeenThere
{
    /// <summary>A boss's tier: the biomes it covers and the items credited to it.</summary>
    public sealed class Tier
    {
        public string Name;
        /// <summary>Its place in the table, from 0.</summary>
        public int Index;
        /// <summary>The global key the game sets when the tier's boss falls; "" for none.</summary>
        public string WorldKey;
        /// <summary>The Heightmap.Biome names it covers.</summary>
        public readonly HashSet<string> Biomes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The item prefab names credited to it.</summary>
        public readonly HashSet<string> Items = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The game's tiers, lowest first, so that Tiers[t.Index] is t.</summary>
    public sealed class TierTable
    {
        // One row per tier: Name | WorldKey | Biomes | Items. Ocean and DeepNorth have no tier.
        private static readonly string[] Rows = {
            "Eikthyr | defeated_eikthyr | Meadows | Wood, Stone, Flint, Resin, LeatherScraps, DeerHide",
            "Elder | defeated_gdking | BlackForest | CopperOre, Copper, TinOre, Tin, RoundLog, TrollHide, SurtlingCore",
            "Bonemass | defeated_bonemass | Swamp | IronScrap, Iron, ElderBark, Guck, WitheredBone",
            "Moder | defeated_dragon | Mountain | SilverOre, Silver, Obsidian, Crystal, WolfPelt",
            "Yagluth | defeated_goblinking | Plains | BlackMetalScrap, BlackMetal, Barley, Flax, LoxPelt",
            "Queen | defeated_queen | Mistlands | YggdrasilWood, BlackMarble, Sap, Carapace, Softtissue",
            "Fader | defeated_fader | AshLands | FlametalOreNew, FlametalNew, Blackwood, Grausten, AskHide",
        };

        /// <summary>
        /// Row order is tier order: Index and "lowest" both come from a row's place.
        /// </summary>
        public readonly List<Tier> Tiers = new List<Tier>();

        /// <summary>
        /// Each table builds its own Tier objects, so each Settings holds separate ones.
        /// </summary>
        public TierTable()
        {
            foreach (var row in Rows)
            {
                var cols = row.Split('|');
                // Index is the count before adding, so Tiers[t.Index] is t.
                var t = new Tier { Name = cols[0].Trim(), Index = Tiers.Count, WorldKey = cols[1].Trim() };
                // Trimming lets the rows space '|' and ',' freely. The sets ignore case, so
                // "roundlog" finds RoundLog.
                t.Biomes.UnionWith(cols[2].Split(',').Select(b => b.Trim()));
                // Should an item sit in two rows, OfItem gives the lower tier, since it comes
                // first.
                t.Items.UnionWith(cols[3].Split(',').Select(i => i.Trim()));
                Tiers.Add(t);
            }
        }

        /// <summary>The tier with that name, or null.</summary>
        public Tier ByName(string name) => Tiers.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The tier an item is credited to, or null.</summary>
        public Tier OfItem(string item) => Tiers.FirstOrDefault(t => t.Items.Contains(item));

        /// <summary>The tier that covers a biome, by its Heightmap.Biome name, or null.</summary>
        public Tier OfBiome(string biome) => Tiers.FirstOrDefault(t => t.Biomes.Contains(biome));
    }
}
