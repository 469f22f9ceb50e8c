// Stand-in for the game's networking (assembly_valheim): ZNet, ZNetView, ZDO, routed RPCs and the
// scene's object registry. Every peer lives in this one process: an RPC is delivered by running
// its handler once for each peer, with that peer's player as the local player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct ZDOID : IEquatable<ZDOID>
{
    public long UserID;
    public uint ID;

    public ZDOID(long userId, uint id) { UserID = userId; ID = id; }
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
}

public class ZDO
{
    public ZDOID m_uid;
    private long m_owner;
    private int m_prefab;
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public ZDO(ZDOID uid, int prefab, long owner) { m_uid = uid; m_prefab = prefab; m_owner = owner; }

    public int GetPrefab() => m_prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == ZNet.GetUID();

    public void Set(int hash, int value) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);

    /// <summary>
    /// No setter for bool or Vector3 exists here, so GetBool and GetVec3 always return their
    /// default value.
    /// </summary>
    private T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object v) && v is T t ? t : defaultValue;
    public bool GetInt(int hash, out int value) { value = Get(hash, 0); return m_values.TryGetValue(hash, out object v) && v is int; }
    public int GetInt(string name, int defaultValue = 0) => Get(name.GetStableHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => Get(hash, defaultValue);
}

public static class ZDOVars
{
    public static readonly int s_eventCreature = "EventCreature".GetStableHashCode();
    public static readonly int s_spawnPoint = "spawnpoint".GetStableHashCode();
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    private static uint s_nextId = 1;
    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    private void Awake()
    {
        string prefab = gameObject.name.Replace("(Clone)", "").Trim();
        // Each view makes its own ZDO here, owned by the current id and keyed by a prefab hash
        // taken from the object name; in the game the ZDO comes from the ZDO manager.
        m_zdo = new ZDO(new ZDOID(ZNet.GetUID(), s_nextId++), prefab.GetStableHashCode(), ZNet.GetUID());
        ZNetScene.instance?.AddInstance(m_zdo, this);
    }

    private void OnDestroy() => ZNetScene.instance?.RemoveInstance(m_zdo);

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && this;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) => m_functions[name] = f;

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo.GetOwner(), method, parameters);

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        long sender = ZNet.GetUID();
        var args = new object[] { sender }.Concat(parameters).ToArray();
        foreach (long peer in ZNet.instance.GetPeers(targetID))
            if (m_functions.TryGetValue(method, out Delegate f)) ZNet.instance.RunAsPeer(peer, () => f.DynamicInvoke(args));
    }
}

public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    public ZRoutedRpc() => instance = this;

    public void Register<T, U, V, B, K, M>(string name, Action<long, T, U, V, B, K, M> f) => m_functions[name] = f;

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (!m_functions.TryGetValue(methodName, out Delegate f)) return;
        var args = new object[] { ZNet.GetUID() }.Concat(parameters).ToArray();
        foreach (long peer in ZNet.instance.GetPeers(targetPeerID))
            ZNet.instance.RunAsPeer(peer, () => f.DynamicInvoke(args));
    }
}

public class ZNet : MonoBehaviour
{
    public enum ConnectionStatus { None, Connected = 2, ErrorDisconnected = 4 }

    public static ZNet instance;
    public static bool m_isServer = true;
    public static ConnectionStatus m_connectionStatus = ConnectionStatus.Connected;
    private static long s_uid = 1L;
    private double m_netTime = 2040.0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        new ZRoutedRpc();
    }

    private void Update() => m_netTime += Time.deltaTime;

    public static long GetUID() => s_uid;
    public static ConnectionStatus GetConnectionStatus() => m_connectionStatus;
    public double GetTimeSeconds() => m_netTime;

    // The peers are this process's own id and the owners of all players.
    public IEnumerable<long> GetPeers(long target)
    {
        var peers = new List<long> { s_uid };
        foreach (Player player in Player.GetAllPlayers())
        {
            long owner = player.m_nview.GetZDO().GetOwner();
            if (!peers.Contains(owner)) peers.Add(owner);
        }
        return target == ZNetView.Everybody ? peers : peers.Where(p => p == target);
    }

    // Runs an action as the given peer: its id is the local id and its player the local player.
    public void RunAsPeer(long peer, Action action)
    {
        long uid = s_uid;
        Player local = Player.m_localPlayer;
        s_uid = peer;
        Player.m_localPlayer = Player.GetAllPlayers().FirstOrDefault(p => p.m_nview.GetZDO().GetOwner() == peer) ?? (peer == uid ? local : null);
        try { action(); }
        finally { s_uid = uid; Player.m_localPlayer = local; }
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<ZDOID, ZNetView> m_instances = new Dictionary<ZDOID, ZNetView>();

    private void Awake() => instance = this;

    public void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo.m_uid] = view;
    public void RemoveInstance(ZDO zdo) { if (zdo != null) m_instances.Remove(zdo.m_uid); }
    public GameObject FindInstance(ZDOID id) => m_instances.TryGetValue(id, out ZNetView view) && view ? view.gameObject : null;
    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
    public GameObject SpawnObject(Vector3 position, Quaternion rotation, GameObject prefab)
    {
        // The rotation argument is ignored here, unlike the game's SpawnObject, which places the
        // object with it.
        GameObject go = Instantiate(prefab, null, false);
        go.transform.position = position;
        go.SetActive(true);
        return go;
    }
    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
}

// A byte buffer for saved data, as the game writes its profiles.
public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() { m_writer = new BinaryWriter(m_stream); m_reader = new BinaryReader(m_stream); }
    public ZPackage(byte[] data) : this() { m_stream.Write(data, 0, data.Length); m_stream.Position = 0; }

    public byte[] GetArray() => m_stream.ToArray();
    public void Write(int value) => m_writer.Write(value);
    public void Write(float value) => m_writer.Write(value);
    public void Write(string value) => m_writer.Write(value);
    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public string ReadString() => m_reader.ReadString();
}
