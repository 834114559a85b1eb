/*
 * Builds item and equipment definitions from a short id and registers them with R2API together
 * with their four language strings. Both factories derive every token from the id, load the icon
 * through ModAssets, make a billboard pickup model from it, and add the def with empty display
 * rules. An item's tier is stored in a private field set by reflection, using the asset key that
 * TierDefKey picks. The Count helpers give the effective stack a body or master holds. They return
 * 0 when either the object or its inventory is missing, so event handlers can pass an absent
 * attacker.
 */
using System;
using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;

namespace LowKeyMidItems
{
    internal static class ItemFactory
    {
        internal const ItemTier CursedTier = (ItemTier)11;
        internal const ItemTier HexTier = (ItemTier)13;

        private static readonly FieldInfo itemTierDefField = typeof(ItemDef).GetField("_itemTierDef", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Maps a tier to the addressable key of its tier definition; any tier not listed gives
        /// null.
        /// </summary>
        private static string TierDefKey(ItemTier tier)
        {
            switch (tier)
            {
                case ItemTier.Tier1: return "RoR2/Base/Common/Tier1Def.asset";
                case ItemTier.Tier2: return "RoR2/Base/Common/Tier2Def.asset";
                case ItemTier.Tier3: return "RoR2/Base/Common/Tier3Def.asset";
                case ItemTier.Lunar: return "RoR2/Base/Common/LunarTierDef.asset";
                case ItemTier.Boss: return "RoR2/Base/Common/BossTierDef.asset";
                case ItemTier.VoidTier1: return "RoR2/DLC1/Common/VoidTier1Def.asset";
                case ItemTier.VoidTier2: return "RoR2/DLC1/Common/VoidTier2Def.asset";
                case CursedTier: return "RoR2/DLC4/CursedTierDef.asset";
                case HexTier: return "RoR2/DLC4/HexDef.asset";
                default: return null;
            }
        }

        public static ItemDef CreateItem(string id, string iconName, ItemTier tier, string displayName, string pickup, string description, string lore, params ItemTag[] tags)
        {
            // Example: id "ChaliceOfBlood" gives the token stem LKM_CHALICEOFBLOOD and the asset
            // name LKM_ChaliceOfBlood. AddTokens must use the same suffixes, or the text lookups
            // find nothing.
            string token = "LKM_" + id.ToUpperInvariant();
            ItemDef itemDef = ScriptableObject.CreateInstance<ItemDef>();
            itemDef.name = "LKM_" + id;
            itemDef.nameToken = token + "_NAME";
            itemDef.pickupToken = token + "_PICKUP";
            itemDef.descriptionToken = token + "_DESC";
            itemDef.loreToken = token + "_LORE";
            itemTierDefField.SetValue(itemDef, ModAssets.Load<ItemTierDef>(TierDefKey(tier)));
            itemDef.tags = tags;
            itemDef.canRemove = true;
            itemDef.hidden = false;
            Sprite sprite = ModAssets.LoadSprite(iconName);
            itemDef.pickupIconSprite = sprite;
            // The pickup model is named after the def, so each id gets its own model prefab.
            itemDef.pickupModelPrefab = ModAssets.CreatePickupModel(itemDef.name, sprite);
            AddTokens(token, displayName, pickup, description, lore);
            ItemAPI.Add(new CustomItem(itemDef, new ItemDisplayRuleDict()));
            return itemDef;
        }

        public static EquipmentDef CreateEquipment(string id, string iconName, float cooldown, string displayName, string pickup, string description, string lore)
        {
            string token = "LKM_" + id.ToUpperInvariant();
            EquipmentDef equipDef = ScriptableObject.CreateInstance<EquipmentDef>();
            equipDef.name = "LKM_" + id;
            equipDef.nameToken = token + "_NAME";
            equipDef.pickupToken = token + "_PICKUP";
            equipDef.descriptionToken = token + "_DESC";
            equipDef.loreToken = token + "_LORE";
            equipDef.cooldown = cooldown;
            equipDef.canDrop = true;
            equipDef.enigmaCompatible = true;
            equipDef.appearsInSinglePlayer = true;
            equipDef.appearsInMultiPlayer = true;
            equipDef.colorIndex = ColorCatalog.ColorIndex.Equipment;
            Sprite sprite = ModAssets.LoadSprite(iconName);
            equipDef.pickupIconSprite = sprite;
            equipDef.pickupModelPrefab = ModAssets.CreatePickupModel(equipDef.name, sprite);
            AddTokens(token, displayName, pickup, description, lore);
            ItemAPI.Add(new CustomEquipment(equipDef, new ItemDisplayRuleDict()));
            return equipDef;
        }

        /// <summary>
        /// Registers the four strings under the stem plus the same suffixes the defs point at.
        /// </summary>
        private static void AddTokens(string token, string displayName, string pickup, string description, string lore)
        {
            LanguageAPI.Add(token + "_NAME", displayName);
            LanguageAPI.Add(token + "_PICKUP", pickup);
            LanguageAPI.Add(token + "_DESC", description);
            LanguageAPI.Add(token + "_LORE", lore);
        }

        public static int Count(CharacterBody body, ItemDef def)
        {
            // Unity's overloaded truth test also treats destroyed objects as missing, so a dead
            // reference yields 0 instead of throwing.
            if (!body || !body.inventory)
            {
                return 0;
            }
            return body.inventory.GetItemCountEffective(def);
        }

        public static int Count(CharacterMaster master, ItemDef def)
        {
            if (!master || !master.inventory)
            {
                return 0;
            }
            return master.inventory.GetItemCountEffective(def);
        }
    }
}
