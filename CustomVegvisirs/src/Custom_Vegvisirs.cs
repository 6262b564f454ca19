/*
 * Registers six extra location prefabs with the world generator when the plugin starts. Awake
 * applies this assembly's Harmony patches, loads an asset bundle embedded in the DLL, then pulls
 * one prefab per colour from it. Each prefab is paired with a LocationConfig that limits it to one
 * biome and is handed to Jotunn's ZoneManager. LoadBundle must run before LoadAssets, because
 * LoadAssets reads the bundle field that LoadBundle fills.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using UnityEngine;
using static Vegvisir;

namespace CustomVegvisirs
{
    /// <summary>
    /// Jotunn checks this plugin during connection: every peer must have it, and the major and
    /// minor parts of PluginVersion must match.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    internal class Custom_Vegvisirs : BaseUnityPlugin
    {
        public const string PluginGUID = "peldelia.CustomVegvisirs";
        public const string PluginName = "Custom Vegvisirs";
        public const string PluginVersion = "0.0.1";

        /// <summary>
        /// Set by LoadBundle and read by LoadAssets; it stays null if the bundle fails to load.
        /// </summary>
        public AssetBundle CustomVegvisirAssets;

        public static bool isModded = true;

        /// <summary>
        /// The order matters: the prefabs can only be read once the bundle is loaded.
        /// </summary>
        private void Awake()
        {
            new Harmony(PluginGUID).PatchAll();
            LoadBundle();
            LoadAssets();
        }

        private void LoadBundle()
        {
            try
            {
                // The bundle is found by the resource name "custom_vegvisirs" inside this
                // assembly.
                CustomVegvisirAssets = AssetUtils.LoadAssetBundleFromResources("custom_vegvisirs", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch (Exception ex)
            {
                // The exception is logged rather than rethrown, so Awake goes on to LoadAssets
                // with a null bundle.
                Logger.LogWarning($"Exception caught while loading bundle: {ex}");
            }
        }

        private void LoadAssets()
        {
            // One try covers all six registrations, so an exception at any step skips the ones
            // after it. A null bundle fails at the first LoadAsset call, and nothing is
            // registered.
            try
            {
                GameObject blue_vegvisir = CustomVegvisirAssets.LoadAsset<GameObject>("cv_blue_vegvisir");
                // Only this config sets MinDistance and MaxDistance, so blue spawns lie between
                // 1000 and 7000 units out. The other five have no distance band. Every config asks
                // for up to 50 copies, at least 200 units apart, in the Median part of its biome.
                LocationConfig vegvisirConfig0 = new LocationConfig
                {
                    Biome = Heightmap.Biome.BlackForest,
                    BiomeArea = Heightmap.BiomeArea.Median,
                    Quantity = 50,
                    MinDistance = 1000f,
                    MaxDistance = 7000f,
                    MinAltitude = 1f,
                    Priotized = true,
                    MinDistanceFromSimilar = 200f,
                    RandomRotation = true
                };
                // The prefab and its config are queued with ZoneManager as a custom location.
                ZoneManager.Instance.AddCustomLocation(new CustomLocation(blue_vegvisir, true, vegvisirConfig0));

                GameObject green_vegvisir = CustomVegvisirAssets.LoadAsset<GameObject>("cv_green_vegvisir");
                // The swamp variant sets MinAltitude to 0 rather than 1, so it may be placed at a
                // lower height than most.
                LocationConfig vegvisirConfig1 = new LocationConfig
                {
                    Biome = Heightmap.Biome.Swamp,
                    BiomeArea = Heightmap.BiomeArea.Median,
                    Quantity = 50,
                    MinAltitude = 0f,
                    Priotized = true,
                    MinDistanceFromSimilar = 200f,
                    RandomRotation = true
                };
                ZoneManager.Instance.AddCustomLocation(new CustomLocation(green_vegvisir, true, vegvisirConfig1));

                GameObject cyan_vegvisir = CustomVegvisirAssets.LoadAsset<GameObject>("cv_cyan_vegvisir");
                // The mountain variant needs an altitude of at least 100.
                LocationConfig vegvisirConfig2 = new LocationConfig
                {
                    Biome = Heightmap.Biome.Mountain,
                    BiomeArea = Heightmap.BiomeArea.Median,
                    Quantity = 50,
                    MinAltitude = 100f,
                    Priotized = true,
                    MinDistanceFromSimilar = 200f,
                    RandomRotation = true
                };
                ZoneManager.Instance.AddCustomLocation(new CustomLocation(cyan_vegvisir, true, vegvisirConfig2));

                GameObject pink_vegvisir = CustomVegvisirAssets.LoadAsset<GameObject>("cv_pink_vegvisir");
                LocationConfig vegvisirConfig3 = new LocationConfig
                {
                    Biome = Heightmap.Biome.Plains,
                    BiomeArea = Heightmap.BiomeArea.Median,
                    Quantity = 50,
                    MinAltitude = 1f,
                    Priotized = true,
                    MinDistanceFromSimilar = 200f,
                    RandomRotation = true
                };
                ZoneManager.Instance.AddCustomLocation(new CustomLocation(pink_vegvisir, true, vegvisirConfig3));

                GameObject purple_vegvisir = CustomVegvisirAssets.LoadAsset<GameObject>("cv_purple_vegvisir");
                LocationConfig vegvisirConfig4 = new LocationConfig
                {
                    Biome = Heightmap.Biome.DeepNorth,
                    BiomeArea = Heightmap.BiomeArea.Median,
                    Quantity = 50,
                    MinAltitude = 1f,
                    Priotized = true,
                    MinDistanceFromSimilar = 200f,
                    RandomRotation = true
                };
                ZoneManager.Instance.AddCustomLocation(new CustomLocation(purple_vegvisir, true, vegvisirConfig4));

                GameObject red_vegvisir = CustomVegvisirAssets.LoadAsset<GameObject>("cv_red_vegvisir");
                LocationConfig vegvisirConfig5 = new LocationConfig
                {
                    Biome = Heightmap.Biome.AshLands,
                    BiomeArea = Heightmap.BiomeArea.Median,
                    Quantity = 50,
                    MinAltitude = 1f,
                    Priotized = true,
                    MinDistanceFromSimilar = 200f,
                    RandomRotation = true
                };
                ZoneManager.Instance.AddCustomLocation(new CustomLocation(red_vegvisir, true, vegvisirConfig5));
            }
            catch (Exception ex)
            {
                // The remaining prefabs are skipped and only a warning is logged, so the plugin
                // keeps running.
                Logger.LogWarning($"Exception caught while loading assets: {ex}");
            }
        }
    }
}
