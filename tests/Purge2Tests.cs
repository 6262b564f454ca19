/*
 * Checks what the Purge2 plugin does to the world that Started seeds and wakes once: new items and
 * icons, recipes and conversions, set effects, and the trader, drop, ore, monster and location
 * changes, each read by name through Get. Most tests only read. Two tests change shared state and
 * restore it in finally blocks, which works because the assembly turns off parallel test runs. The
 * closing tests drive game code directly, building players or components and calling FixedUpdate,
 * DoCrafting or Pickup. Where the grants are random, they check wide ranges rather than exact
 * counts.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using static Tests.Started;

namespace Tests
{
    public class Purge2Tests
    {
        /// <summary>
        /// Forces Started's static constructor, so the plugins are loaded and the world is seeded
        /// and woken before any test here.
        /// </summary>
        public Purge2Tests() => Start();

        /// <summary>
        /// Lists a recipe's requirements in order as "amount name" pairs joined by commas, e.g. "1
        /// Copper, 1 Tin"; both the names and their order count in the Equal checks.
        /// </summary>
        private static string Costs(Recipe recipe) => string.Join(", ", recipe.m_resources.Select(requirement => $"{requirement.m_amount} {requirement.m_resItem.name}"));

        /// <summary>
        /// Single throws when no recipe or more than one makes the item, so each use also checks
        /// that the recipe is unique; recipes with no item compare as null and never match.
        /// </summary>
        private static Recipe RecipeFor(string item) => ObjectDB.instance.m_recipes.Single(recipe => recipe.m_item?.name == item);

        /// <summary>
        /// The new object is active, so Player's Awake, if it defines one, runs inside AddComponent
        /// and the player is ready on return.
        /// </summary>
        private static Player NewPlayer() => new GameObject("Player").AddComponent<Player>();

        [Fact]
        public void EightItemsSixWithRenderedIconsAndTheirRecipesAndConversions()
        {
            // Order matters: the first six names are the items expected to carry a rendered icon
            // and the last two none, as Take(6) and Skip(6) split them.
            var items = new[] { "ice_stone", "lava_stone", "spices", "frozen_bark", "black_thread", "velvet_petals", "black_scraps", "demon_wing" }.Select(item => Get<ItemDrop>($"p2_{item}")).ToList();
            Assert.All(items, item => Assert.Contains(item.gameObject, ObjectDB.instance.m_items));
            // Each icon list holds exactly one sprite named like its item, e.g. p2_ice_stone.
            Assert.All(items.Take(6), item => Assert.Equal(item.name, Assert.Single(item.m_itemData.m_shared.m_icons).name));
            Assert.All(items.Skip(6), item => Assert.Null(item.m_itemData.m_shared.m_icons));
            Assert.Equal(("piece_cauldron", "2 pepper, 1 p2_velvet_petals, 2 Thistle, 3 salt"), (RecipeFor("p2_spices").m_craftingStation.name, Costs(RecipeFor("p2_spices"))));
            Assert.Equal(("piece_workbench", 2, "1 DeerHide"), (RecipeFor("LeatherScraps").m_craftingStation.name, RecipeFor("LeatherScraps").m_amount, Costs(RecipeFor("LeatherScraps"))));
            var spun = Assert.Single(Get<Smelter>("piece_spinningwheel").m_conversion);
            Assert.Equal(("p2_black_scraps", "p2_black_thread"), (spun.m_from.name, spun.m_to.name));
        }

        [Fact]
        public void FiveStatusEffectsAndTheArmourSets()
        {
            var effects = new[] { "DragonBlood", "ForgedElemental", "ForgedBlood", "InfusedElemental", "InfusedBlood" }.Select(effect => Get<StatusEffect>($"P2_SetEffect_{effect}"));
            Assert.All(effects, effect => Assert.Contains(effect, ObjectDB.instance.m_StatusEffects));
            // Each tuple holds a set name, the suffix of the status effect its pieces must point
            // to, and the pieces; the four-piece Blood of Yggdrasil set is still checked for a set
            // size of 3.
            foreach (var (set, effect, pieces) in new[]
            {
                ("Dragon Blood", "DragonBlood", new[] { "lagihelmalt", "lagichest", "lagipants" }),
                ("Blood of Yggdrasil", "InfusedElemental", new[] { "CowlRouge_HV", "norahchest", "norahlegs", "norahhelmalt" }),
                ("One With Yggdrasil", "ForgedElemental", new[] { "CowlGreen_HV", "svenchest", "svenlegs" })
            })
            {
                var statusEffect = Get<StatusEffect>($"P2_SetEffect_{effect}");
                Assert.All(pieces.Select(piece => Get<ItemDrop>(piece).m_itemData.m_shared),
                    shared => Assert.Equal((set, 3, statusEffect), (shared.m_setName, shared.m_setSize, shared.m_setStatusEffect)));
                // Same compares references: the effect's icon must be the first piece's own first
                // sprite, which also needs that piece's icon list to be non-empty.
                Assert.Same(Get<ItemDrop>(pieces[0]).m_itemData.m_shared.m_icons[0], statusEffect.m_icon);
            }
            var knighted = Get<ItemDrop>("HelmetDragonBrown_HV").m_itemData.m_shared;
            // Started points knightchest, not this helmet, at SE_OdinsWaters_DoD; here the helmet
            // must carry the Wanderer set, 28 armour and that same effect instance.
            Assert.Equal(("Wanderer", 28f, Get<StatusEffect>("SE_OdinsWaters_DoD")), (knighted.m_setName, knighted.m_armor, knighted.m_setStatusEffect));
            Assert.Equal((null, 0), (Get<ItemDrop>("knighthelm").m_itemData.m_shared.m_setName, Get<ItemDrop>("knighthelm").m_itemData.m_shared.m_setSize));
            Assert.Equal(1.6f, Get<SE_Stats>("SetEffect_HeavyFenrir").m_healthRegenMultiplier);
            Assert.Equal("Moonlight", Get<ItemDrop>("obswolfhelm").m_itemData.m_shared.m_setName);
        }

        [Fact]
        public void HaldorSellsNoChickenEgg()
        {
            // Started seeded Haldor with ChickenEgg, FineWood, ChickenEgg; only FineWood may
            // remain, so both eggs, the duplicate included, must be gone.
            Assert.Equal("FineWood", Assert.Single(Get<Trader>("Haldor").m_items).m_prefab.name);
        }

        [Fact]
        public void TheFrometalVeinAndTheMeteoriteNeedHigherTools()
        {
            // The meteorite's tier of 7 is also the value the next test restores after changing
            // it.
            Assert.Equal((6, 7), (Get<MineRock5>("FrometalVein_frac").m_minToolTier, Get<MineRock>("MineRock_Meteorite").m_minToolTier));
        }

        [Fact]
        public void AHandlerThatMeetsAMissingPrefabLogsItsWarningAndChangesNothingAfterIt()
        {
            var vein = Get<GameObject>("FrometalVein_frac");
            var meteorite = Get<MineRock>("MineRock_Meteorite");
            // Renaming the vein makes a lookup of FrometalVein_frac miss, and the warning below
            // expects that miss to surface as a NullReferenceException.
            vein.name = "FrometalVein_gone";
            // Tier 2 serves as a marker: if ModifyOres went on past the vein to the meteorite and
            // wrote its tier, the later check for 2 would fail.
            meteorite.m_minToolTier = 2;
            try
            {
                // Run calls the private ModifyOres again through reflection; Log is the whole
                // console, unlike LoadLog, so it also holds the warning from this call.
                Run("Purge2", "ModifyOres");
                Assert.Contains("[Warning:Purge 2 Additions] Exception caught while modifing ores: System.NullReferenceException", Log);
                Assert.Equal(2, meteorite.m_minToolTier);
            }
            finally
            {
                // Restores both values so later tests on the shared world, such as the tier check
                // of 6 and 7, see them as loaded; with parallel runs off, no other test sees the
                // changed state in the meantime.
                vein.name = "FrometalVein_frac";
                meteorite.m_minToolTier = 7;
            }
        }

        [Fact]
        public void TheItemTweaks()
        {
            Assert.Equal((8f, 2f), (Get<Aoe>("AoE_SpellbookBlizzard_DoD").m_damage.m_frost, Get<Aoe>("AoE_SpellbookBlizzard_DoD").m_damagePerLevel.m_frost));
            Assert.Equal((8f, 2f), (Get<Aoe>("AoE_SpellbookStormStrike_DoD").m_damage.m_lightning, Get<Aoe>("AoE_SpellbookStormStrike_DoD").m_damagePerLevel.m_lightning));
            Assert.Same(Get<CraftingStation>("blackforge"), Get<StationExtension>("FlametalAnvils_DoD").m_craftingStation);
            foreach (var stand in new[] { "horizontal", "vertical" })
            {
                // Both item stand pieces must cost 4 FineWood and 1 BronzeNails, in that order,
                // each with recover set.
                Assert.Equal(new[] { "4 FineWood True", "1 BronzeNails True" }, Get<Piece>($"$custompiece_itemstand_{stand}_reduced").m_resources
                    .Select(requirement => $"{requirement.m_amount} {requirement.m_resItem.name} {requirement.m_recover}"));
            }
            Assert.Equal(90f, Get<StatusEffect>("SE_OdinsWaters_DoD").m_ttl);
            // Started gave Crow an rk_egg drop and a FineWood drop at weight 5; only the FineWood
            // entry may be left.
            Assert.Equal("FineWood", Assert.Single(Get<DropOnDestroyed>("Crow").m_dropWhenDestroyed.m_drops).m_item.name);
            // Started cleared this mace's icons to null; a single sprite named after the item must
            // now be there.
            Assert.Equal("PaladinMace_DoD", Assert.Single(Get<ItemDrop>("PaladinMace_DoD").m_itemData.m_shared.m_icons).name);
            // Same on the arrays: QueenDrop must share RRR_GrigHorn's icon array itself, not an
            // equal one.
            Assert.Same(Get<ItemDrop>("RRR_GrigHorn").m_itemData.m_shared.m_icons, Get<ItemDrop>("QueenDrop").m_itemData.m_shared.m_icons);
            // Recipe_Bronze5 yields 4 for 4 Copper and 2 Tin, while Recipe_Bronze yields 1 for one
            // of each.
            Assert.Equal((4, "4 Copper, 2 Tin"), (Get<Recipe>("Recipe_Bronze5").m_amount, Costs(Get<Recipe>("Recipe_Bronze5"))));
            Assert.Equal((1, "1 Copper, 1 Tin"), (Get<Recipe>("Recipe_Bronze").m_amount, Costs(Get<Recipe>("Recipe_Bronze"))));
            Assert.Equal(("forge", 3, "1 StaminaUpgrade_Wraith"), (RecipeFor("HelmetDragonBrown_HV").m_craftingStation.name, RecipeFor("HelmetDragonBrown_HV").m_minStationLevel, Costs(RecipeFor("HelmetDragonBrown_HV"))));
            // These are the per-level amounts of the cowl's three requirements, in recipe order.
            Assert.Equal(new[] { 5, 2, 5 }, RecipeFor("CowlGreen_HV").m_resources.Select(requirement => requirement.m_amountPerLevel));
            Assert.Equal(Skills.SkillType.ElementalMagic, Get<ItemDrop>("NinjaSword_DoD").m_itemData.m_shared.m_skillType);
            Assert.Equal(Skills.SkillType.BloodMagic, Get<ItemDrop>("Scythe2H_01_FA").m_itemData.m_shared.m_skillType);
        }

        [Fact]
        public void TheHarvestingDropsAreAddedOnce()
        {
            // Lists each drop as "item weight" joined by commas, e.g. "DustRare 0.5", so both
            // contents and order are compared.
            string Drops(DropTable table) => string.Join(", ", table.m_drops.Select(drop => $"{drop.m_item.name} {drop.m_weight}"));
            Assert.EndsWith("DustRare 0.5", Drops(Get<MineRock>("Leviathan").m_dropItems));
            // Started appended FlametalOre and BlackMarble at weight 5 each; the exact string
            // shows FlametalOre gone, BlackMarble at weight 1, and two dust drops added with
            // nothing else.
            Assert.Equal("BlackMarble 1, DustMagic 0.03, DustRare 0.001", Drops(Get<MineRock5>("LavaCliffA_Frac_NB").m_dropItems));
            var scene = ZNetScene.instance;
            try
            {
                var second = new GameObject("Second scene");
                // Deactivating first defers the new ZNetScene's Awake. On an active object,
                // AddComponent would wake it at once, before Bush is in its prefab list.
                // SetActive(true) then wakes it with Bush, which the world's own scene already
                // holds, listed a second time.
                second.SetActive(false);
                second.AddComponent<ZNetScene>().m_prefabs.Add(Bush);
                second.SetActive(true);
            }
            finally
            {
                // Put back in case the second scene's wake replaced the static instance, which
                // later tests read through ZNetScene.instance.
                ZNetScene.instance = scene;
            }
            var extra = Bush.GetComponent<Pickable>().m_extraDrops;
            // Exactly four essence entries at a 0.01 chance must be present; had the drops been
            // appended again on the second wake, the list would be longer.
            Assert.Equal(("EssenceMagic 1, EssenceRare 0.5, EssenceEpic 0.2, EssenceLegendary 0.05", 0.01f), (Drops(extra), extra.m_dropChance));
        }

        [Fact]
        public void TheRunestoneRecipesAndTheBearMeat()
        {
            foreach (var tier in new[] { "Magic", "Rare", "Epic", "Legendary" })
            {
                var recipe = RecipeFor($"Runestone{tier}");
                // For Magic, for example, this expects "20 ShardMagic, 10 DustMagic, 10
                // ReagentMagic, 10 EssenceMagic" at InscriptionTable_DoD.
                Assert.Equal(("InscriptionTable_DoD", $"20 Shard{tier}, 10 Dust{tier}, 10 Reagent{tier}, 10 Essence{tier}"), (recipe.m_craftingStation.name, Costs(recipe)));
            }
            var cooking = Assert.Single(Get<CookingStation>("piece_cookingstation_iron").m_conversion);
            Assert.Equal(("tb_rawbearmeat", "tb_cookedbearmeat", 90f), (cooking.m_from.name, cooking.m_to.name, cooking.m_cookTime));
        }

        [Fact]
        public void TheBossAndMonsterTweaks()
        {
            Assert.Equal("The Crone answers your summons.", Get<MonsterAI>("SkirSandburst_DoD").m_spawnMessage);
            Assert.Equal(("The demon is vanquished. Collect your reward.", "defeated_surtr"), (Get<MonsterAI>("Surtr").m_deathMessage, Get<Humanoid>("Surtr").m_defeatSetGlobalKey));
            Assert.Equal(Character.Faction.Demon, Get<Humanoid>("Hen").m_faction);
            Assert.Equal(HitData.DamageModifier.VeryWeak, Get<Humanoid>("SeekerBrute").m_damageModifiers.m_poison);
            Assert.Equal((1, 1, 2), (Get<SpawnAbility>("ForestWolf_Spawn_DoD").m_minToSpawn, Get<SpawnAbility>("ForestWolf_Spawn_DoD").m_maxToSpawn, Get<SpawnAbility>("ForestWolf_Spawn_DoD").m_maxSpawned));
            Assert.Equal(0.5f, Get<ItemDrop>("ForestWolf_Attack3_DoD").m_itemData.m_shared.m_attack.m_damageMultiplier);
            Assert.Equal(0.3f, Get<ItemDrop>("GoblinShaman_attack_fireball").m_itemData.m_shared.m_attack.m_damageMultiplier);
            Assert.Equal(150f, Get<SE_Shield>("SE_Shield_DoD").m_absorbDamage);
        }

        [Fact]
        public void TheBlastFurnaceMakesNoFlametalAndKeepsItsOtherConversions()
        {
            // Started appended FlametalOre>Flametal and CopperOre>Copper; Equal checks that the
            // Flametal conversion is gone and that the other three stand in this order.
            Assert.Equal(new[] { "CopperOre>Copper", "IronScrap>Iron", "SilverOre>Silver" },
                Get<Smelter>("blastfurnace").m_conversion.Select(conversion => $"{conversion.m_from.name}>{conversion.m_to.name}"));
        }

        [Fact]
        public void TheSpiderCaveIsNotGenerated()
        {
            Assert.False(ZoneManager.Instance.GetZoneLocation("SpiderCave01").m_enable);
        }

        [Fact]
        public void TheEnglishStrings()
        {
            Assert.Equal("Dragon Blood", LocalizationManager.Instance.TryTranslate("p2_dragonblood"));
            Assert.Equal("Book of the North", LocalizationManager.Instance.TryTranslate("item_spellbook_north_dod"));
        }

        [Fact]
        public void AnElementalSetEffectBringsItsBloodEffectWhileItLasts()
        {
            var player = NewPlayer();
            player.GetSEMan().AddStatusEffect("P2_SetEffect_InfusedElemental");
            // The check comes only after a FixedUpdate tick, by which the Infused elemental effect
            // must have brought its Infused blood effect and not the Forged one.
            player.FixedUpdate();
            Assert.True(player.GetSEMan().HaveStatusEffect("P2_SetEffect_InfusedBlood"));
            Assert.False(player.GetSEMan().HaveStatusEffect("P2_SetEffect_ForgedBlood"));
            player.GetSEMan().RemoveStatusEffect("P2_SetEffect_InfusedElemental");
            player.GetSEMan().AddStatusEffect("P2_SetEffect_ForgedElemental");
            // Swapping the elemental effect and ticking again must drop InfusedBlood and bring
            // ForgedBlood, so the blood effect follows whichever elemental effect is active.
            player.FixedUpdate();
            Assert.False(player.GetSEMan().HaveStatusEffect("P2_SetEffect_InfusedBlood"));
            Assert.True(player.GetSEMan().HaveStatusEffect("P2_SetEffect_ForgedBlood"));
        }

        [Fact]
        public void CraftingSometimesGrantsRuneReagentsOnlyWhenThereIsRoom()
        {
            var gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            var player = NewPlayer();
            var full = NewPlayer();
            // Thirty-two one-stone stacks are taken as filling this player's inventory; the final
            // check of zero reagents relies on no slot being left.
            for (var slot = 0; slot < 32; slot++)
            {
                full.GetInventory().AddItem(new GameObject($"Stone{slot}"), 1);
            }
            // Each player gets 300 crafts; grants are random, so the checks below use a range
            // rather than an exact count.
            for (var craft = 0; craft < 300; craft++)
            {
                gui.DoCrafting(player);
                gui.DoCrafting(full);
            }
            var reagents = player.GetInventory().CountItems("ReagentMagic") + player.GetInventory().CountItems("ReagentRare");
            // A floor of 2 shows that at least one grant happened in 300 crafts; the evenness
            // check holds only if every grant adds an even number of Magic and Rare reagents
            // together.
            Assert.InRange(reagents, 2, 300);
            Assert.Equal(0, reagents % 2);
            // None may land in the full inventory over the same 300 crafts.
            Assert.Equal(0, full.GetInventory().CountItems("ReagentMagic") + full.GetInventory().CountItems("ReagentRare"));
        }

        [Fact]
        public void CatchingFishSometimesGrantsEssencesToTheCatcher()
        {
            var fish = new GameObject("Fish1").AddComponent<Fish>();
            var player = NewPlayer();
            // Each of the 100 catches passes this player as the catcher, and at least 3 Epic and 3
            // Magic essences must reach that player's inventory.
            for (var catches = 0; catches < 100; catches++)
            {
                fish.Pickup(player);
            }
            Assert.InRange(player.GetInventory().CountItems("EssenceEpic"), 3, 300);
            Assert.InRange(player.GetInventory().CountItems("EssenceMagic"), 3, 300);
        }

        [Fact]
        public void TheHeavyFenrirSetQuickensTheAnimator()
        {
            var character = new GameObject("Wolf rider").AddComponent<Humanoid>();
            var animEvent = character.gameObject.AddComponent<CharacterAnimEvent>();
            // The anim event is wired by hand to the character and to a fresh Animator, whose
            // speed starts at 1.
            animEvent.m_character = character;
            animEvent.m_animator = character.gameObject.AddComponent<Animator>();
            // A first tick with no effect fixes the baseline at 1, so the later 1.4 comes from
            // SetEffect_HeavyFenrir alone.
            animEvent.FixedUpdate();
            Assert.Equal(1f, animEvent.m_animator.speed);
            character.GetSEMan().AddStatusEffect("SetEffect_HeavyFenrir");
            animEvent.FixedUpdate();
            Assert.Equal(1.4f, animEvent.m_animator.speed);
        }
    }
}
