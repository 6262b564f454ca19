/*
 * Checks, against the world that Started builds once, what the five plugins leave behind: their
 * load log lines, the vegvisir zone locations, the magma smelter and its coal, the server tokens,
 * and the claw and fist weapons. Each test reads shared objects by name, through Get (Jotunn's
 * prefab cache) or through Jotunn's zone and localization managers. No test here changes anything,
 * so the tests do not depend on the order they run in.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using static Tests.Started;

namespace Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Touching Started runs its static constructor on first use, so the plugins are loaded and
        /// the world is awake before any test here, even if this class runs first.
        /// </summary>
        public PluginTests() => Start();

        /// <summary>
        /// These are type names of the plugin classes, matched exactly against each loaded
        /// BaseUnityPlugin; Plugin uses Single, so a missing or doubled plugin fails the test.
        /// </summary>
        private static readonly string[] Plugins = { "Custom_Vegvisirs", "MagmaSmelter", "ServerTokens", "PunchScratchNStab", "Purge2" };

        [Fact]
        public void TheFivePluginsLoadWithoutAWarningFromTheirLoadSteps()
        {
            Assert.All(Plugins, plugin => Assert.NotNull(Plugin(plugin)));
            // LoadLog holds only the console output captured while the plugins loaded, so warnings
            // from later tests cannot reach these checks; the trailing "0.0." accepts any version
            // that begins with it.
            Assert.All(new[] { "Custom Vegvisirs", "Magma Smelter", "Server Tokens", "Punch Scratch N Stab", "Purge 2 Additions" },
                name => Assert.Contains($"Loading [{name} 0.0.", LoadLog));
            Assert.DoesNotContain("Exception", LoadLog);
        }

        [Fact]
        public void SixVegvisirsStandOneInEachBiomeAndOnlyTheBlueOneHasADistanceBand()
        {
            var biomes = new[] { Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain, Heightmap.Biome.Plains, Heightmap.Biome.DeepNorth, Heightmap.Biome.AshLands };
            // Colours line up with biomes by index, so blue is the Black Forest location and cyan
            // the Mountain one; each location is fetched as cv_{colour}_vegvisir.
            var colours = new[] { "blue", "green", "cyan", "pink", "purple", "red" };
            var locations = colours.Select(colour => ZoneManager.Instance.GetZoneLocation($"cv_{colour}_vegvisir")).ToList();
            Assert.Equal(biomes, locations.Select(location => location.m_biome));
            Assert.All(locations, location => Assert.Equal((50, Heightmap.BiomeArea.Median, 200f), (location.m_quantity, location.m_biomeArea, location.m_minDistanceFromSimilar)));
            // Only index 0, the blue vegvisir, carries a 1000 to 7000 distance band; the other
            // five keep 0 at both ends.
            Assert.Equal((1000f, 7000f), (locations[0].m_minDistance, locations[0].m_maxDistance));
            Assert.All(locations.Skip(1), location => Assert.Equal((0f, 0f), (location.m_minDistance, location.m_maxDistance)));
            // Index 2 is cyan, the Mountain vegvisir, and it is the only one checked for a minimum
            // altitude.
            Assert.Equal(100f, locations[2].m_minAltitude);
        }

        [Fact]
        public void TheMagmaSmelterIsOnTheHammerNearTheBlackForgeAndTheMagmaCoalHasARenderedIcon()
        {
            var smelter = Get<Piece>("p2_magma_smelter");
            Assert.Contains(smelter.gameObject, Get<PieceTable>("Hammer").m_pieces);
            Assert.Contains(smelter.gameObject, ZNetScene.instance.m_prefabs);
            // Same, not Equal: the station must be the very blackforge object held in the cache.
            Assert.Same(Get<CraftingStation>("blackforge"), smelter.m_craftingStation);
            // Each requirement reads as amount, item name and recover flag, e.g. "20 BlackMarble
            // True", and Equal also checks their order.
            Assert.Equal(new[] { "20 BlackMarble True", "10 Bronze True", "20 p2_lava_stone True", "1 VoidlingCore_DoD True" },
                smelter.m_resources.Select(requirement => $"{requirement.m_amount} {requirement.m_resItem.name} {requirement.m_recover}"));
            var coal = Get<GameObject>("p2_magma_coal");
            Assert.Contains(coal, ObjectDB.instance.m_items);
            Assert.Equal("p2_magma_coal", Assert.Single(coal.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons).name);
        }

        [Fact]
        public void TheMagmaSmelterHoldsItsEightConversions()
        {
            // Equal compares the conversions in sequence, so a reordered list fails even with the
            // same eight pairs.
            Assert.Equal(new[] { "FlametalOre>Flametal", "OreFrometal>FrometalBar", "TinOre>Tin", "CopperOre>Copper", "CopperScrap>Copper", "IronScrap>Iron", "SilverOre>Silver", "BlackMetalScrap>BlackMetal" },
                Get<Smelter>("p2_magma_smelter").m_conversion.Select(conversion => $"{conversion.m_from.name}>{conversion.m_to.name}"));
        }

        [Fact]
        public void TheSmelterAndTheCoalHaveEnglishNames()
        {
            Assert.Equal("Magma Smelter", LocalizationManager.Instance.TryTranslate("p2_magma_smelter"));
            Assert.Equal("Magma Coal", LocalizationManager.Instance.TryTranslate("item_magma_coal"));
            Assert.StartsWith("Compressed from the lava flows", LocalizationManager.Instance.TryTranslate("item_magma_coal_description"));
        }

        [Fact]
        public void EightTokensAreItemsWithAnEnglishNameAndDescription()
        {
            // This is a lazy query, enumerated again by each Assert.All below; it yields the eight
            // names copper to adamantium, each prefixed st_.
            var tokens = new[] { "copper", "bronze", "silver", "gold", "platinum", "mithril", "orichalcum", "adamantium" }.Select(token => $"st_{token}");
            Assert.All(tokens, token => Assert.Contains(Get<GameObject>(token), ObjectDB.instance.m_items));
            Assert.All(tokens, token => Assert.Contains(Get<GameObject>(token), ZNetScene.instance.m_prefabs));
            Assert.Equal("Copper Allegiance", LocalizationManager.Instance.TryTranslate("st_copper"));
            Assert.StartsWith("A adamantium token", LocalizationManager.Instance.TryTranslate("st_adamantium_description"));
        }

        [Fact]
        public void SevenWeaponsAreItemsAndEachClawOrFistIsMadeFromItsTwinAtTheForge()
        {
            var weapons = new[] { "FireFistRight", "FireFistLeft", "SwampClawLeft", "SwampClawRight", "ColdClawLeft", "ColdClawRight", "FrostKnife" }.Select(weapon => $"{weapon}_PSNS");
            Assert.All(weapons, weapon => Assert.Contains(Get<GameObject>(weapon), ObjectDB.instance.m_items));
            // Only recipes whose item name ends in _PSNS are counted; for a recipe with no item,
            // the null-conditional yields null, which fails the == true test.
            var recipes = ObjectDB.instance.m_recipes.Where(recipe => recipe.m_item?.name.EndsWith("_PSNS") == true).ToList();
            Assert.Equal(6, recipes.Count);
            Assert.All(recipes, recipe =>
            {
                Assert.Equal(("forge", 4, 1), (recipe.m_craftingStation.name, recipe.m_minStationLevel, recipe.m_amount));
                // The twin swaps Left and Right in the item's name, e.g. FireFistLeft_PSNS must
                // cost exactly one FireFistRight_PSNS, with 0 per level and recover set.
                var twin = recipe.m_item.name.Contains("Left") ? recipe.m_item.name.Replace("Left", "Right") : recipe.m_item.name.Replace("Right", "Left");
                var requirement = Assert.Single(recipe.m_resources);
                Assert.Equal((twin, 1, 0, true), (requirement.m_resItem.name, requirement.m_amount, requirement.m_amountPerLevel, requirement.m_recover));
            });
            Assert.Equal("Coldheart", LocalizationManager.Instance.TryTranslate("item_frost_knife"));
            Assert.Equal("Demon Claws (left)", LocalizationManager.Instance.TryTranslate("item_firefist_L"));
        }
    }
}
