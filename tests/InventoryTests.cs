/*
 * Checks the inventory-side behaviour: picking up the grub rerolls held items within each tier,
 * void items take over their pairs, and boss groups gain the plug-in's boss items as extra drops.
 * Counts are read through itemAcquisitionOrder and permanent counts, and private BossGroup state
 * is reached by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LowKeyMidItems.Items;
using RoR2;
using UnityEngine;
using Xunit;

namespace LowKeyMidItems.Tests
{
    public class InventoryTests
    {
        /// <summary>
        /// Sums the permanent counts of every acquired item in that tier; for example, three
        /// Syringes give 3 for Tier1.
        /// </summary>
        static int TierCount(Inventory inventory, ItemTier tier) =>
            inventory.itemAcquisitionOrder.Where(i => ItemCatalog.GetItemDef(i).tier == tier).Sum(inventory.GetItemCountPermanent);

        [Fact]
        public void GrubRerollsEachTierOnEveryNewGrub()
        {
            Game.NewRun();
            Inventory inventory = Game.Player(Vector3.zero, RoR2Content.Items.Syringe, 3).inventory;
            inventory.GiveItemPermanent(RoR2Content.Items.Feather, 2);
            inventory.GiveItemPermanent(RoR2Content.Items.MinionLeash, 1);
            inventory.GiveItemPermanent(LitanousGrub.ItemDef, 1);
            // After the grub pickup each tier keeps its total (3 tier-1, 2 tier-2), MinionLeash
            // and the grub stay at 1, and no Plunger is held.
            Assert.Equal(3, TierCount(inventory, ItemTier.Tier1));
            Assert.Equal(2, TierCount(inventory, ItemTier.Tier2));
            Assert.Equal(0, inventory.GetItemCountPermanent(Plunger.ItemDef));
            Assert.Equal(1, inventory.GetItemCountPermanent(RoR2Content.Items.MinionLeash));
            Assert.Equal(1, inventory.GetItemCountPermanent(LitanousGrub.ItemDef));
            Assert.Single(Chat.log, line => line.Contains("Player picked up the litanous grub"));

            // Snapshot of every held item's count, used to show that removing a grub changes
            // nothing but the grub's own entry.
            var held = inventory.itemAcquisitionOrder.ToDictionary(i => i, inventory.GetItemCountPermanent);
            inventory.RemoveItemPermanent(LitanousGrub.ItemDef, 1);
            held.Remove(LitanousGrub.ItemDef.itemIndex);
            Assert.Equal(held, inventory.itemAcquisitionOrder.ToDictionary(i => i, inventory.GetItemCountPermanent));
            inventory.GiveItemPermanent(LitanousGrub.ItemDef, 1);
            // A second grub adds a second chat line, one per pickup.
            Assert.Equal(2, Chat.log.Count);
        }

        [Fact]
        public void VoidItemsCorruptTheirPairs()
        {
            Game.NewRun();
            ItemDef.Pair[] pairs = ItemCatalog.GetItemPairsForRelationship(DLC1Content.ItemRelationshipTypes.ContagiousItem);
            Assert.Contains(pairs, p => p.itemDef1 == FeralScrungler.ItemDef && p.itemDef2 == MurderousPrawn.ItemDef);
            Assert.Contains(pairs, p => p.itemDef1 == Plunger.ItemDef && p.itemDef2 == LitanousGrub.ItemDef);
            // Base-game pairs such as Missile's stay in the list next to the plug-in's two.
            Assert.Contains(pairs, p => p.itemDef1 == RoR2Content.Items.Missile);
            Inventory inventory = Game.Player(Vector3.zero, FeralScrungler.ItemDef, 3).inventory;
            inventory.GiveItemPermanent(MurderousPrawn.ItemDef, 1);
            // One prawn on top of three scrunglers converts them all: 3 + 1 = 4 prawns and 0
            // scrunglers.
            Assert.Equal(4, inventory.GetItemCountPermanent(MurderousPrawn.ItemDef));
            Assert.Equal(0, inventory.GetItemCountPermanent(FeralScrungler.ItemDef));
        }

        [Fact]
        public void BossGroupsDropThingamajigAndKrombCoreToo()
        {
            Game.NewRun();
            Game.Player(Vector3.zero);
            BossGroup group = new GameObject("Boss").AddComponent<BossGroup>();
            // bossDrops is private, so reflection fetches the list the group drops from, and Knurl
            // is added as its one base drop.
            var drops = (List<UniquePickup>)typeof(BossGroup).GetField("bossDrops", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(group);
            drops.Add(new UniquePickup(PickupCatalog.FindPickupIndex(RoR2Content.Items.Knurl.itemIndex)));
            group.DropRewards();
            group.DropRewards();
            var expected = new[] { RoR2Content.Items.Knurl, Thingamajig.ItemDef, KrombCore.ItemDef }.Select(i => PickupCatalog.FindPickupIndex(i.itemIndex));
            // After two DropRewards calls the list holds Knurl, then Thingamajig, then KrombCore,
            // so the plug-in items are added once and not on every call.
            Assert.Equal(expected, drops.Select(d => d.pickupIndex));
            var dropped = Object.FindObjectsOfType<GenericPickupController>();
            // With one player, the two calls leave two pickups, each one of those three items.
            Assert.Equal(2, dropped.Length);
            Assert.All(dropped, p => Assert.Contains(p.pickup.pickupIndex, expected));
        }
    }
}
