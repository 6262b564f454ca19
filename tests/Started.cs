using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Example;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Loads the plugins once through the example's path, builds the world holding what they name, gives it the
    /// values that Purge2's handlers change, and wakes it. The console, where the plugins log, is kept.
    /// </summary>
    internal static class Started
    {
        public static readonly StringWriter Console = new StringWriter();
        public static readonly string LoadLog;
        public static readonly GameObject Bush = new GameObject("RaspberryBush");

        static Started()
        {
            System.Console.SetOut(Console);
            Game.LoadPlugins();
            LoadLog = Console.ToString();
            var world = Game.BuildWorld();

            Get<Trader>("Haldor").m_items.AddRange(new[] { "ChickenEgg", "FineWood", "ChickenEgg" }
                .Select(item => new Trader.TradeItem { m_prefab = Get<ItemDrop>(item) }));
            Get<Smelter>("blastfurnace").m_conversion.AddRange(new[] { "Flametal", "Copper" }
                .Select(item => new Smelter.ItemConversion { m_from = Get<ItemDrop>(item + "Ore"), m_to = Get<ItemDrop>(item) }));
            foreach (var bird in new[] { "Seagal", "Crow" })
            {
                Get<DropOnDestroyed>(bird).m_dropWhenDestroyed.m_drops.AddRange(new[] { "rk_egg", "FineWood" }.Select(Drop));
            }
            Get<MineRock5>("LavaCliffA_Frac_NB").m_dropItems.m_drops.AddRange(new[] { "FlametalOre", "BlackMarble" }.Select(Drop));
            Get<ItemDrop>("PaladinMace_DoD").m_itemData.m_shared.m_icons = null;
            Get<ItemDrop>("knightchest").m_itemData.m_shared.m_setStatusEffect = Get<StatusEffect>("SE_OdinsWaters_DoD");
            Bush.AddComponent<Pickable>();
            world.GetComponent<ZNetScene>().m_prefabs.Add(Bush);

            world.SetActive(true);
        }

        public static string Log => Console.ToString();

        /// <summary>
        /// Called by each test class, so that the world stands before any test, even one that asks only Jotunn.
        /// </summary>
        public static void Start()
        {
        }

        public static T Get<T>(string name) where T : UnityEngine.Object => PrefabManager.Cache.GetPrefab<T>(name);

        public static BaseUnityPlugin Plugin(string name) =>
            Resources.FindObjectsOfTypeAll<BaseUnityPlugin>().Single(plugin => plugin.GetType().Name == name);

        /// <summary>
        /// Runs one of a plugin's own private steps again, as its event would.
        /// </summary>
        public static void Run(string plugin, string step) =>
            Plugin(plugin).GetType().GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin(plugin), null);

        private static DropTable.DropData Drop(string item) => new DropTable.DropData { m_item = Get<GameObject>(item), m_weight = 5f };
    }
}
