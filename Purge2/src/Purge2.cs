/*
 * Adds new items, recipes, smelter and cooking conversions and armor set effects through Jotunn,
 * then rewrites many existing prefabs (trader stock, ore tool tiers, monsters, armor pieces, drops
 * and recipes) once the game and other mods have registered them. Awake subscribes the handlers to
 * Jotunn events first, then runs the loaders in a fixed order. Those loaders fill the static
 * prefab fields and the status effect fields that the later handlers read. Most handlers remove
 * themselves in a finally block, so their edits happen once. Harmony patches add runtime behavior:
 * mirroring set effects into companion effects, random reagent and essence rewards, and faster
 * animations.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace Purge2
{
    /// <summary>
    /// BepInEx loads the class as a plugin under these constants. Jotunn's NetworkCompatibility
    /// requires every client and the server to have the mod, with versions matching up to the minor
    /// number. The two soft dependencies only make BepInEx load those plugins first when they are
    /// installed, which matters because later handlers look up their prefabs by name.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("horemvore.DoDItems", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.frenvius.Valharvest", BepInDependency.DependencyFlags.SoftDependency)]
    internal class Purge2 : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake, so every patch applied there is grouped
        /// under this id.
        /// </summary>
        public const string PluginGUID = "peldelia.Purge2";
        public const string PluginName = "Purge 2 Additions";
        public const string PluginVersion = "0.0.1";

        /// <summary>
        /// Filled by LoadBundle from the embedded resource. LoadAssets and LoadStatusEffects both
        /// read from it, so they must run after LoadBundle.
        /// </summary>
        public AssetBundle Purge2Assets;

        // Prefabs
        
        private static GameObject IceStone;
        /// <summary>
        /// Like IceStone above, set by LoadAssets from the bundle and read by addAssets in the same
        /// Awake call, before any Jotunn event has fired.
        /// </summary>
        private static GameObject LavaStone;
        private static GameObject PeppersAndSpices;
        private static GameObject DemonWings;
        private static GameObject FrozenBark;
        private static GameObject BlackScraps;
        private static GameObject BlackLinen;
        private static GameObject VelvetPetals;

        // Status Effects
        private CustomStatusEffect DragonBlood;
        /// <summary>
        /// Never assigned to an armor piece. The Player.FixedUpdate postfix in PlayerUpdate adds it
        /// by its asset name while InfusedElemental is active and removes it otherwise.
        /// </summary>
        private CustomStatusEffect InfusedBlood;
        /// <summary>
        /// Set effect shared by CowlRouge_HV and the three norah pieces in CreateArmorSets, which
        /// also gives it the cowl's first icon.
        /// </summary>
        private CustomStatusEffect InfusedElemental;
        /// <summary>
        /// Never assigned to an armor piece. The FixedUpdate postfix keeps it on a player only
        /// while ForgedElemental is active.
        /// </summary>
        private CustomStatusEffect ForgedBlood;
        /// <summary>
        /// Set effect for CowlGreen_HV, svenchest and svenlegs. Its presence on a player is what
        /// drives ForgedBlood in the FixedUpdate patch.
        /// </summary>
        private CustomStatusEffect ForgedElemental;

        /// <summary>
        /// Subscribing comes before loading because the events fire later, when the game builds its
        /// prefabs; by then the synchronous loaders below have filled every field the handlers
        /// read. ModifyTrader, ModifyOres and UpdateMonsters run once base prefabs exist.
        /// UpdateItems, CreateArmorSets, AddHarvestingDrops and UpdateRecipes wait until custom
        /// prefabs from all mods are registered.
        /// </summary>
        private void Awake()
        {
            // PatchAll scans this assembly for [HarmonyPatch] classes, which applies the nested
            // patch classes at the end of this class.
            new Harmony(PluginGUID).PatchAll();
            PrefabManager.OnVanillaPrefabsAvailable += ModifyTrader;
            PrefabManager.OnVanillaPrefabsAvailable += ModifyOres;
            PrefabManager.OnPrefabsRegistered += UpdateItems;
            PrefabManager.OnPrefabsRegistered += CreateArmorSets;
            PrefabManager.OnPrefabsRegistered += AddHarvestingDrops;
            PrefabManager.OnPrefabsRegistered += UpdateRecipes;
            PrefabManager.OnVanillaPrefabsAvailable += UpdateMonsters;
            // UpdateFurnace and UpdateWorldGen never unsubscribe, so they run each time their
            // event fires. Repeating them only removes or disables what is already gone, giving
            // the same result.
            ItemManager.OnItemsRegistered += UpdateFurnace;
            ZoneManager.OnVanillaLocationsAvailable += UpdateWorldGen;


            // The loaders depend on this order. LoadAssets needs the bundle, addAssets
            // dereferences the prefab fields that LoadAssets filled, and LoadStatusEffects must
            // finish before CreateArmorSets reads its fields when OnPrefabsRegistered fires.
            LoadBundle();
            LoadAssets();
            addAssets();
            AddRecipes();
            LoadStatusEffects();
            addLocalizations();
        }

        /// <summary>
        /// Reads the asset bundle named purge2 from the resources embedded in this DLL. A failure
        /// is logged and leaves Purge2Assets null.
        /// </summary>
        private void LoadBundle()
        {
            try
            {
                Purge2Assets = AssetUtils.LoadAssetBundleFromResources("purge2", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while loading bundle: {ex}");
            }
        }

        /// <summary>
        /// Each LoadAsset returns the named GameObject, or null when the bundle has no such name.
        /// All the loads share one try, so an exception on one line leaves every later field unset
        /// as well.
        /// </summary>
        private void LoadAssets()
        {
            try
            {     
                //Items
                IceStone = Purge2Assets.LoadAsset<GameObject>("p2_ice_stone");
                LavaStone = Purge2Assets.LoadAsset<GameObject>("p2_lava_stone");
                PeppersAndSpices = Purge2Assets.LoadAsset<GameObject>("p2_spices");
                DemonWings = Purge2Assets.LoadAsset<GameObject>("p2_demon_wing");
                FrozenBark = Purge2Assets.LoadAsset<GameObject>("p2_frozen_bark");
                BlackScraps = Purge2Assets.LoadAsset<GameObject>("p2_black_scraps");
                // The BlackLinen field holds the asset named p2_black_thread, which is the output
                // of the spinning wheel conversion in AddRecipes.
                BlackLinen = Purge2Assets.LoadAsset<GameObject>("p2_black_thread");
                VelvetPetals = Purge2Assets.LoadAsset<GameObject>("p2_velvet_petals");
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while loading assets: {ex}");
            }
        }

        /// <summary>
        /// For six items it renders an isometric icon from the prefab's model, stores it as the
        /// item's only icon, and registers the prefab with Jotunn; the true argument asks Jotunn to
        /// fix mock references inside the prefab. The method has no try of its own, so an exception
        /// here leaves Awake before AddRecipes and the loaders after it.
        /// </summary>
        private void addAssets()
        {
            //Add Items
            Sprite itemIcon = RenderManager.Instance.Render(IceStone, RenderManager.IsometricRotation);
            // The icon is written before AddItem so that the registered item already carries it in
            // its shared data.
            IceStone.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new Sprite[] { itemIcon };
            ItemManager.Instance.AddItem(new CustomItem(IceStone, true));
            itemIcon = RenderManager.Instance.Render(LavaStone, RenderManager.IsometricRotation);
            LavaStone.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new Sprite[] { itemIcon };
            ItemManager.Instance.AddItem(new CustomItem(LavaStone, true));
            itemIcon = RenderManager.Instance.Render(PeppersAndSpices, RenderManager.IsometricRotation);
            PeppersAndSpices.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new Sprite[] { itemIcon };
            ItemManager.Instance.AddItem(new CustomItem(PeppersAndSpices, true));
            itemIcon = RenderManager.Instance.Render(FrozenBark, RenderManager.IsometricRotation);
            FrozenBark.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new Sprite[] { itemIcon };
            ItemManager.Instance.AddItem(new CustomItem(FrozenBark, true));
            itemIcon = RenderManager.Instance.Render(BlackLinen, RenderManager.IsometricRotation);
            BlackLinen.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new Sprite[] { itemIcon };
            ItemManager.Instance.AddItem(new CustomItem(BlackLinen, true));
            itemIcon = RenderManager.Instance.Render(VelvetPetals, RenderManager.IsometricRotation);
            VelvetPetals.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new Sprite[] { itemIcon };
            ItemManager.Instance.AddItem(new CustomItem(VelvetPetals, true));

            // Non icon items
            ItemManager.Instance.AddItem(new CustomItem(BlackScraps, true));
            ItemManager.Instance.AddItem(new CustomItem(DemonWings, true));
        }

        /// <summary>
        /// Registers crafting recipes and station conversions by prefab name. Jotunn resolves the
        /// names against the game's prefabs later, which lets this run in Awake before those
        /// prefabs exist.
        /// </summary>
        private void AddRecipes()
        {
            try
            {
                // Menu items
                RecipeConfig recipeConfig = new RecipeConfig();
                // Cauldron recipe: 2 pepper, 1 velvet petals, 2 Thistle and 3 salt make one
                // p2_spices. Each RequirementConfig here costs 0 extra per upgrade level and has
                // recover set to false.
                recipeConfig.CraftingStation = "piece_cauldron";
                recipeConfig.Item = "p2_spices";
                recipeConfig.AddRequirement(new RequirementConfig("pepper", 2, 0, false));
                recipeConfig.AddRequirement(new RequirementConfig("p2_velvet_petals", 1, 0, false));
                recipeConfig.AddRequirement(new RequirementConfig("Thistle", 2, 0, false));
                recipeConfig.AddRequirement(new RequirementConfig("salt", 3, 0, false));
                ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig));
                // Scrap Leather
                recipeConfig = new RecipeConfig();
                recipeConfig.CraftingStation = "piece_workbench";
                recipeConfig.Item = "LeatherScraps";
                // One DeerHide makes two LeatherScraps at the workbench.
                recipeConfig.Amount = 2;
                recipeConfig.AddRequirement(new RequirementConfig("DeerHide", 1, 0, false));
                ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig));
                // Converts
                SmelterConversionConfig convertConfig = new SmelterConversionConfig();
                // The spinning wheel turns each p2_black_scraps into p2_black_thread, the linen
                // that the cowl recipes in UpdateItems ask for.
                convertConfig.Station = "piece_spinningwheel";
                convertConfig.FromItem = "p2_black_scraps";
                convertConfig.ToItem = "p2_black_thread";
                ItemManager.Instance.AddItemConversion(new CustomItemConversion(convertConfig));

                // A fresh config for each conversion keeps the fields of the previous one from
                // carrying over.
                convertConfig = new SmelterConversionConfig();
                // These two add iron scrap and silver ore inputs to the blast furnace next to the
                // conversions it already has; UpdateFurnace separately removes its Flametal
                // output.
                convertConfig.Station = "blastfurnace";
                convertConfig.FromItem = "IronScrap";
                convertConfig.ToItem = "Iron";
                ItemManager.Instance.AddItemConversion(new CustomItemConversion(convertConfig));
                convertConfig = new SmelterConversionConfig();
                convertConfig.Station = "blastfurnace";
                convertConfig.FromItem = "SilverOre";
                convertConfig.ToItem = "Silver";
                ItemManager.Instance.AddItemConversion(new CustomItemConversion(convertConfig));
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while adding recipes: {ex}");
            }
        }

        /// <summary>
        /// Registers English text for the new items and set effects, and for tokens of existing
        /// prefabs that this class edits. The Storms and North spellbook texts state 8 damage and 2
        /// per level, the values UpdateItems writes into the two spellbook Aoe prefabs, so both
        /// sides need to change together.
        /// </summary>
        private void addLocalizations()
        {
            //New Localization
            CustomLocalization Localization = new CustomLocalization();
            // The localization is registered before it is filled. The manager keeps this same
            // object, so translations added after the call still reach it.
            LocalizationManager.Instance.AddLocalization(Localization);

            // English translations
            Localization.AddTranslation("English", new Dictionary<string, string>
            {
                //Items
                {"item_ice_stone", "Ice Stone"},
                {"item_lava_stone", "Lava Stone"},
                {"item_ice_stone_description", "It's stone, but colder."},
                {"item_lava_stone_description", "It's stone, but hotter."},

                // Eitr-infused armor tweaks
                {"item_norahchest", "Eitr-infused Surcoat"},
                {"item_norahhelm", "Eitr-infused Headress"},
                {"item_norahlegs", "Eitr-infused Leggings"},
                {"itemdesc_norahlegs", "Leather boots and multiple layers of hardy linen leggings."},
                //Moders Armor Tewats
                {"item_helmet_drake_hv", "Knight's Helm"},
                // Eitr-forged armor tweaks
                {"item_SvenChest", "Eitr-forged Silvered Chestplate"},
                {"item_SvenLegs", "Eitr-forged Silvered Greaves"},
                {"item_helmet_drake_desc_hv", "A helmet designed in likeness to the drakes of Moder. May their strength pass to you."},

                //Set Bonuses
                {"p2_dragonblood", "Dragon Blood"},
                {"p2_dragonblood_desc", "Your blood boils and runs like molten lava."},

                {"p2_forgedelemental", "One With Yggdrasil"},
                {"p2_forgedelemental_desc", "The power of Yggdrasil flows powerfully through you. \nBlood Magic: <color=orange>+25</color>"},
                {"p2_infusedelemental", "Blood of Yggdrasil"},
                { "p2_infusedelemental_desc", "The blood of Yggdrasil covers your body and surrounds you. \nBlood Magic: <color=orange>+15</color>" },

                {"skill_all", "All Skills"},

                {"p2_forgedblood_desc", "Blood Magic: <color=#99c0cc>+15</color>"},

                // Menu items

                { "p2_spices", "Peppers and Spices" },
                { "p2_spice_desc", "A combined assortment of finely diced peppers, petals and spices to add some flavor to your foods." },
                
                // Extras

                { "p2_demon_wing", "Demon Wing" },
                { "p2_demon_wing_desc", "The leathery wings of a demon torn straight off his back. These are said to possess great power, or summon other powerful demons." },

                // Magma 

                { "item_magma_coal", "Magma Coal" },
                { "item_magma_coal_desc", "Compressed from the lava flows of the Ashlands, this coal burns hotter and faster in a Magma Smelter" },

                { "p2_magma_smelter", "Magma Smelter" },

                // Frost Lord

                { "item_spider_fang", "Yeti Horn" },
                { "item_spider_fang_description", "Strong, sturdy horn from a Yeti's head." },

                { "p2_frozen_bark", "Frozen Yggdrasil Bark" },
                { "p2_frozen_bark_desc", "Yggdrasil stretches to the far north, where eitr flows rapidly and gives rise to creatures hewn from its very roots." },

                { "p2_black_scraps", "Eitr Soaked Scraps" },
                { "p2_black_scraps_desc", "It is unknown what powers these beings, though hints of eitr can be seen shimmering on the surface. These scraps can be spun into a nice, silky rich linen." },
                
                { "p2_black_thread", "Eitr Infused Linen" },
                { "p2_black_thread_desc", "The eitr reacted well to the spinning process. These black cloths are rich in eitr and will make wonderful armor." },

                { "p2_velvet_petals", "Velvet Petals" },
                { "p2_velvet_petals_desc", "The demon succubus torture their captives to the brink of death. The petals are used to heal them and start the process again. It is a welcome refreshment to the tortured as the taste is irresistible." },
                
                // Reduced Recipes

                {"item_cowl_rogue_hv", "Eitr-infused Cowl"},
                {"item_cowl_rogue_desc_hv", "An impressive cowl used to protect the wearer and focus magical abilities."},

                {"item_cowl_green_hv", "Eitr-forged Hood"},
                {"item_cowl_green_desc_hv", "An impressive hood used to protect the wearer and focus magical abilities."},

                // Dodrio

                {"item_spellbook_summon_desc_dod", "<color=blue>Summon Sharky</color>\n  Health: <color=orange>500</color>\n  Damage: <color=orange>80-100</color>\nEitr Cost: <color=orange>75</color>\nHealth Cost: <color=orange>25%</color>\n \n<color=blue>Summon Crabby</color>\n  Health: <color=orange>1250</color>\n  Damage: <color=orange>130-150</color>\nEitr Cost: <color=orange>150</color>\nHealth Cost: <color=orange>50%</color>"},
                
                {"item_spellbook_healing_dod", "Book of Healing"},
                {"item_spellbook_healing_desc_dod", "<color=green>Healing Shot</color>\nHealing: <color=orange>10</color>\n \n<color=green>Regeneration</color>\nHealing: <color=orange>6 per second</color>\nStamina Gain: <color=orange>6 per second</color>\nDuration: <color=orange>10</color>\nEitr Cost: <color=orange>75</color>"},
                
                {"item_spellbook_storms_dod", "Book of Storms"},
                {"item_spellbook_storms_desc_dod", "Secondary Ability\nType: <color=orange>Lightning AoE</color>\nRange: <color=orange>4m</color>\nDamage: <color=orange>8 every 0.5s</color>\nDamage per Level: <color=orange>2</color>\nDuration: <color=orange>6.5s</color>"},

                {"item_spellbook_north_dod", "Book of the North"},
                {"item_spellbook_north_desc_dod", "Secondary Ability\nType: <color=orange>Frost AoE</color>\nRange: <color=orange>4m</color>\nDamage: <color=orange>8 every 0.5s</color>\nDamage per Level: <color=orange>2</color>\nDuration: <color=orange>6.5s</color>"},
            });

           
        }

        /// <summary>
        /// Turns off the SpiderCave01 zone location so that world generation does not place it. If
        /// the lookup yields null, accessing m_enable throws and the catch logs it.
        /// </summary>
        private void UpdateWorldGen()
        {
            try
            {
                ZoneManager.Instance.GetZoneLocation("SpiderCave01").m_enable = false;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while updating world gen: {ex}");
            }
        }

        /// <summary>
        /// Adds one runestone recipe per tier at the DoD inscription table, each from 20 shards
        /// plus 10 dust, 10 reagent and 10 essence of the same tier. It then adds an iron cooking
        /// station conversion for the tb bear meat. One try covers all of it, so a throw skips the
        /// entries after it while keeping those already added.
        /// </summary>
        private void UpdateRecipes()
        {
            try
            {
                // The config is rebuilt for each recipe so that the requirements of one runestone
                // don't accumulate into the next.
                var _config = new RecipeConfig();
                // Runestone Standard
                _config.CraftingStation = "InscriptionTable_DoD";
                _config.Item = "RunestoneMagic";
                _config.Amount = 1;
                _config.AddRequirement(new RequirementConfig("ShardMagic", 20, 0, false));
                _config.AddRequirement(new RequirementConfig("DustMagic", 10, 0, false));
                _config.AddRequirement(new RequirementConfig("ReagentMagic", 10, 0, false));
                _config.AddRequirement(new RequirementConfig("EssenceMagic", 10, 0, false));
                ItemManager.Instance.AddRecipe(new CustomRecipe(_config));

                // Runestone Rare
                _config = new RecipeConfig();
                _config.CraftingStation = "InscriptionTable_DoD";
                _config.Item = "RunestoneRare";
                _config.Amount = 1;
                _config.AddRequirement(new RequirementConfig("ShardRare", 20, 0, false));
                _config.AddRequirement(new RequirementConfig("DustRare", 10, 0, false));
                _config.AddRequirement(new RequirementConfig("ReagentRare", 10, 0, false));
                _config.AddRequirement(new RequirementConfig("EssenceRare", 10, 0, false));
                ItemManager.Instance.AddRecipe(new CustomRecipe(_config));
                
                // Runestone Epic
                _config = new RecipeConfig();
                _config.CraftingStation = "InscriptionTable_DoD";
                _config.Item = "RunestoneEpic";
                _config.Amount = 1;
                _config.AddRequirement(new RequirementConfig("ShardEpic", 20, 0, false));
                _config.AddRequirement(new RequirementConfig("DustEpic", 10, 0, false));
                _config.AddRequirement(new RequirementConfig("ReagentEpic", 10, 0, false));
                _config.AddRequirement(new RequirementConfig("EssenceEpic", 10, 0, false));
                ItemManager.Instance.AddRecipe(new CustomRecipe(_config));

                // Runestone Legendary
                _config = new RecipeConfig();
                _config.CraftingStation = "InscriptionTable_DoD";
                _config.Item = "RunestoneLegendary";
                _config.Amount = 1;
                _config.AddRequirement(new RequirementConfig("ShardLegendary", 20, 0, false));
                _config.AddRequirement(new RequirementConfig("DustLegendary", 10, 0, false));
                _config.AddRequirement(new RequirementConfig("ReagentLegendary", 10, 0, false));
                _config.AddRequirement(new RequirementConfig("EssenceLegendary", 10, 0, false));
                ItemManager.Instance.AddRecipe(new CustomRecipe(_config));

                CookingConversionConfig convertConfig = new CookingConversionConfig();
                convertConfig.Station = "piece_cookingstation_iron";
                convertConfig.FromItem = "tb_rawbearmeat";
                convertConfig.ToItem = "tb_cookedbearmeat";
                // CookTime is in seconds: raw bear meat on the iron cooking station turns cooked
                // after 90.
                convertConfig.CookTime = 90;
                ItemManager.Instance.AddItemConversion(new CustomItemConversion(convertConfig));

            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while updating recipes: {ex}");
            }
            finally
            {
                // Unsubscribing in finally makes the handler run once per session even when it
                // throws, so a later OnPrefabsRegistered does not add the same recipes a second
                // time.
                PrefabManager.OnPrefabsRegistered -= UpdateRecipes;
            }
        }

        /// <summary>
        /// Drops every blast furnace conversion whose output is the Flametal ItemDrop. The match is
        /// by reference to the cached prefab component, so only conversions pointing at that exact
        /// prefab are removed.
        /// </summary>
        private void UpdateFurnace()
        {
            try
            {
                // PrefabManager.Cache.GetPrefab<T> looks up a prefab by name and returns its
                // component of type T. The blastfurnace smelter is therefore edited in place, and
                // furnaces spawned from that prefab carry the change.
                var blastFurnace = PrefabManager.Cache.GetPrefab<Smelter>("blastfurnace");
                blastFurnace.m_conversion.RemoveAll(item => item.m_to == PrefabManager.Cache.GetPrefab<ItemDrop>("Flametal"));
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while updating furnace: {ex}");
            }
        }

        /// <summary>
        /// Removes ChickenEgg from the Haldor trader's stock list, comparing by ItemDrop reference,
        /// then unsubscribes so this happens once.
        /// </summary>
        private void ModifyTrader()
        {
            try
            {
                var Haldor = PrefabManager.Cache.GetPrefab<Trader>("Haldor");
                Haldor.m_items.RemoveAll(item => item.m_prefab == PrefabManager.Cache.GetPrefab<ItemDrop>("ChickenEgg"));
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while modifing trader: {ex}");
            }
            finally
            {
                PrefabManager.OnVanillaPrefabsAvailable -= ModifyTrader;
            }
        }

        /// <summary>
        /// Raises the minimum tool tier for the fractured flametal vein to 6 and for the meteorite
        /// rock to 7, so tools with a lower tier no longer mine them. The two use different
        /// components (MineRock5 and MineRock), hence the two generic lookups.
        /// </summary>
        private void ModifyOres()
        {
            try
            {
                var _frometalVein = PrefabManager.Cache.GetPrefab<MineRock5>("FrometalVein_frac");
                _frometalVein.m_minToolTier = 6;
                var _meteorite = PrefabManager.Cache.GetPrefab<MineRock>("MineRock_Meteorite");
                _meteorite.m_minToolTier = 7;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while modifing ores: {ex}");
            }
            finally
            {
                PrefabManager.OnVanillaPrefabsAvailable -= ModifyOres;
            }
        }

        /// <summary>
        /// Applies many edits to prefabs from this and other mods in one try block. The first
        /// failing lookup, such as a prefab from a mod that is not installed, skips every edit
        /// after it, including the skill type changes at the end. The finally unsubscribes, so
        /// additive edits such as the item stand nails are not appended twice.
        /// </summary>
        private void UpdateItems()
        {
            // Prefabs whose icons are rendered fresh in the loop below, replacing whatever icons
            // they had.
            var artList = new string[] { "PaladinMace_DoD", "RogueSword_DoD", "NinjaSword_DoD", "PriestStaff_DoD" };
            try
            {
                // Spells
                var _FrostAoe = PrefabManager.Cache.GetPrefab<Aoe>("AoE_SpellbookBlizzard_DoD");
                // Flat 8 frost damage plus 2 per level; the localized book descriptions quote
                // these same numbers.
                _FrostAoe.m_damage.m_frost = 8;
                _FrostAoe.m_damagePerLevel.m_frost = 2;
                var _LightingAoe = PrefabManager.Cache.GetPrefab<Aoe>("AoE_SpellbookStormStrike_DoD");
                _LightingAoe.m_damage.m_lightning = 8;
                _LightingAoe.m_damagePerLevel.m_lightning = 2;

                // Pointing these extensions at the blackforge station makes the two anvils attach
                // to and upgrade the black forge.
                var _frometalAnvil = PrefabManager.Cache.GetPrefab<StationExtension>("FrometalAnvils_DoD");
                _frometalAnvil.m_craftingStation = PrefabManager.Cache.GetPrefab<CraftingStation>("blackforge");
                var _flametalAnvil = PrefabManager.Cache.GetPrefab<StationExtension>("FlametalAnvils_DoD");
                _flametalAnvil.m_craftingStation = PrefabManager.Cache.GetPrefab<CraftingStation>("blackforge");

                // Item Stands
                Piece _itemstandH = PrefabManager.Cache.GetPrefab<Piece>("$custompiece_itemstand_horizontal_reduced");
                // The stand's first requirement becomes 4 FineWood, returned on deconstruction.
                // This needs the piece to have at least one resource, otherwise index 0 throws.
                Piece.Requirement requirement = _itemstandH.m_resources[0];
                requirement.m_resItem = PrefabManager.Cache.GetPrefab<ItemDrop>("FineWood");
                requirement.m_amount = 4;
                requirement.m_recover = true;
                _itemstandH.m_resources[0] = requirement;
                Piece.Requirement requirement2 = new Piece.Requirement();
                requirement2.m_resItem = PrefabManager.Cache.GetPrefab<ItemDrop>("BronzeNails");
                requirement2.m_amount = 1;
                requirement2.m_recover = true;
                // AddItem yields the array plus one element, and the result replaces m_resources.
                // A stand that had one requirement ends with [4 FineWood, 1 BronzeNails]; running
                // this again would add a second nails entry.
                _itemstandH.m_resources = _itemstandH.m_resources.AddItem(requirement2).ToArray();


                // The same change as for the horizontal stand: first requirement set to 4
                // FineWood, plus one BronzeNails.
                Piece _itemstandV = PrefabManager.Cache.GetPrefab<Piece>("$custompiece_itemstand_vertical_reduced");
                Piece.Requirement requirement3 = _itemstandV.m_resources[0];
                requirement3.m_resItem = PrefabManager.Cache.GetPrefab<ItemDrop>("FineWood");
                requirement3.m_amount = 4;
                requirement3.m_recover = true;
                _itemstandV.m_resources[0] = requirement3;
                Piece.Requirement requirement4 = new Piece.Requirement();
                requirement4.m_resItem = PrefabManager.Cache.GetPrefab<ItemDrop>("BronzeNails");
                requirement4.m_amount = 1;
                requirement4.m_recover = true;
                _itemstandV.m_resources = _itemstandV.m_resources.AddItem(requirement4).ToArray();

                // Water Set Effect
                var waterSE = PrefabManager.Cache.GetPrefab<StatusEffect>("SE_OdinsWaters_DoD");
                // The Odin's Waters effect now lasts 90 seconds.
                waterSE.m_ttl = 90;

                // Remove eggs from bird drops
                var seagal = PrefabManager.Cache.GetPrefab<DropOnDestroyed>("Seagal");
                // Removes the rk_egg entry from the seagull and crow drop tables by comparing
                // GameObject references.
                seagal.m_dropWhenDestroyed.m_drops.RemoveAll(item => item.m_item == PrefabManager.Cache.GetPrefab<GameObject>("rk_egg"));
                var crow = PrefabManager.Cache.GetPrefab<DropOnDestroyed>("Crow");
                crow.m_dropWhenDestroyed.m_drops.RemoveAll(item => item.m_item == PrefabManager.Cache.GetPrefab<GameObject>("rk_egg"));

                foreach (var art in artList)
                {
                    var gob = PrefabManager.Instance.GetPrefab(art);
                    var itemIcon = RenderManager.Instance.Render(gob, RenderManager.IsometricRotation);
                    gob.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new Sprite[] { itemIcon };
                }

                var drake = PrefabManager.Cache.GetPrefab<ItemDrop>("QueenDrop");
                var grigHorn = PrefabManager.Cache.GetPrefab<ItemDrop>("RRR_GrigHorn");
               
                // Arrays are reference types, so QueenDrop now shares GrigHorn's icon array, and
                // later changes to its elements show on both items.
                drake.m_itemData.m_shared.m_icons = grigHorn.m_itemData.m_shared.m_icons;

                // Recipe_Bronze5 now yields 4 from 4 of its first resource and 2 of its second,
                // and Recipe_Bronze yields 1 from 1 and 1. The indices follow each recipe's own
                // resource order, and a recipe with fewer than two resources throws here.
                var recipe = PrefabManager.Cache.GetPrefab<Recipe>("Recipe_Bronze5");
                recipe.m_amount = 4;
                recipe.m_resources[0].m_amount = 4;
                recipe.m_resources[1].m_amount = 2;

                recipe = PrefabManager.Cache.GetPrefab<Recipe>("Recipe_Bronze");
                recipe.m_amount = 1;
                recipe.m_resources[0].m_amount = 1;
                recipe.m_resources[1].m_amount = 1;

                // Adds a forge recipe at station level 3 for HelmetDragonBrown_HV from one
                // StaminaUpgrade_Wraith. CreateArmorSets then sets the helmet's armor and set
                // membership.
                var config = new RecipeConfig();
                config.CraftingStation = "forge";
                config.Item = "HelmetDragonBrown_HV";
                config.MinStationLevel = 3;
                config.AddRequirement(new RequirementConfig("StaminaUpgrade_Wraith", 1, 0, false));
                ItemManager.Instance.AddRecipe(new CustomRecipe(config));

                config = new RecipeConfig();
                config.CraftingStation = "piece_magetable";
                config.Item = "CowlRouge_HV";
                config.MinStationLevel = 1;
                // 15 linen to craft and 5 more per upgrade level; the linen comes from the
                // spinning wheel conversion in AddRecipes.
                config.AddRequirement(new RequirementConfig("p2_black_thread", 15, 5, false));
                config.AddRequirement(new RequirementConfig("tb_blackbear_hide", 5, 2, false));
                config.AddRequirement(new RequirementConfig("Eitr", 15, 5, false));
                ItemManager.Instance.AddRecipe(new CustomRecipe(config));

                config = new RecipeConfig();
                config.CraftingStation = "piece_magetable";
                config.Item = "CowlGreen_HV";
                config.MinStationLevel = 1;
                config.AddRequirement(new RequirementConfig("p2_black_thread", 15, 5, false));
                config.AddRequirement(new RequirementConfig("SuccubusTail", 5, 2, false));
                config.AddRequirement(new RequirementConfig("Eitr", 15, 5, false));
                ItemManager.Instance.AddRecipe(new CustomRecipe(config));

                // Setting m_skillType changes which skill these weapons train and use, moving each
                // of them to ElementalMagic or BloodMagic.
                PrefabManager.Cache.GetPrefab<ItemDrop>("Sword_1H_03_FA").m_itemData.m_shared.m_skillType = Skills.SkillType.ElementalMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("Axe2H_03_FA").m_itemData.m_shared.m_skillType = Skills.SkillType.BloodMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("Hammer_2H_03_FA").m_itemData.m_shared.m_skillType = Skills.SkillType.ElementalMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("Sword_2H_05_FA").m_itemData.m_shared.m_skillType = Skills.SkillType.ElementalMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("Scythe2H_01_FA").m_itemData.m_shared.m_skillType = Skills.SkillType.BloodMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("DruidSpear_DoD").m_itemData.m_shared.m_skillType = Skills.SkillType.BloodMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("Axe_1H_01_FA").m_itemData.m_shared.m_skillType = Skills.SkillType.ElementalMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("RogueSword_DoD").m_itemData.m_shared.m_skillType = Skills.SkillType.BloodMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("PaladinMace_DoD").m_itemData.m_shared.m_skillType = Skills.SkillType.BloodMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("PriestStaff_DoD").m_itemData.m_shared.m_skillType = Skills.SkillType.BloodMagic;
                PrefabManager.Cache.GetPrefab<ItemDrop>("NinjaSword_DoD").m_itemData.m_shared.m_skillType = Skills.SkillType.ElementalMagic;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while updating items: {ex}");
            }
            finally
            {
                PrefabManager.OnPrefabsRegistered -= UpdateItems;
            }
            
        }

        /// <summary>
        /// Puts armor pieces into named sets by giving each the same set name, a set size of 3 and
        /// a shared set status effect; the game applies that effect while enough pieces with one
        /// set name are worn. It reads the status effect fields that LoadStatusEffects filled in
        /// Awake, and gives each new effect the icon of its first piece. Any failed lookup ends the
        /// remaining edits through the catch.
        /// </summary>
        private void CreateArmorSets()
        {
            try
            {
                var setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("lagihelmalt");
                setPiece.m_itemData.m_shared.m_setName = "Dragon Blood";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                setPiece.m_itemData.m_shared.m_setStatusEffect = DragonBlood.StatusEffect;
                // The set effect shows the helmet's first icon; an item with an empty icon array
                // would throw here.
                DragonBlood.StatusEffect.m_icon = setPiece.m_itemData.m_shared.m_icons[0];

                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("lagichest");
                setPiece.m_itemData.m_shared.m_setName = "Dragon Blood";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                setPiece.m_itemData.m_shared.m_setStatusEffect = DragonBlood.StatusEffect;

                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("lagipants");
                setPiece.m_itemData.m_shared.m_setName = "Dragon Blood";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                setPiece.m_itemData.m_shared.m_setStatusEffect = DragonBlood.StatusEffect;

                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("CowlRouge_HV");
                setPiece.m_itemData.m_shared.m_setName = "Blood of Yggdrasil";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                // Four prefabs share the Blood of Yggdrasil name while the size stays 3, so the
                // effect needs three of them worn at once.
                setPiece.m_itemData.m_shared.m_setStatusEffect = InfusedElemental.StatusEffect;
                InfusedElemental.StatusEffect.m_icon = setPiece.m_itemData.m_shared.m_icons[0];

                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("norahchest");
                setPiece.m_itemData.m_shared.m_setName = "Blood of Yggdrasil";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                setPiece.m_itemData.m_shared.m_setStatusEffect = InfusedElemental.StatusEffect;

                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("norahlegs");
                setPiece.m_itemData.m_shared.m_setName = "Blood of Yggdrasil";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                setPiece.m_itemData.m_shared.m_setStatusEffect = InfusedElemental.StatusEffect;

                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("norahhelmalt");
                setPiece.m_itemData.m_shared.m_setName = "Blood of Yggdrasil";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                setPiece.m_itemData.m_shared.m_setStatusEffect = InfusedElemental.StatusEffect;

                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("CowlGreen_HV");
                // Clearing the cowl's equip effect means it no longer gives its own effect when
                // worn; its only effect now comes through the set.
                setPiece.m_itemData.m_shared.m_equipStatusEffect = null;
                setPiece.m_itemData.m_shared.m_setName = "One With Yggdrasil";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                setPiece.m_itemData.m_shared.m_setStatusEffect = ForgedElemental.StatusEffect;
                ForgedElemental.StatusEffect.m_icon = setPiece.m_itemData.m_shared.m_icons[0];

                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("svenchest");
                setPiece.m_itemData.m_shared.m_setName = "One With Yggdrasil";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                setPiece.m_itemData.m_shared.m_setStatusEffect = ForgedElemental.StatusEffect;

                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("svenlegs");
                setPiece.m_itemData.m_shared.m_setName = "One With Yggdrasil";
                setPiece.m_itemData.m_shared.m_setSize = 3;
                setPiece.m_itemData.m_shared.m_setStatusEffect = ForgedElemental.StatusEffect;

                // The knighted helmet gets 28 armor, an eitr regen modifier of 0.1 and no equip
                // effect. It joins the Wanderer set using the same set effect object as
                // knightchest, and counts toward it only alongside pieces whose set name is also
                // Wanderer.
                var helmKnighted = PrefabManager.Cache.GetPrefab<ItemDrop>("HelmetDragonBrown_HV");
                helmKnighted.m_itemData.m_shared.m_armor = 28;
                helmKnighted.m_itemData.m_shared.m_eitrRegenModifier = 0.1f;
                helmKnighted.m_itemData.m_shared.m_equipStatusEffect = null;

                helmKnighted.m_itemData.m_shared.m_setName = "Wanderer";
                helmKnighted.m_itemData.m_shared.m_setSize = 3;
                helmKnighted.m_itemData.m_shared.m_setStatusEffect = PrefabManager.Cache.GetPrefab<ItemDrop>("knightchest").m_itemData.m_shared.m_setStatusEffect;


                setPiece = PrefabManager.Cache.GetPrefab<ItemDrop>("knighthelm");
                // knighthelm leaves every set: no name, size 0 and no effect, so it no longer
                // counts toward any set.
                setPiece.m_itemData.m_shared.m_setName = null;
                setPiece.m_itemData.m_shared.m_setSize = 0;
                setPiece.m_itemData.m_shared.m_setStatusEffect = null;

                var heavyFenrir = PrefabManager.Cache.GetPrefab<SE_Stats>("SetEffect_HeavyFenrir");
                // Multipliers of 1.6 make health and stamina regenerate 60% faster, and a speed
                // modifier of 0.1 adds 10% to movement speed under this set effect. The
                // CheckForAttack patch also speeds up animations while it is active.
                heavyFenrir.m_healthRegenMultiplier = 1.6f;
                heavyFenrir.m_staminaRegenMultiplier = 1.6f;
                heavyFenrir.m_speedModifier = 0.1f;

                var moonblessed = PrefabManager.Cache.GetPrefab<ItemDrop>("obswolfchest");
                // obswolfchest and obswolfhelm get the Moonlight name and the same set effect
                // object that obswolflegs already holds.
                moonblessed.m_itemData.m_shared.m_setName = "Moonlight";
                moonblessed.m_itemData.m_shared.m_setSize = 3;
                moonblessed.m_itemData.m_shared.m_setStatusEffect = PrefabManager.Cache.GetPrefab<ItemDrop>("obswolflegs").m_itemData.m_shared.m_setStatusEffect;

                moonblessed = PrefabManager.Cache.GetPrefab<ItemDrop>("obswolfhelm");
                moonblessed.m_itemData.m_shared.m_setName = "Moonlight";
                moonblessed.m_itemData.m_shared.m_setSize = 3;
                moonblessed.m_itemData.m_shared.m_setStatusEffect = PrefabManager.Cache.GetPrefab<ItemDrop>("obswolflegs").m_itemData.m_shared.m_setStatusEffect;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while creating armor sets: {ex}");
            }
            finally
            {
                PrefabManager.OnPrefabsRegistered -= CreateArmorSets;
            }


        }

        /// <summary>
        /// Loads five StatusEffect assets from the bundle by name and registers each with Jotunn
        /// without resolving mock references. The asset names are the strings the FixedUpdate patch
        /// looks for, so renaming an asset needs the same rename there. It must run before
        /// OnPrefabsRegistered fires, since CreateArmorSets dereferences these fields.
        /// </summary>
        private void LoadStatusEffects()
        {
            try { 
                var statusEffect = Purge2Assets.LoadAsset<StatusEffect>("P2_SetEffect_DragonBlood");
                DragonBlood = new CustomStatusEffect(statusEffect, fixReference: false);
                ItemManager.Instance.AddStatusEffect(DragonBlood);

                statusEffect = Purge2Assets.LoadAsset<StatusEffect>("P2_SetEffect_ForgedElemental");
                ForgedElemental = new CustomStatusEffect(statusEffect, fixReference: false);
                ItemManager.Instance.AddStatusEffect(ForgedElemental);

                statusEffect = Purge2Assets.LoadAsset<StatusEffect>("P2_SetEffect_ForgedBlood");
                ForgedBlood = new CustomStatusEffect(statusEffect, fixReference: false);
                ItemManager.Instance.AddStatusEffect(ForgedBlood);

                statusEffect = Purge2Assets.LoadAsset<StatusEffect>("P2_SetEffect_InfusedElemental");
                InfusedElemental = new CustomStatusEffect(statusEffect, fixReference: false);
                ItemManager.Instance.AddStatusEffect(InfusedElemental);

                statusEffect = Purge2Assets.LoadAsset<StatusEffect>("P2_SetEffect_InfusedBlood");
                InfusedBlood = new CustomStatusEffect(statusEffect, fixReference: false);
                ItemManager.Instance.AddStatusEffect(InfusedBlood);
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while loading status effects: {ex}");
            }
        }

        /// <summary>
        /// Sets spawn and death messages for nine boss AIs, gives Surtr a global key on defeat, and
        /// changes the Hen's faction and the Seekers' poison weakness. It also tunes the DoD crone
        /// fight: her health, her void summon attack, the wolves she summons, and the damage scale
        /// of her attacks and theirs. It unsubscribes after one run.
        /// </summary>
        private void UpdateMonsters()
        {
            try
            {
                //Bosses
                MonsterAI _skirAi = PrefabManager.Cache.GetPrefab<MonsterAI>("SkirSandburst_DoD");
                _skirAi.m_spawnMessage = "The Crone answers your summons.";
                _skirAi.m_deathMessage = "The Crone withers and waits for another.";

                MonsterAI _bhygAi = PrefabManager.Cache.GetPrefab<MonsterAI>("Bhygshan_DoD");
                _bhygAi.m_spawnMessage = "Bhygshan comes for the one who took her.";
                _bhygAi.m_deathMessage = "One day, he'll find her.";

                MonsterAI _jotunnAi = PrefabManager.Cache.GetPrefab<MonsterAI>("Jotunn");
                _jotunnAi.m_spawnMessage = "Jotunn smells the blood of enemies.";
                _jotunnAi.m_deathMessage = "The icy rage has ended.";

                MonsterAI _svartalfarQueenAi = PrefabManager.Cache.GetPrefab<MonsterAI>("SvartalfarQueen");
                _svartalfarQueenAi.m_spawnMessage = "The Dark Queen collects her treasure.";
                _svartalfarQueenAi.m_deathMessage = "The treasure is all yours.";

                MonsterAI _drakeAi = PrefabManager.Cache.GetPrefab<MonsterAI>("NightmareDragon");
                _drakeAi.m_spawnMessage = "The Dragon awakes.";
                _drakeAi.m_deathMessage = "Eternal slumber takes thee.";

                MonsterAI _heldemAi = PrefabManager.Cache.GetPrefab<MonsterAI>("HelDemon");
                _heldemAi.m_spawnMessage = "Hel's Right Hand accepts your challenge.";
                _heldemAi.m_deathMessage = "You are victorious.";

                MonsterAI _queen1Ai = PrefabManager.Cache.GetPrefab<MonsterAI>("Succubus_Queen1");
                _queen1Ai.m_spawnMessage = "Behold, the Overlord of Ashlands.";
                _queen1Ai.m_deathMessage = "The demon is vanquished ... or is it ...";

                MonsterAI _queen2Ai = PrefabManager.Cache.GetPrefab<MonsterAI>("Succubus_Queen2");
                _queen2Ai.m_spawnMessage = "Behold, the REAL Overlord of Ashlands.";
                _queen2Ai.m_deathMessage = "The demon is vanquished ... or is it ...";

                MonsterAI _surtrAi = PrefabManager.Cache.GetPrefab<MonsterAI>("Surtr");
                _surtrAi.m_spawnMessage = "Behold, the Supreme Overlord of Ashlands.";
                _surtrAi.m_deathMessage = "The demon is vanquished. Collect your reward.";
                var Surtr = PrefabManager.Cache.GetPrefab<Humanoid>("Surtr");
                // When Surtr dies the game sets this global key, which other content can check to
                // see that the boss was beaten.
                Surtr.m_defeatSetGlobalKey = "defeated_surtr";

                // Mobs
                var hen = PrefabManager.Cache.GetPrefab<Humanoid>("Hen");
                // Moving the Hen to the Demon faction changes which characters treat it as an
                // enemy.
                hen.m_faction = Character.Faction.Demon;
                var seeker = PrefabManager.Cache.GetPrefab<Humanoid>("Seeker");
                // VeryWeak makes this Seeker, and the two variants below, take extra damage from
                // poison.
                seeker.m_damageModifiers.m_poison = HitData.DamageModifier.VeryWeak;
                var seekerBrood = PrefabManager.Cache.GetPrefab<Humanoid>("SeekerBrood");
                seekerBrood.m_damageModifiers.m_poison = HitData.DamageModifier.VeryWeak;
                var seekerBrute = PrefabManager.Cache.GetPrefab<Humanoid>("SeekerBrute");
                seekerBrute.m_damageModifiers.m_poison = HitData.DamageModifier.VeryWeak;

                // Dodrio
                var _skirDod = PrefabManager.Cache.GetPrefab<Humanoid>("SkirSandburst_DoD");
                _skirDod.m_health = 1000;

                // Crone 2Phase
                var _skirVoidSum = PrefabManager.Cache.GetPrefab<ItemDrop>("SkirSandburst_VoidSum_DoD");
                // Base damage of the crone's void summon attack. The 0.3 multiplier set in the
                // loop below also applies, so 25 blunt and 15 lightning land as about 7.5 and 4.5
                // before armor and resistances.
                _skirVoidSum.m_itemData.m_shared.m_damages.m_blunt = 25;
                _skirVoidSum.m_itemData.m_shared.m_damages.m_lightning = 15;
                _skirVoidSum.m_itemData.m_shared.m_attack.m_attackHeight = 1.3f;
                _skirVoidSum.m_itemData.m_shared.m_attack.m_projectileAccuracy = 1;
                _skirVoidSum.m_itemData.m_shared.m_attack.m_projectileAccuracyMin = 5;

                var _wolfSpawn = PrefabManager.Cache.GetPrefab<SpawnAbility>("ForestWolf_Spawn_DoD");
                _wolfSpawn.m_minToSpawn = 1;
                _wolfSpawn.m_maxToSpawn = 1;
                // Each use spawns exactly one wolf, since min and max are both 1, and m_maxSpawned
                // is set to 2.
                _wolfSpawn.m_maxSpawned = 2;

                var _voidThrowProjectile = PrefabManager.Cache.GetPrefab<Projectile>("SkirSandburst_VoidThrow_Projectile_DoD");
                // A chance of 0 means the void throw projectile never spawns its on-hit object.
                _voidThrowProjectile.m_spawnOnHitChance = 0f;

                var _wolf = PrefabManager.Cache.GetPrefab<Humanoid>("ForestWolf_DoD");
                _wolf.m_staggerDamageFactor = 0.4f;
                // Summoned wolves get 100 health and a stagger damage factor of 0.4.
                _wolf.m_health = 100;
                var _wolfAtts = new string[] { "ForestWolf_Attack1_DoD", "ForestWolf_Attack2_DoD", "ForestWolf_Attack3_DoD" };
                foreach (var wolfAtt in _wolfAtts)
                {
                    // Halves the damage of each of the three wolf attacks.
                    PrefabManager.Cache.GetPrefab<ItemDrop>(wolfAtt).m_itemData.m_shared.m_attack.m_damageMultiplier = 0.5f;
                }

                var _skirAtts = new string[] { "SkirSandburst_Headdress_DoD", "SkirSandburst_Staff_DoD", "GoblinShaman_attack_poke", "SkirSandburst_FB_Attack_DoD", "SkirSandburst_Nova_DoD", "SkirSandburst_FWSum_DoD", "SkirSandburst_VoidSum_DoD", "SkirSandBurst_VoidAttack_DoD", "GoblinShaman_attack_fireball" };
                foreach (var skirAtt in _skirAtts)
                {
                    // Scales each listed attack to 30% damage. The two GoblinShaman entries are
                    // shared prefabs, so every creature using them is affected as well.
                    PrefabManager.Cache.GetPrefab<ItemDrop>(skirAtt).m_itemData.m_shared.m_attack.m_damageMultiplier = 0.3f;
                }

                var wallDod = PrefabManager.Cache.GetPrefab<SE_Shield>("SE_Shield_DoD");
                // The DoD shield status effect now absorbs 150 damage.
                wallDod.m_absorbDamage = 150;

            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while updating monsters: {ex}");
            }
            finally
            {
                PrefabManager.OnVanillaPrefabsAvailable -= UpdateMonsters;
            }
        }

        /// <summary>
        /// Adds rare drops to harvesting: a Leviathan gets DustRare, the lava cliff loses
        /// FlametalOre, and every pickable prefab gains essence extra drops. Every MineRock5 prefab
        /// gains dust drops after its existing weights are reset to 1. It walks all of ZNetScene's
        /// prefabs, which at OnPrefabsRegistered include other mods' custom prefabs, and
        /// unsubscribes afterwards so the drops are added once.
        /// </summary>
        private void AddHarvestingDrops()
        {
            try
            {
                // Looked up once before the loop so every added entry refers to the same prefab
                // objects; a name that isn't registered gives a null item.
                var dustMagic = PrefabManager.Instance.GetPrefab("DustMagic");
                var dustRare = PrefabManager.Instance.GetPrefab("DustRare");
                var essenceMagic = PrefabManager.Instance.GetPrefab("EssenceMagic");
                var essenceRare = PrefabManager.Instance.GetPrefab("EssenceRare");
                var essenceEpic = PrefabManager.Instance.GetPrefab("EssenceEpic");
                var essenceLegendary = PrefabManager.Instance.GetPrefab("EssenceLegendary");

                var _leviathan = PrefabManager.Instance.GetPrefab("Leviathan");
                // A weight of 0.5 makes DustRare half as likely per pick as an entry of weight 1
                // in the Leviathan's table.
                _leviathan.GetComponent<MineRock>().m_dropItems.m_drops.Add(new DropTable.DropData
                {
                    m_item = dustRare,
                    m_stackMin = 1,
                    m_stackMax = 1,
                    m_weight = 0.5f
                });

                // Removes every FlametalOre entry from the fractured lava cliff's drop table.
                var _lavaCliff = PrefabManager.Instance.GetPrefab("LavaCliffA_Frac_NB");
                _lavaCliff.GetComponent<MineRock5>().m_dropItems.m_drops.RemoveAll(item => item.m_item == PrefabManager.Cache.GetPrefab<GameObject>("FlametalOre"));

                // m_prefabs is ZNetScene's list of networked prefabs; each is checked for a
                // Pickable and a MineRock5, and one prefab can get both edits.
                var prefabs = ZNetScene.instance.m_prefabs;

                foreach (var gob in prefabs)
                {
                    var pickable = gob.GetComponent<Pickable>();
                    var mineRock5 = gob.GetComponent<MineRock5>();

                    if (pickable != null)
                    {
                        // Four essence entries with weights 1, 0.5, 0.2 and 0.05 sum to 1.75. On a
                        // pickable that had no extra drops before, an extra drop is magic about
                        // 57%, rare about 29%, epic about 11% and legendary about 3% of the time.
                        pickable.m_extraDrops.m_drops.Add(new DropTable.DropData
                        {
                            m_item = essenceMagic,
                            m_stackMin = 1,
                            m_stackMax = 1,
                            m_weight = 1f
                        });
                        pickable.m_extraDrops.m_drops.Add(new DropTable.DropData
                        {
                            m_item = essenceRare,
                            m_stackMin = 1,
                            m_stackMax = 1,
                            m_weight = 0.5f
                        });
                        pickable.m_extraDrops.m_drops.Add(new DropTable.DropData
                        {
                            m_item = essenceEpic,
                            m_stackMin = 1,
                            m_stackMax = 1,
                            m_weight = .2f
                        });
                        pickable.m_extraDrops.m_drops.Add(new DropTable.DropData
                        {
                            m_item = essenceLegendary,
                            m_stackMin = 1,
                            m_stackMax = 1,
                            m_weight = 0.05f
                        });
                        // Sets the chance that extra drops happen at all to 1% for every pickable.
                        // This replaces whatever chance it had before and applies to any extra
                        // drops it already listed.
                        pickable.m_extraDrops.m_dropChance = 0.01f;
                    }

                    if (mineRock5 != null)
                    {
                        // Each existing entry is copied out, given weight 1 and stored back at its
                        // index, so all original drops become equally likely. A rock that had two
                        // entries now totals 2 before the dust is added.
                        for (var i = 0; i < mineRock5.m_dropItems.m_drops.Count(); ++i)
                        {
                            var item = mineRock5.m_dropItems.m_drops[i];
                            item.m_weight = 1f;
                            mineRock5.m_dropItems.m_drops[i] = item;
                        }
                        // With two original entries the table totals 2.031, so a single pick is
                        // DustMagic about 1.5% of the time and DustRare about 0.05%.
                        mineRock5.m_dropItems.m_drops.Add(new DropTable.DropData
                        {
                            m_item = dustMagic,
                            m_stackMin = 1,
                            m_stackMax = 1,
                            m_weight = .03f
                        });
                        mineRock5.m_dropItems.m_drops.Add(new DropTable.DropData
                        {
                            m_item = dustRare,
                            m_stackMin = 1,
                            m_stackMax = 1,
                            m_weight = 0.001f
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception caught while picking prefabs: {ex}");
            }
            finally
            {
                PrefabManager.OnPrefabsRegistered -= AddHarvestingDrops;
            }
        }

        public static bool isModded = true;

        
        /// <summary>
        /// Harmony postfix on Player.FixedUpdate that runs each physics tick. It keeps each blood
        /// effect in step with its elemental set effect: present while the set effect is, removed
        /// otherwise.
        /// </summary>
        [HarmonyPatch]
        public static class PlayerUpdate
        {
            [HarmonyPatch(typeof(Player), "FixedUpdate")]
            [HarmonyPostfix]
            static void CheckForElemental(ref Player __instance)
            {
                if (__instance.GetSEMan().HaveStatusEffect("P2_SetEffect_InfusedElemental"))
                {
                    // resetTime true restarts the effect's timer when it is already present, so it
                    // keeps going for as long as the set effect lasts; the two zeros are the item
                    // level and skill level handed to the effect.
                    __instance.GetSEMan().AddStatusEffect("P2_SetEffect_InfusedBlood", true, 0, 0.0f);
                }
                else
                {
                    __instance.GetSEMan().RemoveStatusEffect("P2_SetEffect_InfusedBlood", true);
                }
                if (__instance.GetSEMan().HaveStatusEffect("P2_SetEffect_ForgedElemental"))
                {
                    __instance.GetSEMan().AddStatusEffect("P2_SetEffect_ForgedBlood", true, 0, 0.0f);
                }
                else
                {
                    __instance.GetSEMan().RemoveStatusEffect("P2_SetEffect_ForgedBlood", true);
                }
            }
        }

        /// <summary>
        /// Postfix on InventoryGui.DoCrafting; Harmony fills player from the original method's
        /// parameter of the same name. After a craft it may give the crafter two reagents, trying
        /// the rare one first.
        /// </summary>
        [HarmonyPatch]
        public class CraftingPatching
        {
            [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
            [HarmonyPostfix]
            private static void DidCrafting(Player player)
            {
                try
                {
                    var magicReagent = PrefabManager.Instance.GetPrefab("ReagentMagic");
                    var rareReagent = PrefabManager.Instance.GetPrefab("ReagentRare");

                    var rnd = new System.Random();
                    // Next(0, 100) returns 0 to 99, so <= 2 hits three values. The magic roll only
                    // happens when the rare branch did not fire, so with room for both it gives
                    // reagents on about 0.97 × 0.05 ≈ 4.85% of crafts. CanAddItem checks room for
                    // one item while two are picked up.
                    if (player.GetInventory().CanAddItem(rareReagent, 1) && rnd.Next(0, 100) <= 2)
                        // 3% chance for rare rune reagent
                        player.PickupPrefab(rareReagent, 2, false);
                    else if (player.GetInventory().CanAddItem(magicReagent, 1) && rnd.Next(0, 100) <= 4)
                        // 5% chance for magic rune reagent
                        player.PickupPrefab(magicReagent, 2, false);
                }
                catch (System.Exception ex)
                {
                    Jotunn.Logger.LogWarning($"Exception caught while trying to craft: {ex}");
                }
            }
        }


        /// <summary>
        /// Postfix on Fish.Pickup; Harmony passes the picking character by parameter name. After a
        /// fish is picked up it may give three essence.
        /// </summary>
        [HarmonyPatch]
        public class FishingPatching
        {
            [HarmonyPatch(typeof(Fish), "Pickup")]
            [HarmonyPostfix]
            static void DidFishing(Humanoid character)
            {
                try
                {
                    var magicEssence = PrefabManager.Instance.GetPrefab("EssenceMagic");
                    var rareEssence = PrefabManager.Instance.GetPrefab("EssenceRare");
                    var epicEssence = PrefabManager.Instance.GetPrefab("EssenceEpic");
                    var legendaryEssence = PrefabManager.Instance.GetPrefab("EssenceLegendary");

                    // Next(0, 100) returns 0 to 99. The first roll, <= 20, covers 21 values and
                    // gives three EssenceEpic; otherwise <= 25 covers 26 values, so the magic
                    // branch fires on about 0.79 × 0.26 ≈ 20.5% of pickups when there is room.
                    var rnd = new System.Random();

                    // 21% chance for epic essence
                    if (character.GetInventory().CanAddItem(rareEssence, 1) && rnd.Next(0, 100) <= 20)
                        character.PickupPrefab(epicEssence, 3, false);
                    // 26% chance for magic essence
                    else if (character.GetInventory().CanAddItem(magicEssence, 1) && rnd.Next(0, 100) <= 25)
                        character.PickupPrefab(magicEssence, 3, false);
                }
                catch (System.Exception ex)
                {
                    Jotunn.Logger.LogWarning($"Exception caught while trying to craft: {ex}");
                }
            }
        }

        /// <summary>
        /// Prefix on CharacterAnimEvent.FixedUpdate; Harmony injects the private fields m_character
        /// and m_animator through its triple-underscore parameter names. While the character has
        /// SetEffect_HeavyFenrir, it sets the animator speed to 1.4 before each tick.
        /// </summary>
        [HarmonyPatch]
        public static class CheckForAttack
        {
            [HarmonyPatch(typeof(CharacterAnimEvent), "FixedUpdate")]
            [HarmonyPrefix]
            static void Prefix(Character ___m_character, ref Animator ___m_animator)
            {
                if (___m_character.GetSEMan().HaveStatusEffect("SetEffect_HeavyFenrir"))
                {
                    ___m_animator.speed = 1.4f;
                }
            }
        }
    }
}
