/*
 * Runs the plugin's start against a temporary config folder and checks the settings it reads. It
 * then builds a small world of a tree, a rock, a nest and zone spawners, and checks which tier
 * each item spawned there is traced to. Load sets Paths.ConfigPath and adds a Plugin component,
 * whose Awake runs inside AddComponent, while Console output is captured so the log text can be
 * asserted. Both tests call Load first, because Plugin.Effective and the log are static and Awake
 * sets them.
 */
using System;
using System.IO;
using BeenThere;
using BepInEx;
using UnityEngine;
using Xunit;

// Plugin.Log, Plugin.Effective and ZoneSystem.instance are static: these tests share one class.
public class PluginAndWorldTests
{
    /// <summary>
    /// xUnit makes a new instance for each test and each instance gets a fresh temporary folder, so
    /// the first Load in a test finds no BeenThere.cfg.
    /// </summary>
    readonly string config = Directory.CreateTempSubdirectory().FullName;

    string Load()
    {
        var output = new StringWriter();
        // Console.Out is process-wide, so the old writer is kept and put back once Awake has
        // logged.
        var console = Console.Out;
        Console.SetOut(output);
        Paths.ConfigPath = config;
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Console.SetOut(console);
        return output.ToString();
    }

    [Fact]
    public void StartReadsTheConfigWritesDefaultsAndKeepsThemOnAnUnreadableFile()
    {
        var path = Path.Combine(config, "BeenThere.cfg");
        // With no file in the folder, Awake writes the defaults and logs them, and the default
        // tier rate shows as TierRate=2.
        Assert.Contains("settings in force: TierRate=2,", Load());
        // The written file is exactly the default Settings' Lines, one setting per line.
        Assert.Equal(new Settings().Lines(), File.ReadAllLines(path));

        // The test expects a '#' line to be skipped, the key to be matched in any case and spaces
        // around '=' to be allowed.
        File.WriteAllLines(path, new[] { "# edited", "tierrate = 1.5", "Scope=Everywhere" });
        Load();
        Assert.Equal(1.5f, Plugin.Effective.TierRate);
        Assert.Equal(CatchUpScope.Everywhere, Plugin.Effective.Scope);

        // An unknown key makes FromLines fail, so Awake logs the path and the error and keeps a
        // fresh default Settings; Effective goes back from 1.5 to the defaults rather than keeping
        // the last values read.
        File.WriteAllText(path, "Colour=red");
        Assert.Contains(path + ": unknown setting: Colour=red", Load());
        Assert.Equal(new Settings().Lines(), Plugin.Effective.Lines());
    }

    [Fact]
    public void SourceTiersFollowWhatTheWorldSpawnsLowestTierWinning()
    {
        // Plugin.Effective is static and the other test may leave other values in it, so Load
        // first puts this folder's default settings in force.
        Load();
        Sources.Reset();
        var log = new GameObject("BirchLog");
        log.AddComponent<TreeLog>().m_subLogPrefab = new GameObject("BirchLogHalf");
        var tree = new GameObject("Birch");
        tree.AddComponent<TreeBase>().m_logPrefab = log;
        var rock = new GameObject("Rock");
        rock.AddComponent<Destructible>().m_spawnWhenDestroyed = new GameObject("RockPieces");
        var nest = new GameObject("Spawner_GreydwarfNest");
        nest.AddComponent<SpawnArea>().m_prefabs.Add(new SpawnArea.SpawnData { m_prefab = new GameObject("Greydwarf") });
        var ctrl = new GameObject("_ZoneCtrl");
        var list = ctrl.AddComponent<SpawnSystem>();
        list.m_spawnLists.Add(new GameObject("Spawns").AddComponent<SpawnSystemList>());
        list.m_spawnLists[0].m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject("Wolf"), m_biome = Heightmap.Biome.Mountain });
        list.m_spawnLists[0].m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject("Serpent"), m_biome = Heightmap.Biome.Ocean });
        // AddComponent runs ZoneSystem's Awake, so ZoneSystem.instance now points at this world;
        // the zone-control prefab with its spawn lists is attached afterwards.
        var zs = new GameObject("_GameMain").AddComponent<ZoneSystem>();
        zs.m_zoneCtrlPrefab = ctrl;
        // The birch is listed for Plains (Yagluth, index 4) and BlackForest (Elder, index 1), so
        // its log's half is expected under Elder, the lower tier.
        zs.m_vegetation.Add(new ZoneSystem.ZoneVegetation { m_prefab = tree, m_biome = Heightmap.Biome.Plains | Heightmap.Biome.BlackForest });
        zs.m_vegetation.Add(new ZoneSystem.ZoneVegetation { m_prefab = rock, m_biome = Heightmap.Biome.Mistlands });
        // The same rock is listed for Mistlands (Queen, index 5) and Swamp (Bonemass, index 2), so
        // RockPieces is expected under Bonemass.
        zs.m_vegetation.Add(new ZoneSystem.ZoneVegetation { m_prefab = rock, m_biome = Heightmap.Biome.Swamp });
        zs.m_vegetation.Add(new ZoneSystem.ZoneVegetation { m_prefab = nest, m_biome = Heightmap.Biome.Meadows });

        // The expected tier follows the chain from Birch through m_logPrefab to BirchLog and
        // through m_subLogPrefab to BirchLogHalf, and the lookup name is matched in any case.
        Assert.Equal("Elder", Sources.TierOf("birchloghalf"));
        Assert.Equal("Bonemass", Sources.TierOf("RockPieces"));
        // Greydwarf comes from a nest placed in Meadows, so it is expected under Eikthyr; Wolf
        // comes from a Mountain spawner, so it is expected under Moder.
        Assert.Equal("Eikthyr", Sources.TierOf("Greydwarf"));
        Assert.Equal("Moder", Sources.TierOf("Wolf"));
        // Serpent spawns only in Ocean, which no tier covers, and nothing here spawns Troll, so
        // both are expected to give null.
        Assert.Null(Sources.TierOf("Serpent"));
        Assert.Null(Sources.TierOf("Troll"));
        // The test expects PrefabName to drop the "(Clone)" suffix that Unity adds to the names of
        // instantiated objects.
        Assert.Equal("Greydwarf", Sources.PrefabName(new GameObject("Greydwarf(Clone)")));
    }
}
