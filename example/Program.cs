/*
 * Prints what the plugins added to the game's world. Plugins load first, so Jotunn's Harmony
 * postfixes are in place before any Awake runs. The world is then built inactive and its prefab
 * list copied, and activating it runs the ZNetScene, ObjectDB and ZoneSystem Awake methods
 * together with those postfixes. The printing then reads the singletons those Awakes set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Game.LoadPlugins();
            var world = Game.BuildWorld();
            // Copied with ToList before waking, because the ZNetScene postfix appends plugin
            // prefabs to this same list. The Except in the item loop then keeps only items that
            // were not here.
            var vanilla = world.GetComponent<ZNetScene>().m_prefabs.ToList();
            world.SetActive(true);

            Console.WriteLine("Items:");
            foreach (var item in ObjectDB.instance.m_items.Except(vanilla))
            {
                var icon = item.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons?.FirstOrDefault();
                Console.WriteLine($"  {Named(item.name)}, icon: {icon?.name ?? "none"}");
            }
            Console.WriteLine("Pieces:");
            // Every PieceTable prefab is searched, the game's own included, because plugin pieces
            // are added to whichever table their config names.
            foreach (var table in ZNetScene.instance.m_prefabs.Select(prefab => prefab.GetComponent<PieceTable>()).Where(table => table != null))
            {
                foreach (var piece in table.m_pieces.Select(prefab => prefab.GetComponent<Piece>()))
                {
                    Console.WriteLine($"  {table.name}: {Named(piece.name)} near {piece.m_craftingStation?.name}, costs {Costs(piece.m_resources)}");
                }
            }
            Console.WriteLine("Recipes:");
            foreach (var recipe in ObjectDB.instance.m_recipes)
            {
                Console.WriteLine($"  {recipe.name}: {recipe.m_amount} {recipe.m_item?.name} at {recipe.m_craftingStation?.name} level {recipe.m_minStationLevel}, costs {Costs(recipe.m_resources)}");
            }
            Console.WriteLine("Conversions:");
            foreach (var prefab in ZNetScene.instance.m_prefabs)
            {
                foreach (var conversion in prefab.GetComponent<Smelter>()?.m_conversion ?? new List<Smelter.ItemConversion>())
                {
                    Console.WriteLine($"  {prefab.name}: {conversion.m_from?.name} -> {conversion.m_to?.name}");
                }
                foreach (var conversion in prefab.GetComponent<CookingStation>()?.m_conversion ?? new List<CookingStation.ItemConversion>())
                {
                    Console.WriteLine($"  {prefab.name}: {conversion.m_from?.name} -> {conversion.m_to?.name} in {conversion.m_cookTime} s");
                }
            }
            Console.WriteLine("Status effects:");
            foreach (var statusEffect in ObjectDB.instance.m_StatusEffects)
            {
                Console.WriteLine($"  {statusEffect.name}, icon: {statusEffect.m_icon?.name ?? "none"}");
            }
            Console.WriteLine("Locations:");
            foreach (var location in ZoneSystem.instance.m_locations)
            {
                Console.WriteLine($"  {location.m_prefabName}: {location.m_biome} {location.m_biomeArea}, {location.m_quantity} of them, " +
                    $"distance {location.m_minDistance}-{location.m_maxDistance}{(location.m_enable ? "" : ", disabled")}");
            }
        }

        /// <summary>
        /// A name with its English text, where the plugins give one.
        /// </summary>
        private static string Named(string name)
        {
            var text = LocalizationManager.Instance.TryTranslate(name);
            // TryTranslate hands the word back unchanged when no localization has it, so equality
            // means no translation: with no entry, Foo prints as Foo; with the English entry Bar,
            // it prints as Foo "Bar".
            return text == name ? name : $"{name} \"{text}\"";
        }

        /// <summary>
        /// For example, 2 Copper with 1 per level and recover set prints as 2 Copper (+1 a level)
        /// (recoverable); several requirements are joined with commas, and an empty array prints as
        /// nothing.
        /// </summary>
        private static string Costs(Piece.Requirement[] requirements) => string.Join(", ", requirements.Select(requirement =>
            $"{requirement.m_amount} {requirement.m_resItem?.name}" +
            (requirement.m_amountPerLevel > 0 ? $" (+{requirement.m_amountPerLevel} a level)" : "") +
            (requirement.m_recover ? " (recoverable)" : "")));
    }
}
