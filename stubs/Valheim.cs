// Stand-in for Valheim's game types (assembly_valheim): only the members that BeenThere uses.
// In a game install the real assembly takes its place.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16,
        AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512,
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance { get; private set; }

    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();
    public GameObject m_zoneCtrlPrefab;

    private void Awake() => instance = this;

    public class ZoneVegetation
    {
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }
}

public class SpawnSystem : MonoBehaviour
{
    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();

    public class SpawnData
    {
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class TreeBase : MonoBehaviour
{
    public GameObject m_logPrefab;
}

public class TreeLog : MonoBehaviour
{
    public GameObject m_subLogPrefab;
}

public class Destructible : MonoBehaviour
{
    public GameObject m_spawnWhenDestroyed;
}

public class SpawnArea : MonoBehaviour
{
    public List<SpawnData> m_prefabs = new List<SpawnData>();

    public class SpawnData
    {
        public GameObject m_prefab;
    }
}
