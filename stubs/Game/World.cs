// Stand-in for the game's world, items and helpers (assembly_valheim). The world's biomes lie in
// rings around the centre, one ring of 1000 m per biome, instead of a generated map.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }

    public static Biome FindBiome(Vector3 point) => WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(point) : Biome.None;
}

public class WorldGenerator
{
    public static WorldGenerator instance;
    public static readonly Heightmap.Biome[] s_rings =
    {
        Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain,
        Heightmap.Biome.Plains, Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth
    };

    public WorldGenerator() => instance = this;

    public Heightmap.Biome GetBiome(Vector3 point)
    {
        // The game picks biomes from its generated map, but here only the distance from the centre
        // in x and z counts. For example, (2500, 0, 1200) is about 2773 m out, which is ring 2,
        // Swamp. A distance of 8000 m or more gives Ocean.
        int ring = (int)(new Vector2(point.x, point.z).magnitude / 1000f);
        return ring < s_rings.Length ? s_rings[ring] : Heightmap.Biome.Ocean;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake() => instance = this;
    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
    public void SetGlobalKey(string name) => m_globalKeys.Add(name);
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public static float m_skillGainRate = 1f;
    public static float m_skillReductionRate = 1f;
    public static event Action<bool> LoggedOut;

    private void Awake() => instance = this;

    // Saves the local player (when asked) and leaves the world; the host answers LoggedOut.
    public void Logout(bool save = true, bool changeToStartScene = true) => LoggedOut?.Invoke(save);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;
    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        [Serializable]
        public class SharedData { public string m_name = ""; }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
    }

    public ItemData m_itemData = new ItemData();
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>
    /// This always returns true and merges into one stack per shared item data, with no stack or
    /// slot limit. The game's Inventory returns false when there is no room.
    /// </summary>
    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        ItemDrop.ItemData item = m_inventory.Find(i => i.m_shared == shared);
        if (item == null) m_inventory.Add(item = new ItemDrop.ItemData { m_shared = shared, m_stack = 0 });
        item.m_stack += amount;
        return true;
    }

    public int CountItems(string name)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory) if (item.m_shared.m_name == name) count += item.m_stack;
        return count;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name != name || amount <= 0) continue;
            int taken = Math.Min(item.m_stack, amount);
            item.m_stack -= taken;
            amount -= taken;
        }
        m_inventory.RemoveAll(i => i.m_stack <= 0);
    }
}

public static class StringExtensionMethods
{
    // The game's string hash: the same on every machine and run, unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash1 = 5381, hash2 = hash1;
            for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1 || str[i + 1] == '\0') break;
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }
            return hash1 + hash2 * 1566083941;
        }
    }
}

public static class Utils
{
    public enum IterativeSearchType { BreadthFirst, DepthFirst }

    public static Transform FindChild(Transform aParent, string aName, IterativeSearchType searchType = IterativeSearchType.BreadthFirst)
    {
        var open = new List<Transform> { aParent };
        while (open.Count > 0)
        {
            Transform current = open[0];
            open.RemoveAt(0);
            var children = new List<Transform>();
            foreach (Transform child in current)
            {
                if (child.name == aName) return child;
                children.Add(child);
            }
            if (searchType == IterativeSearchType.DepthFirst) open.InsertRange(0, children);
            else open.AddRange(children);
        }
        return null;
    }
}
