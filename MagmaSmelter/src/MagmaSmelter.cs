/*
 * Registers a smelting-station build piece and a coal item with Jotunn at plugin startup, then
 * adds metal conversions for that station and English display strings. Awake runs the steps in a
 * fixed order, and the two instance fields carry state between them: LoadBundle stores the asset
 * bundle that LoadAssets reads, and LoadAssets stores the coal prefab that AddAssets renders and
 * registers. The station's prefab name "p2_magma_smelter" links the piece, every conversion in
 * UpdateAssets and the localization key. The load steps catch and log their own exceptions, so
 * Awake still goes on to the next step.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;


namespace MagmaSmelter
{

    //Helps map what code apply to what mod and version.
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    //If mod versions are not compatible, we stop you from playing. Increment the version if breaking code changes occur.   
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    //Ensures jotunn is installed.
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    internal class MagmaSmelter : BaseUnityPlugin
    {
        // Mod Information
        public const string PluginGUID = "peldelia.MagmaSmelter";
        public const string PluginName = "Magma Smelter";
        public const string PluginVersion = "0.0.1";
        public static bool isModded = true;
        /// <summary>
        /// Set by LoadBundle and read by LoadAssets to build the piece and fetch the coal prefab.
        /// </summary>
        public AssetBundle MagmaSmelterBundle;
        /// <summary>
        /// Assigned only as the last statement of the try block in LoadAssets, so any earlier
        /// exception there leaves it null for AddAssets.
        /// </summary>
        public GameObject MagmaCoal;

        private void Awake()
        {
            //Load and register all custom assets and modify game with Jotunn
            new Harmony(PluginGUID).PatchAll(); //Ensures harmony functions are ran.
            LoadBundle();
            LoadAssets();
            // AddAssets has no try/catch, so an exception here is not logged like the earlier
            // steps and UpdateAssets, LoadStatusEffects and AddLocalizations do not run.
            AddAssets();
            UpdateAssets();
            LoadStatusEffects();
            AddLocalizations();
        }

        private void LoadBundle()
        {
            try
            {
                // Loads the bundle named "magma_smelter" from the resources embedded in this
                // plugin's own assembly.
                MagmaSmelterBundle = AssetUtils.LoadAssetBundleFromResources("magma_smelter", Assembly.GetExecutingAssembly());
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while loading bundle: {ex}");
            }
        }

        private void LoadAssets()
        {
            try
            {
                // p2_magma_smelter
                PieceConfig pieceConfig = new PieceConfig();
                // The piece is placed from the Hammer's table and needs a "blackforge" crafting
                // station.
                pieceConfig.CraftingStation = "blackforge";
                pieceConfig.PieceTable = "Hammer";
                // The arguments are item name, amount, amount per level and recover, so this costs
                // 20 BlackMarble, and recover set to true lets the materials come back when the
                // piece is removed.
                pieceConfig.AddRequirement(new RequirementConfig("BlackMarble", 20, 0, true));
                pieceConfig.AddRequirement(new RequirementConfig("Bronze", 10, 0, true));
                pieceConfig.AddRequirement(new RequirementConfig("p2_lava_stone", 20, 0, true));
                pieceConfig.AddRequirement(new RequirementConfig("VoidlingCore_DoD", 1, 0, true));

                // The prefab name passed here is the same string that UpdateAssets uses as each
                // conversion's Station, so renaming it means changing all of them; fixReference
                // asks Jotunn to resolve mock references in the prefab.
                CustomPiece magmaSmelter = new CustomPiece(MagmaSmelterBundle, "p2_magma_smelter", fixReference: true, pieceConfig);
                PieceManager.Instance.AddPiece(magmaSmelter);
                // Loaded from the same bundle and only stored here, because registration happens
                // in AddAssets.
                MagmaCoal = MagmaSmelterBundle.LoadAsset<GameObject>("p2_magma_coal");
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while loading assets: {ex}");
            }
        }

        private void AddAssets()
        {
            // We must render a new sprite for the item
            Sprite sprite = RenderManager.Instance.Render(MagmaCoal, RenderManager.IsometricRotation);
            // Overwrites the item's icons array with the single sprite just rendered, so the icon
            // comes from the prefab and not from a stored image.
            MagmaCoal.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new []{sprite};
            // Adding non-equipment items doesn't require anything special
            ItemManager.Instance.AddItem(new CustomItem(MagmaCoal, true));
        }


        private void UpdateAssets()
        {
            #region AddLavaRecipes

            // Each block maps one input item to one output for the custom station, so more than
            // one input can give the same metal: CopperOre and CopperScrap both become Copper.
            SmelterConversionConfig newSmelterConversionFlametalOre = new SmelterConversionConfig
            {
                Station = "p2_magma_smelter",
                FromItem = "FlametalOre",
                ToItem = "Flametal"
            };
            // Each conversion is wrapped in a CustomItemConversion and handed to Jotunn as soon as
            // it is built.
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(newSmelterConversionFlametalOre));

            SmelterConversionConfig newSmelterConversionFrometalOre = new SmelterConversionConfig
            {
                Station = "p2_magma_smelter",
                FromItem = "OreFrometal",
                ToItem = "FrometalBar"
            };
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(newSmelterConversionFrometalOre));

            SmelterConversionConfig newSmelterConversionTinOre = new SmelterConversionConfig
            {
                Station = "p2_magma_smelter",
                FromItem = "TinOre",
                ToItem = "Tin"
            };
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(newSmelterConversionTinOre));

            SmelterConversionConfig newSmelterConversionCopperOre = new SmelterConversionConfig
            {
                Station = "p2_magma_smelter",
                FromItem = "CopperOre",
                ToItem = "Copper"
            };
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(newSmelterConversionCopperOre));

            SmelterConversionConfig newSmelterConversionCopperScrap = new SmelterConversionConfig
            {
                Station = "p2_magma_smelter",
                FromItem = "CopperScrap",
                ToItem = "Copper"
            };
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(newSmelterConversionCopperScrap));
            
            SmelterConversionConfig newSmelterConversionIronScrap = new SmelterConversionConfig
            {
                Station = "p2_magma_smelter",
                FromItem = "IronScrap",
                ToItem = "Iron"
            };
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(newSmelterConversionIronScrap));

            SmelterConversionConfig newSmelterConversionSilverOre = new SmelterConversionConfig
            {
                Station = "p2_magma_smelter",
                FromItem = "SilverOre",
                ToItem = "Silver"
            };
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(newSmelterConversionSilverOre));

            SmelterConversionConfig newSmelterConversionBlackMetalScrap = new SmelterConversionConfig
            {
                Station = "p2_magma_smelter",
                FromItem = "BlackMetalScrap",
                ToItem = "BlackMetal"
            };
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(newSmelterConversionBlackMetalScrap));

            #endregion



        }
        


        /// <summary>
        /// Awake calls this, but the body is empty, so no status effect is registered.
        /// </summary>
        private void LoadStatusEffects()
        {
        }

        private void AddLocalizations()
        {
            // The instance is registered first and filled afterwards; AddTranslation adds to this
            // same object.
            CustomLocalization localization = new CustomLocalization();
            LocalizationManager.Instance.AddLocalization(localization);

            // The piece key is mapped to PluginName, so the station shows as "Magma Smelter"; the
            // other two keys give the coal item's name and description.
            localization.AddTranslation("English", new Dictionary<string, string>
            {
                {"p2_magma_smelter", PluginName},
                {"item_magma_coal", "Magma Coal"},
                {"item_magma_coal_description", "Compressed from the lava flows of the Ashlands, this coal burns hotter and faster in a Magma Smelter"}
            });
        }
    }
}
