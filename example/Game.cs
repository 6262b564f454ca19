// The start plays the BepInEx loader and the game, no more: it loads Jotunn and the five plugins from its own
// folder, builds the game's world, wakes it and prints what the world then holds.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

namespace Example
{
    public static class Game
    {
        public static void LoadPlugins() => Chainloader.LoadPlugins(AppContext.BaseDirectory);

        /// <summary>
        /// The world, not yet awake: ZNetScene, ObjectDB and ZoneSystem holding the game's own prefabs that the
        /// plugins name (world.txt, in the placeholder bundle format), as the game has them.
        /// </summary>
        public static GameObject BuildWorld()
        {
            var vanilla = AssetBundle.LoadFromStream(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "world.txt"))).LoadAllAssets();
            var prefabs = vanilla.OfType<GameObject>().ToList();
            var items = prefabs.Where(prefab => prefab.GetComponent<ItemDrop>() != null).ToList();
            var recipes = vanilla.OfType<Recipe>().ToList();
            Piece.Requirement Requirement(string item, int amount) =>
                new Piece.Requirement { m_resItem = items.First(prefab => prefab.name == item).GetComponent<ItemDrop>(), m_amount = amount };
            // Each item of the game has an icon, each item stand one requirement, each bronze recipe two.
            items.ForEach(item => item.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { new Sprite { name = item.name } });
            foreach (var piece in prefabs.Select(prefab => prefab.GetComponent<Piece>()).Where(piece => piece != null))
            {
                piece.m_resources = new[] { Requirement("FineWood", 10) };
            }
            foreach (var recipe in recipes)
            {
                recipe.m_resources = new[] { Requirement("Copper", 2), Requirement("Tin", 1) };
            }

            var world = new GameObject("World");
            world.SetActive(false);
            world.AddComponent<ZNetScene>().m_prefabs.AddRange(prefabs);
            var objectDB = world.AddComponent<ObjectDB>();
            objectDB.m_items.AddRange(items);
            objectDB.m_recipes.AddRange(recipes);
            objectDB.m_StatusEffects.AddRange(vanilla.OfType<StatusEffect>());
            world.AddComponent<ZoneSystem>().m_locations.Add(new ZoneSystem.ZoneLocation { m_prefabName = "SpiderCave01" });
            return world;
        }
    }
}
