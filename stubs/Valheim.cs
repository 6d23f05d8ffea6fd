// Stand-in for the game Valheim: network view and ZDO for one player who owns all, scene and item database, pieces, effects, biomes, wards, localization, and the game's start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

public interface Hoverable { string GetHoverText(); string GetHoverName(); }
public interface Interactable { bool Interact(Humanoid user, bool hold, bool alt); bool UseItem(Humanoid user, ItemDrop.ItemData item); }
public class Humanoid : MonoBehaviour { }
public class Destructible : MonoBehaviour { }
public class CraftingStation : MonoBehaviour { }
public class PieceTable { public List<GameObject> m_pieces = new List<GameObject>(); }

public class Piece : MonoBehaviour
{
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public class Requirement { public ItemDrop m_resItem; public int m_amount, m_extraAmountOnlyOneIngredient, m_amountPerLevel; public bool m_recover; }
}

public class ItemDrop : MonoBehaviour
{
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();
    public ItemData m_itemData = new ItemData();
    /// <summary>
    /// Instances are added on Awake and never removed, so destroyed drops stay counted. The game
    /// takes them off its list when they are destroyed.
    /// </summary>
    private void Awake() => s_instances.Add(this);
    public class ItemData { public SharedData m_shared = new SharedData(); public class SharedData { public PieceTable m_buildPieces; } }
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];
    /// <summary>
    /// Ignores the parent, scale and variant arguments and each effect's m_variant, which the
    /// game's EffectList applies.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent, float scale, int variant) => this.m_effectPrefabs.Where(effect => effect.m_enabled).Select(effect => UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot)).ToArray();
    public class EffectData { public GameObject m_prefab; public bool m_enabled; public int m_variant; }
}

public class Heightmap : MonoBehaviour
{
    [Flags] public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16 }
    private static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();
    public Biome m_biome;
    private void Awake() => s_heightmaps.Add(this);
    public static Biome FindBiome(Vector3 point) => s_heightmaps.FirstOrDefault(tile => Math.Abs(point.x - tile.transform.position.x) <= 32f && Math.Abs(point.z - tile.transform.position.z) <= 32f)?.m_biome ?? Biome.None;
}

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();
    public float m_radius = 10f;
    private void Awake() => s_allAreas.Add(this);
    /// <summary>
    /// Any ward whose radius plus the given radius reaches the point denies access, whoever placed
    /// it, and flash and wardCheck are ignored. The game lets permitted players in.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck) => !s_allAreas.Any(area => area && (area.transform.position - point).magnitude <= area.m_radius + radius);
}

public class Localization
{
    public static Localization instance { get; } = new Localization();
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();
    public void AddWord(string key, string word) => this.m_words[key] = word;
    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", match => this.m_words.GetValueOrDefault(match.Groups[1].Value, match.Value));
}

public static class Utils
{
    public static Transform FindChild(Transform parent, string name)
    {
        foreach (Transform child in parent.m_children)
            if ((child.gameObject.name == name ? child : FindChild(child, name)) is Transform found) return found;
        return null;
    }
}

public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str) => str.Aggregate(5381, (hash, c) => hash * 33 + c);
}

public class ZDO
{
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    public long GetLong(int hash, long defaultValue) => this.Get(hash, defaultValue);
    public int GetInt(int hash, int defaultValue) => this.Get(hash, defaultValue);
    public float GetFloat(int hash, float defaultValue) => this.Get(hash, defaultValue);
    public void Set<T>(int hash, T value, bool okForNotOwner = false) => this.m_values[hash] = value;
    private T Get<T>(int hash, T defaultValue) => this.m_values.TryGetValue(hash, out object value) ? (T)value : defaultValue;
}

public static class ZDOVars
{
    public static readonly int s_lastTime = "lastTime".GetStableHashCode(), s_level = "level".GetStableHashCode(), s_product = "product".GetStableHashCode();
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    private static readonly long s_localPeer = Environment.ProcessId;
    private ZDO m_zdo;
    private readonly Dictionary<string, Action<long>> m_functions = new Dictionary<string, Action<long>>();
    private void Awake() => this.m_zdo = new ZDO();
    public ZDO GetZDO() => this.m_zdo;
    public bool IsValid() => this.m_zdo != null;
    /// <summary>
    /// Every valid view counts as owned by this process.
    /// </summary>
    public bool IsOwner() => this.IsValid();
    public void Register(string name, Action<long> function) => this.m_functions[name] = function;
    public void InvokeRPC(string method, params object[] parameters) => this.InvokeRPC(Everybody, method, parameters);
    /// <summary>
    /// Calls the handler registered under the method name at once, in this process, with this
    /// process as sender, whatever the target. In the game, the call goes over the network to the
    /// targeted peers.
    /// </summary>
    public void InvokeRPC(long targetPeerID, string method, params object[] parameters) => this.m_functions[method](s_localPeer);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private void Awake() => instance = this;
    public DateTime GetTime() => DateTime.UnixEpoch.AddSeconds(UnityEngine.Time.time);
}

public class ZNetScene : MonoBehaviour
{
    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private void Awake() { foreach (GameObject prefab in this.m_prefabs) this.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab; }
    public GameObject GetPrefab(string name) => this.m_namedPrefabs.GetValueOrDefault(name.GetStableHashCode());
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();
    private void Awake() { instance = this; this.UpdateItemHashes(); }
    public void UpdateItemHashes() { this.m_itemByHash.Clear(); foreach (GameObject item in this.m_items) this.m_itemByHash[item.name.GetStableHashCode()] = item; }
    public GameObject GetItemPrefab(string name) => this.m_itemByHash.GetValueOrDefault(name.GetStableHashCode());
}

public static class Game
{
    /// <summary>Loads scene main with the game's content; its ObjectDB wakes before its ZNetScene. Returns the scene.</summary>
    public static ZNetScene Start()
    {
        SceneManager.LoadScene("main");
        Localization.instance.AddWord("KEY_Use", "E");
        var main = new GameObject("_GameMain");
        main.SetActive(false);
        main.AddComponent<ZNet>();
        ObjectDB objectDB = main.AddComponent<ObjectDB>();
        ZNetScene scene = main.AddComponent<ZNetScene>();
        GameObject hammer = Prefab("Hammer", typeof(ItemDrop));
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = new PieceTable();
        objectDB.m_items.AddRange(new[] { "Iron", "DeerHide", "LeatherScraps", "FineWood", "Guck" }.Select(name => Prefab(name, typeof(ItemDrop))).Append(hammer));
        scene.m_prefabs.AddRange(new[] { Prefab("piece_workbench", typeof(CraftingStation)), Prefab("sfx_pickable_pick"), Prefab("vfx_pickable_pick"), Prefab("GuckSack", typeof(Destructible), typeof(Collider)) });
        main.SetActive(true);
        foreach (var (x, biome) in new[] { (0f, Heightmap.Biome.Meadows), (64f, Heightmap.Biome.Swamp), (-64f, Heightmap.Biome.Mountain) })
        {
            Heightmap tile = new GameObject("Heightmap").AddComponent<Heightmap>();
            tile.m_biome = biome;
            tile.transform.position = new Vector3(x, 0f, 0f);
        }
        return scene;
    }

    private static GameObject Prefab(string name, params Type[] components)
    {
        var prefab = new GameObject(name) { m_asset = true };
        foreach (Type component in components) prefab.AddComponent(component);
        return prefab;
    }
}
