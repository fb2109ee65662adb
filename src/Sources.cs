/*
 * Maps prefab names to the index of the lowest tier whose biome produces them, built lazily from
 * the zone system's vegetation and spawn lists. TierOf builds the map on first use, or when
 * Plugin.Effective.Tiers is a different table object, and then looks the name up. Build walks each
 * vegetation and spawner entry and picks a tier for it with Lowest. Register records that tier for
 * the prefab and, recursively, for its logs, sub-logs, destruction drops and spawn-area prefabs.
 * Reset clears the cache, so the next lookup rebuilds it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BeenThere
{
    /// <summary>
    /// The lowest tier a prefab comes from, taken from the world's vegetation and spawner lists
    /// and from what those spawn in turn (logs, destructible drops, spawn areas). Rebuilt when
    /// the tier table changes.
    /// </summary>
    internal static class Sources
    {
        /// <summary>
        /// Single biome flags that Lowest tests a biome mask against; a biome flag not listed here
        /// never contributes a tier.
        /// </summary>
        private static readonly Heightmap.Biome[] biomes = {
            Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp,
            Heightmap.Biome.Mountain, Heightmap.Biome.Plains, Heightmap.Biome.Mistlands,
            Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth, Heightmap.Biome.Ocean,
        };
        private static Dictionary<string, int> tierIndex;
        private static TierTable builtFor;

        public static void Reset() { tierIndex = null; builtFor = null; }

        /// <summary>The tier a prefab yields on its own, or null when no tiered biome produces it.</summary>
        public static string TierOf(string prefab)
        {
            if (string.IsNullOrEmpty(prefab)) return null;
            var tiers = Plugin.Effective.Tiers;
            // The staleness check compares by reference, so a new TierTable object forces a
            // rebuild even if its contents are equal.
            if (tierIndex == null || !ReferenceEquals(builtFor, tiers)) Build(tiers);
            // Build returns without setting the map while ZoneSystem.instance is null, so lookups
            // return null and building is retried on the next call.
            if (tierIndex == null) return null;
            return tierIndex.TryGetValue(prefab, out var i) ? tiers.Tiers[i].Name : null;
        }

        private static void Build(TierTable tiers)
        {
            var zs = ZoneSystem.instance;
            if (zs == null) return;
            var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            int linked = 0;
            foreach (var v in zs.m_vegetation)
            {
                int idx = Lowest(tiers, v.m_biome);
                if (v.m_prefab == null || idx < 0) continue;
                linked += Register(map, v.m_prefab, idx, 0);
            }
            var ctrl = zs.m_zoneCtrlPrefab != null ? zs.m_zoneCtrlPrefab.GetComponent<SpawnSystem>() : null;
            if (ctrl != null)
                foreach (var list in ctrl.m_spawnLists)
                    foreach (var s in list.m_spawners)
                    {
                        int idx = Lowest(tiers, s.m_biome);
                        if (s.m_prefab == null || idx < 0) continue;
                        linked += Register(map, s.m_prefab, idx, 0);
                    }
            tierIndex = map;
            builtFor = tiers;
            Plugin.Log.LogInfo("source tiers built: " + map.Count + " prefabs from "
                + zs.m_vegetation.Count + " vegetation entries"
                + (ctrl != null ? " and " + ctrl.m_spawnLists.Count + " spawn lists" : ", no spawn lists"));
        }

        private static int Register(Dictionary<string, int> map, GameObject prefab, int idx, int depth)
        {
            // The depth limit stops recursion after five levels, which also ends chains of prefabs
            // that refer back to each other.
            if (prefab == null || depth > 4) return 0;
            int added = 0;
            // A prefab reachable from several entries keeps the smaller index: stored 3, new 1
            // gives 1. Only new or lowered entries add to the count.
            if (!map.TryGetValue(prefab.name, out var existing) || idx < existing)
            { map[prefab.name] = idx; added = 1; }
            var tb = prefab.GetComponent<TreeBase>();
            if (tb != null) added += Register(map, tb.m_logPrefab, idx, depth + 1);
            var log = prefab.GetComponent<TreeLog>();
            if (log != null) added += Register(map, log.m_subLogPrefab, idx, depth + 1);
            var d = prefab.GetComponent<Destructible>();
            if (d != null) added += Register(map, d.m_spawnWhenDestroyed, idx, depth + 1);
            var area = prefab.GetComponent<SpawnArea>();
            if (area != null)
                foreach (var p in area.m_prefabs) added += Register(map, p.m_prefab, idx, depth + 1);
            return added;
        }

        private static int Lowest(TierTable tiers, Heightmap.Biome mask)
        {
            int best = -1;
            foreach (var b in biomes)
                if ((mask & b) != 0)
                {
                    var t = tiers.OfBiome(b.ToString());
                    // For example, a mask of Meadows|Swamp with tiers at indexes 0 and 2 gives 0.
                    // The result is -1 when no flag maps to a tier.
                    if (t != null && (best < 0 || t.Index < best)) best = t.Index;
                }
            return best;
        }

        /// <summary>A game object's prefab name, without the (Clone) suffix.</summary>
        public static string PrefabName(GameObject go)
        {
            if (go == null) return null;
            var n = go.name;
            // Requiring c > 0 leaves a name that begins with "(Clone)" unchanged rather than
            // cutting it to an empty string.
            int c = n.IndexOf("(Clone)", StringComparison.Ordinal);
            return c > 0 ? n.Substring(0, c) : n;
        }
    }
}
