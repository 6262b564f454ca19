// Stand-in for the game's own assembly (global namespace), which cannot be had here: the types, fields and
// methods that the five plugins name, shaped as their callers use them, with plain bodies. The world's
// singletons are set in their Awake. What the plugins' patches call does its work: SEMan keeps the effects
// added by name, an Inventory knows its room, and PickupPrefab puts the stack into it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    /// <summary>
    /// Only sets the singleton in this stub; the game's Awake also builds its lookup of prefabs by
    /// name hash.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    /// <summary>
    /// Only sets the singleton in this stub; the game's Awake also builds its lookup of items by
    /// name hash.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public class ZoneLocation
    {
        public string m_prefabName;
        public bool m_enable = true;
        public Heightmap.Biome m_biome;
        public Heightmap.BiomeArea m_biomeArea;
        public int m_quantity;
        /// <summary>
        /// The band of distances from the world's centre, in world units (metres, the world's radius being
        /// 10000), in which a zone may take this location; 0 leaves that side open.
        /// </summary>
        public float m_minDistance;
        public float m_maxDistance;
        public float m_minAltitude;
        public bool m_prioritized;
        public float m_minDistanceFromSimilar;
        public bool m_randomRotation;
    }

    public static ZoneSystem instance;
    public List<ZoneLocation> m_locations = new List<ZoneLocation>();

    private void Awake()
    {
        instance = this;
    }
}

public class Heightmap : MonoBehaviour
{
    public enum Biome
    {
        None,
        BlackForest,
        Swamp,
        Mountain,
        Plains,
        DeepNorth,
        AshLands
    }

    public enum BiomeArea
    {
        Edge,
        Median
    }
}

public class Vegvisir : MonoBehaviour
{
}

public class HitData
{
    public enum DamageModifier
    {
        Normal,
        VeryWeak
    }

    public struct DamageTypes
    {
        public float m_blunt;
        public float m_frost;
        public float m_lightning;
    }

    public struct DamageModifiers
    {
        public DamageModifier m_poison;
    }
}

public class Skills
{
    public enum SkillType
    {
        None,
        ElementalMagic,
        BloodMagic
    }
}

public class Attack
{
    public float m_attackHeight;
    public float m_projectileAccuracy;
    public float m_projectileAccuracyMin;
    public float m_damageMultiplier = 1f;
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public Sprite[] m_icons;
            public HitData.DamageTypes m_damages;
            public Attack m_attack = new Attack();
            public string m_setName;
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public float m_armor;
            public float m_eitrRegenModifier;
            public Skills.SkillType m_skillType;
        }

        public SharedData m_shared = new SharedData();
    }

    public ItemData m_itemData = new ItemData();
}

public class StatusEffect : ScriptableObject
{
    public float m_ttl;
    public Sprite m_icon;
}

public class SE_Stats : StatusEffect
{
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_speedModifier;
}

public class SE_Shield : StatusEffect
{
    public float m_absorbDamage;
}

public class CraftingStation : MonoBehaviour
{
}

public class StationExtension : MonoBehaviour
{
    public CraftingStation m_craftingStation;
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public int m_amountPerLevel;
        public bool m_recover;
    }

    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Smelter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

public class CookingStation : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

public class Trader : MonoBehaviour
{
    public class TradeItem
    {
        public ItemDrop m_prefab;
    }

    public List<TradeItem> m_items = new List<TradeItem>();
}

public class DropTable
{
    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
    }

    public List<DropData> m_drops = new List<DropData>();
    public float m_dropChance = 1f;
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class MineRock : MonoBehaviour
{
    public DropTable m_dropItems = new DropTable();
    public int m_minToolTier;
}

public class MineRock5 : MonoBehaviour
{
    public DropTable m_dropItems = new DropTable();
    public int m_minToolTier;
}

public class Pickable : MonoBehaviour
{
    public DropTable m_extraDrops = new DropTable();
}

public class Aoe : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public HitData.DamageTypes m_damagePerLevel;
}

public class SpawnAbility : MonoBehaviour
{
    public int m_minToSpawn;
    public int m_maxToSpawn;
    public int m_maxSpawned;
}

public class Projectile : MonoBehaviour
{
    public float m_spawnOnHitChance;
}

public class MonsterAI : MonoBehaviour
{
    public string m_spawnMessage;
    public string m_deathMessage;
}

public class SEMan
{
    private readonly HashSet<string> m_statusEffects = new HashSet<string>();

    public bool HaveStatusEffect(string name) => m_statusEffects.Contains(name);

    /// <summary>
    /// Only records the name, ignoring resetTime, itemLevel and skillLevel. The game instead builds
    /// the effect from ObjectDB, and with resetTime set it restarts an effect that is already
    /// running.
    /// </summary>
    public void AddStatusEffect(string name, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f) => m_statusEffects.Add(name);

    public void RemoveStatusEffect(string name, bool quiet = false) => m_statusEffects.Remove(name);
}

public class Inventory
{
    private readonly int m_slots;
    private readonly Dictionary<GameObject, int> m_stacks = new Dictionary<GameObject, int>();

    public Inventory(int width, int height)
    {
        m_slots = width * height;
    }

    /// <summary>
    /// A stack joins the slot that holds its kind, else takes a free slot.
    /// </summary>
    public bool CanAddItem(GameObject prefab, int stack = -1) => m_stacks.ContainsKey(prefab) || m_stacks.Count < m_slots;

    public void AddItem(GameObject prefab, int stack)
    {
        m_stacks.TryGetValue(prefab, out var had);
        m_stacks[prefab] = had + stack;
    }

    public int CountItems(string name) => m_stacks.Where(pair => pair.Key.name == name).Sum(pair => pair.Value);
}

public class Character : MonoBehaviour
{
    public enum Faction
    {
        Players,
        Demon
    }

    public Faction m_faction;
    public HitData.DamageModifiers m_damageModifiers;
    public float m_health = 10f;
    public float m_staggerDamageFactor;
    public string m_defeatSetGlobalKey = "";
    private readonly SEMan m_seman = new SEMan();

    public SEMan GetSEMan() => m_seman;
}

public class Humanoid : Character
{
    protected Inventory m_inventory = new Inventory(8, 4);

    public Inventory GetInventory() => m_inventory;

    /// <summary>
    /// Adds the count straight to the stacks, ignoring autoequip and checking no room, so the
    /// default 0 adds an entry of 0. The game instead instantiates the prefab, treats 0 as the
    /// prefab's own stack, and picks the item up, which can fail for lack of room.
    /// </summary>
    public void PickupPrefab(GameObject prefab, int stackSize = 0, bool autoequip = true) => m_inventory.AddItem(prefab, stackSize);
}

public class Player : Humanoid
{
    public void FixedUpdate()
    {
    }
}

public class InventoryGui : MonoBehaviour
{
    public void DoCrafting(Player player)
    {
    }
}

public class Fish : MonoBehaviour
{
    public void Pickup(Humanoid character)
    {
    }
}

public class CharacterAnimEvent : MonoBehaviour
{
    public Character m_character;
    public Animator m_animator;

    public void FixedUpdate()
    {
    }
}
