// Stand-in for the Jotunn mod library, which cannot be had here: a small replacement written from the calls
// of the five plugins. It keeps what they register and puts it into the game's world when the world wakes
// (Harmony postfixes on ZNetScene, ObjectDB and ZoneSystem Awake), raising its events there. A name that the
// world does not hold is logged as a warning that names it. Prefabs are used as they stand: the placeholder
// bundles hold no mock references to fix. The renderer is not rebuilt: RenderManager gives a blank sprite.
// NetworkCompatibility is declared data: the handshake belongs to the game's server, which is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    [BepInPlugin(ModGuid, "Jotunn", "1.0.0")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";

        private void Awake()
        {
            new Harmony(ModGuid).PatchAll(typeof(Main).Assembly);
        }
    }

    public static class Logger
    {
        private static readonly ManualLogSource Log = new ManualLogSource("Jotunn");

        public static void LogWarning(object data) => Log.LogWarning(data);
    }
}

namespace Jotunn.Extensions
{
    public static class GameObjectExtensions
    {
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        public static AssetBundle LoadAssetBundleFromResources(string bundleName, Assembly resourceAssembly) =>
            AssetBundle.LoadFromStream(resourceAssembly.GetManifestResourceStream(
                resourceAssembly.GetManifestResourceNames().First(resource => resource.EndsWith(bundleName))));
    }

    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness)
        {
            Level = level;
            Strictness = strictness;
        }

        public CompatibilityLevel Level { get; }
        public VersionStrictness Strictness { get; }
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }

        internal Piece.Requirement GetRequirement() => new Piece.Requirement
        {
            m_resItem = Managers.PrefabManager.Cache.Find<ItemDrop>(Item),
            m_amount = Amount,
            m_amountPerLevel = AmountPerLevel,
            m_recover = Recover
        };
    }

    /// <summary>
    /// What a piece and a recipe both have: the station they need and their requirements.
    /// </summary>
    public abstract class CraftingConfig
    {
        public string CraftingStation { get; set; }
        public List<RequirementConfig> Requirements { get; } = new List<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirement) => Requirements.Add(requirement);

        internal Piece.Requirement[] GetRequirements() => Requirements.Select(requirement => requirement.GetRequirement()).ToArray();
    }

    public class PieceConfig : CraftingConfig
    {
        public string PieceTable { get; set; }
    }

    public class RecipeConfig : CraftingConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; } = 1;
        public int MinStationLevel { get; set; } = 1;
    }

    public class ConversionConfig
    {
        public string Station { get; set; }
        public string FromItem { get; set; }
        public string ToItem { get; set; }
    }

    public class SmelterConversionConfig : ConversionConfig
    {
    }

    public class CookingConversionConfig : ConversionConfig
    {
        public float CookTime { get; set; }
    }

    public class LocationConfig
    {
        public Heightmap.Biome Biome { get; set; }
        public Heightmap.BiomeArea BiomeArea { get; set; }
        public int Quantity { get; set; }
        public float MinDistance { get; set; }
        public float MaxDistance { get; set; }
        public float MinAltitude { get; set; }
        public bool Priotized { get; set; }
        public float MinDistanceFromSimilar { get; set; }
        public bool RandomRotation { get; set; }
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public CustomItem(GameObject itemPrefab, bool fixReference)
        {
            ItemPrefab = itemPrefab;
        }

        public GameObject ItemPrefab { get; }
    }

    public class CustomPiece
    {
        public CustomPiece(AssetBundle assetBundle, string assetName, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = assetBundle.LoadAsset<GameObject>(assetName);
            Config = pieceConfig;
        }

        public GameObject PiecePrefab { get; }
        public PieceConfig Config { get; }
    }

    public class CustomRecipe
    {
        public CustomRecipe(RecipeConfig recipeConfig)
        {
            Config = recipeConfig;
        }

        public RecipeConfig Config { get; }
    }

    public class CustomItemConversion
    {
        public CustomItemConversion(ConversionConfig config)
        {
            Config = config;
        }

        public ConversionConfig Config { get; }
    }

    public class CustomStatusEffect
    {
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
        }

        public StatusEffect StatusEffect { get; }
    }

    public class CustomLocation
    {
        public CustomLocation(GameObject exteriorPrefab, bool fixReference, LocationConfig locationConfig)
        {
            Prefab = exteriorPrefab;
            Config = locationConfig;
        }

        public GameObject Prefab { get; }
        public LocationConfig Config { get; }
    }

    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            if (!languages.TryGetValue(language, out var table))
            {
                languages[language] = table = new Dictionary<string, string>();
            }
            foreach (var translation in translations)
            {
                table[translation.Key] = translation.Value;
            }
        }

        internal string Translate(string language, string word) =>
            languages.TryGetValue(language, out var table) && table.TryGetValue(word, out var text) ? text : null;
    }
}

namespace Jotunn.Managers
{
    [HarmonyPatch]
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;
        public static event Action OnPrefabsRegistered;

        public GameObject GetPrefab(string name) => Cache.GetPrefab<GameObject>(name);

        public static class Cache
        {
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object =>
                Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(prefab => prefab.name == name);

            internal static T Find<T>(string name) where T : UnityEngine.Object
            {
                var prefab = GetPrefab<T>(name);
                if (prefab == null)
                {
                    Logger.LogWarning($"{typeof(T).Name} '{name}' is not in the world");
                }
                return prefab;
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake"), HarmonyPostfix]
        private static void RegisterPrefabs(ZNetScene __instance)
        {
            OnVanillaPrefabsAvailable?.Invoke();
            __instance.m_prefabs.AddRange(ItemManager.Instance.Items.Select(item => item.ItemPrefab));
            __instance.m_prefabs.AddRange(PieceManager.Instance.Pieces.Select(piece => piece.PiecePrefab));
            OnPrefabsRegistered?.Invoke();
        }
    }

    [HarmonyPatch]
    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public static event Action OnItemsRegistered;

        internal readonly List<CustomItem> Items = new List<CustomItem>();
        private readonly List<CustomRecipe> recipes = new List<CustomRecipe>();
        private readonly List<CustomItemConversion> conversions = new List<CustomItemConversion>();
        private readonly List<CustomStatusEffect> statusEffects = new List<CustomStatusEffect>();

        public void AddItem(CustomItem customItem) => Items.Add(customItem);

        public void AddRecipe(CustomRecipe customRecipe) => recipes.Add(customRecipe);

        public void AddItemConversion(CustomItemConversion conversion) => conversions.Add(conversion);

        public void AddStatusEffect(CustomStatusEffect customStatusEffect) => statusEffects.Add(customStatusEffect);

        [HarmonyPatch(typeof(ObjectDB), "Awake"), HarmonyPostfix]
        private static void RegisterItems(ObjectDB __instance)
        {
            __instance.m_items.AddRange(Instance.Items.Select(item => item.ItemPrefab));
            __instance.m_StatusEffects.AddRange(Instance.statusEffects.Select(statusEffect => statusEffect.StatusEffect));
            __instance.m_recipes.AddRange(Instance.recipes.Select(recipe => CreateRecipe(recipe.Config)));
            Instance.conversions.ForEach(conversion => AddConversion(conversion.Config));
            PieceManager.Instance.AddToPieceTables();
            OnItemsRegistered?.Invoke();
        }

        private static Recipe CreateRecipe(RecipeConfig config)
        {
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = $"Recipe_{config.Item}";
            recipe.m_item = PrefabManager.Cache.Find<ItemDrop>(config.Item);
            recipe.m_amount = config.Amount;
            recipe.m_craftingStation = PrefabManager.Cache.Find<CraftingStation>(config.CraftingStation);
            recipe.m_minStationLevel = config.MinStationLevel;
            recipe.m_resources = config.GetRequirements();
            return recipe;
        }

        /// <summary>
        /// A conversion whose station the world does not hold is left out.
        /// </summary>
        private static void AddConversion(ConversionConfig config)
        {
            var from = PrefabManager.Cache.Find<ItemDrop>(config.FromItem);
            var to = PrefabManager.Cache.Find<ItemDrop>(config.ToItem);
            if (config is CookingConversionConfig cooking)
            {
                PrefabManager.Cache.Find<CookingStation>(config.Station)?.m_conversion
                    .Add(new CookingStation.ItemConversion { m_from = from, m_to = to, m_cookTime = cooking.CookTime });
            }
            else
            {
                PrefabManager.Cache.Find<Smelter>(config.Station)?.m_conversion.Add(new Smelter.ItemConversion { m_from = from, m_to = to });
            }
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        internal readonly List<CustomPiece> Pieces = new List<CustomPiece>();

        public void AddPiece(CustomPiece customPiece) => Pieces.Add(customPiece);

        /// <summary>
        /// A piece whose table the world does not hold is left out.
        /// </summary>
        internal void AddToPieceTables()
        {
            foreach (var customPiece in Pieces)
            {
                var table = PrefabManager.Cache.Find<PieceTable>(customPiece.Config.PieceTable);
                if (table == null)
                {
                    continue;
                }
                var piece = customPiece.PiecePrefab.GetComponent<Piece>();
                piece.m_craftingStation = PrefabManager.Cache.Find<CraftingStation>(customPiece.Config.CraftingStation);
                piece.m_resources = customPiece.Config.GetRequirements();
                table.m_pieces.Add(customPiece.PiecePrefab);
            }
        }
    }

    [HarmonyPatch]
    public class ZoneManager
    {
        public static ZoneManager Instance { get; } = new ZoneManager();

        public static event Action OnVanillaLocationsAvailable;

        private readonly List<CustomLocation> locations = new List<CustomLocation>();

        public void AddCustomLocation(CustomLocation customLocation) => locations.Add(customLocation);

        public ZoneSystem.ZoneLocation GetZoneLocation(string name) =>
            ZoneSystem.instance.m_locations.FirstOrDefault(location => location.m_prefabName == name);

        [HarmonyPatch(typeof(ZoneSystem), "Awake"), HarmonyPostfix]
        private static void RegisterLocations(ZoneSystem __instance)
        {
            OnVanillaLocationsAvailable?.Invoke();
            __instance.m_locations.AddRange(Instance.locations.Select(location => new ZoneSystem.ZoneLocation
            {
                m_prefabName = location.Prefab.name,
                m_biome = location.Config.Biome,
                m_biomeArea = location.Config.BiomeArea,
                m_quantity = location.Config.Quantity,
                m_minDistance = location.Config.MinDistance,
                m_maxDistance = location.Config.MaxDistance,
                m_minAltitude = location.Config.MinAltitude,
                m_prioritized = location.Config.Priotized,
                m_minDistanceFromSimilar = location.Config.MinDistanceFromSimilar,
                m_randomRotation = location.Config.RandomRotation
            }));
        }
    }

    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();

        /// <summary>
        /// This is the all-zero quaternion, which Render ignores here, whereas in Jotunn it is a
        /// fixed isometric viewing angle for rendered icons.
        /// </summary>
        public static readonly Quaternion IsometricRotation = new Quaternion();

        /// <summary>
        /// The renderer is not rebuilt: the icon is a blank sprite named after the prefab.
        /// </summary>
        public Sprite Render(GameObject target, Quaternion rotation) => new Sprite { name = target.name };
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly List<CustomLocalization> localizations = new List<CustomLocalization>();

        public void AddLocalization(CustomLocalization customLocalization) => localizations.Add(customLocalization);

        /// <summary>
        /// The game's language here is English; a word with no translation stands as it is.
        /// </summary>
        public string TryTranslate(string word) =>
            localizations.Select(localization => localization.Translate("English", word)).FirstOrDefault(text => text != null) ?? word;
    }
}
