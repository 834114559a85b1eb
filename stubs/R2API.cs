// Stand-in for the R2API modules the plug-in depends on: items, language, stats, prefabs and content.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public class ItemDisplayRuleDict { }

    public class CustomItem
    {
        public ItemDef ItemDef;
        /// <summary>
        /// The display rules are dropped here. R2API uses them to place the item's model on each
        /// character.
        /// </summary>
        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict rules) { ItemDef = itemDef; }
    }

    public class CustomEquipment
    {
        public EquipmentDef EquipmentDef;
        public CustomEquipment(EquipmentDef equipmentDef, ItemDisplayRuleDict rules) { EquipmentDef = equipmentDef; }
    }

    /// <summary>Hands items and equipment to the game's catalogs at start-up.</summary>
    public static class ItemAPI
    {
        internal static readonly List<ItemDef> items = new List<ItemDef>();
        internal static readonly List<EquipmentDef> equipment = new List<EquipmentDef>();
        public static bool Add(CustomItem item) { items.Add(item.ItemDef); return true; }
        public static bool Add(CustomEquipment item) { equipment.Add(item.EquipmentDef); return true; }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.tokens[key] = value;
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float damageMultAdd, attackSpeedMultAdd, moveSpeedMultAdd, healthMultAdd, regenMultAdd,
                jumpPowerMultAdd, critDamageMultAdd, critAdd, armorAdd, baseCurseAdd;
            public float jumpPowerTotalMult = 1f;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        /// <summary>Raised while a body recalculates its stats.</summary>
        public static event StatHookEventHandler GetStatCoefficients;

        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }

    /// <summary>
    /// InstantiateClone ignores registerNetwork here. R2API registers the clone as a network prefab
    /// when that argument is true.
    /// </summary>
    public static class PrefabAPI
    {
        /// <summary>A copy kept as a prefab, outside the scene.</summary>
        public static GameObject InstantiateClone(GameObject original, string name, bool registerNetwork) =>
            UnityEngine.Scene.Clone(original, false, name);
    }

    /// <summary>Registers bodies, masters, buffs, effects and projectiles with the game at start-up.</summary>
    public static class ContentAddition
    {
        internal static readonly List<GameObject> bodies = new List<GameObject>(), masters = new List<GameObject>(),
            effects = new List<GameObject>(), projectiles = new List<GameObject>();
        internal static readonly List<BuffDef> buffs = new List<BuffDef>();
        /// <summary>
        /// Each Add here keeps the object without any check and returns true. R2API checks the
        /// object first and returns false when it rejects it, for instance a body object without a
        /// CharacterBody.
        /// </summary>
        public static bool AddBody(GameObject body) { bodies.Add(body); return true; }
        public static bool AddMaster(GameObject master) { masters.Add(master); return true; }
        public static bool AddBuffDef(BuffDef buff) { buffs.Add(buff); return true; }
        public static bool AddEffect(GameObject effect) { effects.Add(effect); return true; }
        public static bool AddProjectile(GameObject projectile) { projectiles.Add(projectile); return true; }
    }
}
