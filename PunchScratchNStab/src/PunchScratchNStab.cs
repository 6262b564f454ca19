/*
 * Registers a game mod through BepInEx and Jotunn that adds seven weapon items from an embedded
 * asset bundle. Awake does all the work once at startup, in a fixed order: Harmony patches, then
 * loading the bundle into PSNS, then pulling prefabs into the static fields, then registering them
 * as items, and finally adding recipes and English names. Each step reads what an earlier one
 * stored, so the bundle must load before the prefabs, and the prefabs before the items are added.
 * The recipes link the items to each other only through prefab name strings.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace PunchScratchNStab
{
    /// <summary>
    /// The GUID, name and version constants below feed this attribute. NetworkCompatibility makes
    /// Jotunn require the mod on every connected peer, with versions matching down to the minor
    /// number.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    class PunchScratchNStab : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake.
        /// </summary>
        public const string PluginGUID = "peldelia.PunchScratchNStab";
        public const string PluginName = "Punch Scratch N Stab";
        public const string PluginVersion = "0.0.1";
        public static bool isModded = true;
        /// <summary>
        /// Holds the bundle after LoadBundle runs. It stays null if loading threw, and then the
        /// first LoadAsset call in LoadAssets fails.
        /// </summary>
        public AssetBundle PSNS;

        /// <summary>
        /// Prefabs shared by two methods: LoadAssets fills them and AddAssets wraps them as items.
        /// </summary>
        private static GameObject FireFistR;
        private static GameObject FireFistL;
        private static GameObject SwampFistL;
        private static GameObject SwampFistR;
        private static GameObject ColdFistL;
        private static GameObject ColdFistR;
        private static GameObject FrostKnife;

        private void Awake()
        {
            // PatchAll applies every Harmony patch class found in this assembly.
            new Harmony(PluginGUID).PatchAll();
            LoadBundle();
            LoadAssets(); //Load assets from bundle
            AddAssets(); //Configure prefab and add to itemmanager
            LoadStatusEffects();
            AddRecipes();
            AddLocalizations();
        }

        private void LoadBundle()
        {
            // Load asset bundle
            try
            {
                // Reads the bundle named punch_claw, which is embedded as a resource in this
                // assembly. A failure is logged rather than rethrown, so startup goes on to the
                // next step.
                PSNS = AssetUtils.LoadAssetBundleFromResources("punch_claw", Assembly.GetExecutingAssembly());
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"Exception caught while loading bundle: {ex}");
            }
        }

        private void LoadAssets()
        {
            // Load assets from bundle
            try
            {
                // These prefab names are also the item names that AddRecipes refers to.
                FireFistR = PSNS.LoadAsset<GameObject>("FireFistRight_PSNS");
                // If a name is not in the bundle, Unity returns null without throwing. If an
                // exception is thrown instead, the remaining assignments are skipped and those
                // fields keep their previous values.
                FireFistL = PSNS.LoadAsset<GameObject>("FireFistLeft_PSNS");

                SwampFistL = PSNS.LoadAsset<GameObject>("SwampClawLeft_PSNS");
                SwampFistR = PSNS.LoadAsset<GameObject>("SwampClawRight_PSNS");

                ColdFistL = PSNS.LoadAsset<GameObject>("ColdClawLeft_PSNS");
                ColdFistR = PSNS.LoadAsset<GameObject>("ColdClawRight_PSNS");

                FrostKnife = PSNS.LoadAsset<GameObject>("FrostKnife_PSNS");
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"Exception caught while loading assets: {ex}");
            }
            
        }

        private void AddAssets()
        {
            // The true argument asks Jotunn to replace mock references inside the prefab with the
            // real game objects.
            ItemManager.Instance.AddItem(new CustomItem(FireFistR, true));
            ItemManager.Instance.AddItem(new CustomItem(FireFistL, true));

            ItemManager.Instance.AddItem(new CustomItem(SwampFistL, true));
            ItemManager.Instance.AddItem(new CustomItem(SwampFistR, true));

            ItemManager.Instance.AddItem(new CustomItem(ColdFistL, true));
            ItemManager.Instance.AddItem(new CustomItem(ColdFistR, true));

            ItemManager.Instance.AddItem(new CustomItem(FrostKnife, true));
        }

        private void LoadStatusEffects()
        {
        }

        private void AddRecipes()
        {

            // Each recipe crafts one hand from its opposite hand. For example, one
            // FireFistLeft_PSNS at a level 4 forge yields FireFistRight_PSNS, and the next recipe
            // reverses the swap. RequirementConfig takes the item name, an amount of 1, 0 extra
            // per upgrade level, and true so the material is recovered when the item is
            // deconstructed.
            RecipeConfig recipeConfig = new RecipeConfig();
            recipeConfig.CraftingStation = "forge";
            recipeConfig.MinStationLevel = 4;
            recipeConfig.Item = "FireFistRight_PSNS";
            recipeConfig.AddRequirement(new RequirementConfig("FireFistLeft_PSNS", 1, 0, true));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig));

            // A fresh RecipeConfig is needed for each recipe, because AddRequirement appends to
            // the existing object and reusing it would carry the previous requirement over.
            recipeConfig = new RecipeConfig();
            recipeConfig.CraftingStation = "forge";
            recipeConfig.MinStationLevel = 4;
            recipeConfig.Item = "FireFistLeft_PSNS";
            recipeConfig.AddRequirement(new RequirementConfig("FireFistRight_PSNS", 1, 0, true));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig));



            // Same left/right swap pattern as above, applied to the swamp pair and then to the
            // cold pair.
            recipeConfig = new RecipeConfig();
            recipeConfig.CraftingStation = "forge";
            recipeConfig.MinStationLevel = 4;
            recipeConfig.Item = "SwampClawLeft_PSNS";
            recipeConfig.AddRequirement(new RequirementConfig("SwampClawRight_PSNS", 1, 0, true));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig));

            recipeConfig = new RecipeConfig();
            recipeConfig.CraftingStation = "forge";
            recipeConfig.MinStationLevel = 4;
            recipeConfig.Item = "SwampClawRight_PSNS";
            recipeConfig.AddRequirement(new RequirementConfig("SwampClawLeft_PSNS", 1, 0, true));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig));



            recipeConfig = new RecipeConfig();
            recipeConfig.CraftingStation = "forge";
            recipeConfig.MinStationLevel = 4;
            recipeConfig.Item = "ColdClawLeft_PSNS";
            recipeConfig.AddRequirement(new RequirementConfig("ColdClawRight_PSNS", 1, 0, true));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig));

            recipeConfig = new RecipeConfig();
            recipeConfig.CraftingStation = "forge";
            recipeConfig.MinStationLevel = 4;
            recipeConfig.Item = "ColdClawRight_PSNS";
            recipeConfig.AddRequirement(new RequirementConfig("ColdClawLeft_PSNS", 1, 0, true));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig));
        }

        // Add English localization for our custom items
        private void AddLocalizations()
        {
            // The keys below are translation tokens, which are separate from the prefab names used
            // in AddRecipes. Each item has a name key and a matching _description key.
            CustomLocalization localization = new CustomLocalization();
            LocalizationManager.Instance.AddLocalization(localization);

            localization.AddTranslation("English", new Dictionary<string, string>()
            {
                {"item_coldclaw_L", "Tundra Blades (left)"},
                {"item_coldclaw_L_description", "Put fun words here."},
                {"item_coldclaw_R", "Tundra Blades (right)"},
                {"item_coldclaw_R_description", "Put fun words here."},
                {"item_firefist_L","Demon Claws (left)"},
                {"item_firefist_L_description", "Put fun words here"},
                {"item_firefist_R", "Demon Claws (right)"},
                {"item_firefist_R_description", "Put fun words here"},
                {"item_swampclaw_L", "Hulking Smasher (left)"},
                {"item_swampclaw_L_description", "Put fun words here"},
                {"item_swampclaw_R", "Hulking Smasher (right)"},
                {"item_swampclaw_R_description", "Put fun words here"},
                {"item_frost_knife", "Coldheart"},
                { "item_frost_knife_description", "Put fun words here"}

            });
        }
    }
}
