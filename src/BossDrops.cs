/*
 * Adds the registered items to each boss group's private reward list just before it drops rewards.
 * Add collects the items and attaches the DropRewards hook on its first call only, so the hook
 * runs once however many items register. The hook reads the drop list by reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using RoR2;

namespace LowKeyMidItems
{
    internal static class BossDrops
    {
        private static readonly List<ItemDef> items = new List<ItemDef>();

        private static readonly FieldInfo bossDropsField = typeof(BossGroup).GetField("bossDrops", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void Add(ItemDef itemDef)
        {
            if (items.Count == 0)
            {
                On.RoR2.BossGroup.DropRewards += AddToBossDrops;
            }
            items.Add(itemDef);
        }

        private static void AddToBossDrops(On.RoR2.BossGroup.orig_DropRewards orig, BossGroup self)
        {
            if (bossDropsField?.GetValue(self) is List<UniquePickup> drops)
            {
                foreach (ItemDef itemDef in items)
                {
                    PickupIndex pickup = PickupCatalog.FindPickupIndex(itemDef.itemIndex);
                    if (pickup.isValid && !drops.Exists(drop => drop.pickupIndex == pickup))
                    {
                        drops.Add(new UniquePickup(pickup));
                    }
                }
            }
            // Runs after the list is extended, so the original reward roll can pick the added
            // items.
            orig(self);
        }
    }
}
