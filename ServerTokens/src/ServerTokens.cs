/*
 * Registers eight token items with the game when the plugin starts. Awake applies the Harmony
 * patches, loads an embedded asset bundle, and stores one prefab per token in static fields. It
 * then turns each prefab into a Jotunn custom item and adds English names and descriptions keyed
 * by the asset names. Each step reads what the step before it stored, so the call order in Awake
 * must stay as it is. A loading failure is logged rather than thrown, so startup continues.
 */
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Collections.Generic;
using UnityEngine;
using BepInEx.Configuration;
using System;
using System.Reflection;
using UnityEngine.TestTools;
using HarmonyLib;

namespace ServerTokens
{
    /// <summary>
    /// Jotunn checks this mod when a client connects: the server and every client must have it.
    /// With Minor strictness their major and minor version numbers must match, while patch numbers
    /// may differ.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class ServerTokens : BaseUnityPlugin
    {
        public const string PluginGUID = "peldelia.ServerTokens";
        public const string PluginName = "Server Tokens";
        /// <summary>
        /// Under Minor strictness, raising this to 0.1.0 would stop 0.0.x clients from joining,
        /// while 0.0.3 would not.
        /// </summary>
        public const string PluginVersion = "0.0.2";

        public AssetBundle ServerTokensAssets;
        /// <summary>
        /// The token prefabs are static and only LoadAssets sets them. A prefab stays null if its
        /// load never happens.
        /// </summary>
        private static GameObject Copper;
        private static GameObject Bronze;
        private static GameObject Gold;
        private static GameObject Silver;
        private static GameObject Platinum;
        private static GameObject Mithril;
        private static GameObject Orichalcum;
        private static GameObject Adamantium;

        public static bool isModded = true;

        private void Awake()
        {
            // Applies every Harmony patch class in this assembly, and uses the plugin GUID as the
            // Harmony id.
            new Harmony(PluginGUID).PatchAll();

            // These steps depend on their order: assets come from the bundle, and items are built
            // from the loaded assets.
            LoadBundle();
            // If LoadBundle failed, ServerTokensAssets is still null here, so the first LoadAsset
            // call throws and LoadAssets ends in its own catch.
            LoadAssets();
            addTokens();
            addLocalizations();
        }

        private void LoadBundle()
        {
            try
            {
                // Reads the embedded resource "server_tokens" from this assembly. A failure is
                // only logged, so startup carries on.
                ServerTokensAssets = AssetUtils.LoadAssetBundleFromResources("server_tokens", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Exception caught while loading bundle: {e}");
            }
        }
        private void LoadAssets()
        {
            try
            {
                // Each asset name here is also a key in addLocalizations, so renaming a prefab
                // means renaming its keys too.
                Copper = ServerTokensAssets.LoadAsset<GameObject>("st_copper");
                // Unity's LoadAsset returns null for a name that is not in the bundle instead of
                // throwing. A misspelt name therefore never reaches the catch below and silently
                // leaves its field null.
                Bronze = ServerTokensAssets.LoadAsset<GameObject>("st_bronze");
                Silver = ServerTokensAssets.LoadAsset<GameObject>("st_silver");
                Gold = ServerTokensAssets.LoadAsset<GameObject>("st_gold");
                Platinum = ServerTokensAssets.LoadAsset<GameObject>("st_platinum");
                Mithril = ServerTokensAssets.LoadAsset<GameObject>("st_mithril");
                Orichalcum = ServerTokensAssets.LoadAsset<GameObject>("st_orichalcum");
                Adamantium = ServerTokensAssets.LoadAsset<GameObject>("st_adamantium");
            }
            catch (Exception e)
            {
                // An exception stops loading at the current asset, so every field after it keeps
                // its earlier value, which is null on first start.
                Logger.LogWarning($"Exception caught while loading assets: {e}");
            }
        }

        private void addTokens()
        {
            // Passing true asks Jotunn to resolve mock references in the prefab to the game's real
            // objects.
            ItemManager.Instance.AddItem(new CustomItem(Copper, true));
            ItemManager.Instance.AddItem(new CustomItem(Bronze, true));
            ItemManager.Instance.AddItem(new CustomItem(Silver, true));
            ItemManager.Instance.AddItem(new CustomItem(Gold, true));
            ItemManager.Instance.AddItem(new CustomItem(Platinum, true));
            ItemManager.Instance.AddItem(new CustomItem(Mithril, true));
            ItemManager.Instance.AddItem(new CustomItem(Orichalcum, true));
            ItemManager.Instance.AddItem(new CustomItem(Adamantium, true));
        }
        private void addLocalizations()
        {
            // One localization object holds all the token strings. It is registered with the
            // manager first, and its English translations are added afterwards.
            CustomLocalization Localization = new CustomLocalization();
            LocalizationManager.Instance.AddLocalization(Localization);
            // Each token needs two keys: its asset name for the display name, and the same name
            // plus "_description" for its tooltip text.
            Localization.AddTranslation("English", new Dictionary<string, string>
            {
                { "st_copper", "Copper Allegiance" },
                { "st_bronze", "Bronze Allegiance" },
                { "st_silver", "Silver Allegiance" },
                { "st_gold", "Gold Allegiance" },
                { "st_platinum", "Platinum Allegiance" },
                { "st_mithril", "Mithril Allegiance" },
                { "st_orichalcum", "Orichalcum Allegiance" },
                { "st_adamantium", "Adamantium Allegiance" },
                { "st_copper_description", "A copper token used to purchase goods and services on Hearthmoor Network realms. They can be acquired by completing quests and winning events." },
                { "st_bronze_description", "A bronze token used to purchase goods and services on Hearthmoor Network realms. They can be acquired by completing quests and winning events." },
                { "st_silver_description", "A silver token used to purchase goods and services on Hearthmoor Network realms. They can be acquired by completing quests and winning events." },
                { "st_gold_description", "A gold token used to purchase goods and services on Hearthmoor Network realms. They can be acquired by completing quests and winning events." },
                { "st_platinum_description", "A platinum token used to purchase goods and services on Hearthmoor Network realms. They can be acquired by completing quests and winning events." },
                { "st_mithril_description", "A mithril token used to purchase goods and services on Hearthmoor Network realms. They can be acquired by completing quests and winning events." },
                { "st_orichalcum_description", "A orichalcum token used to purchase goods and services on Hearthmoor Network realms. They can be acquired by completing quests and winning events." },
                { "st_adamantium_description", "A adamantium token used to purchase goods and services on Hearthmoor Network realms. They can be acquired by completing quests and winning events." }
            });
        }
    }
}
