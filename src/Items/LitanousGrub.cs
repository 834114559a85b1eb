/*
 * Adds a void common item that rerolls an inventory whenever its permanent grub count rises, then
 * announces it in chat. OnInventoryChanged detects the rise through a per-inventory GrubTracker.
 * RuinBuild snapshots the inventory and replaces every other removable, visible stack, rolling
 * once per copy. RollItem draws from the run's drop list with a retry cap, and DropListFor maps a
 * tier to that list. DropListFor is public and also picks replacements for the orbital strike's
 * recycling. All of it needs an active Run.instance.
 */
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace LowKeyMidItems.Items
{
    // Litanous Grub: picking one up rerolls every other item into a random item
    // of the same tier.
    internal class GrubTracker : MonoBehaviour
    {
        /// <summary>
        /// Holds the last permanent grub count seen for this inventory. Each change is compared
        /// against it, so only increases trigger a reroll.
        /// </summary>
        public int lastCount;
    }

    internal static class LitanousGrub
    {
        public static ItemDef ItemDef;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("LitanousGrub", "LitanousGrub", ItemTier.VoidTier1, "Litanous Grub",
                "Picking it up rerolls your other items. <style=cIsVoid>Corrupts all Plungers</style>.",
                "Picking up a grub <style=cDeath>rerolls every other item</style> you hold into a random item of the <style=cIsUtility>same tier</style>, one copy at a time. Never rerolls into a Plunger or a grub. <style=cIsVoid>Corrupts all Plungers</style>.",
                "It recites the litany of everything you own, and by the end of it none of it is yours anymore.\n\nIt seems pleased.",
                ItemTag.Utility);

            LanguageAPI.Add("LKM_GRUB_RUINED",
                "<color=#ed7fcd>{0} picked up the litanous grub. Their build has been ruined.</color>");

            Inventory.onInventoryChangedGlobal += OnInventoryChanged;
        }

        // Server-only. Rerolls the build each time the permanent grub count goes up.
        static void OnInventoryChanged(Inventory inventory)
        {
            if (!NetworkServer.active || !Run.instance) return;
            var tracker = inventory.GetComponent<GrubTracker>();
            int count = inventory.GetItemCountPermanent(ItemDef);
            // The tracker is attached only once an inventory actually holds a grub, so inventories
            // that never get one carry no extra component.
            if (!tracker)
            {
                if (count <= 0) return;
                tracker = inventory.gameObject.AddComponent<GrubTracker>();
            }
            int previous = tracker.lastCount;
            // Stored before rerolling: if the item edits inside RuinBuild raise this event again,
            // the nested call sees count equal to lastCount and returns. Example: going from 0 to
            // 1 rerolls. Staying at 1 during an unrelated change does nothing. Dropping to 0 and
            // later returning to 1 rerolls again.
            tracker.lastCount = count;
            if (count <= previous) return;

            RuinBuild(inventory);

            var master = inventory.GetComponent<CharacterMaster>();
            var body = master ? master.GetBody() : null;
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage
            {
                baseToken = "LKM_GRUB_RUINED",
                paramTokens = new[] { body ? body.GetUserName() : "Someone" }
            });
        }

        static void RuinBuild(Inventory inventory)
        {
            // Seeded from the run's treasure RNG.
            var rng = new Xoroshiro128Plus(Run.instance.treasureRng.nextUlong);

            // Counts are copied out first because the loop below removes and gives items, which
            // can change itemAcquisitionOrder while it is being walked. Items given during the
            // reroll are not revisited in the same pass.
            var originals = new List<KeyValuePair<ItemIndex, int>>();
            foreach (var index in inventory.itemAcquisitionOrder)
            {
                int count = inventory.GetItemCountPermanent(index);
                if (count > 0) originals.Add(new KeyValuePair<ItemIndex, int>(index, count));
            }

            foreach (var pair in originals)
            {
                var def = ItemCatalog.GetItemDef(pair.Key);
                if (!def || def == ItemDef || def.hidden || !def.canRemove) continue;

                // Tiers without a drop list are left as they are.
                var pool = LitanousGrub.DropListFor(def.tier);
                if (pool == null || pool.Count == 0) continue;

                // The whole stack is removed, then each copy is rolled on its own: 3 copies of a
                // common can come back as 3 different commons.
                inventory.RemoveItemPermanent(pair.Key, pair.Value);
                for (int i = 0; i < pair.Value; i++)
                {
                    var rolled = RollItem(pool, rng);
                    if (rolled != ItemIndex.None) inventory.GiveItemPermanent(rolled, 1);
                }
            }
        }

        /// <summary>
        /// Returns ItemIndex.None after 10 rejected draws; the caller then gives nothing for that
        /// copy.
        /// </summary>
        static ItemIndex RollItem(List<PickupIndex> pool, Xoroshiro128Plus rng)
        {
            // Bounded retry: if a pool was somehow nothing but these two items,
            // give up rather than spin.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                // NextElementUniform weights every pool entry equally. Entries that are not items,
                // or are Plungers or grubs, are drawn again.
                var pickup = PickupCatalog.GetPickupDef(rng.NextElementUniform(pool));
                if (pickup == null || pickup.itemIndex == ItemIndex.None) continue;
                if (pickup.itemIndex == Plunger.ItemDef.itemIndex) continue;
                if (pickup.itemIndex == ItemDef.itemIndex) continue;
                return pickup.itemIndex;
            }
            return ItemIndex.None;
        }

        public static List<PickupIndex> DropListFor(ItemTier tier)
        {
            var run = Run.instance;
            // Run.instance must be non-null, and both callers check it first. Any tier not listed,
            // such as untiered items, yields null, which callers treat as nothing to roll.
            return tier switch
            {
                ItemTier.Tier1 => run.availableTier1DropList,
                ItemTier.Tier2 => run.availableTier2DropList,
                ItemTier.Tier3 => run.availableTier3DropList,
                ItemTier.Boss => run.availableBossDropList,
                ItemTier.Lunar => run.availableLunarItemDropList,
                ItemTier.VoidTier1 => run.availableVoidTier1DropList,
                ItemTier.VoidTier2 => run.availableVoidTier2DropList,
                ItemTier.VoidTier3 => run.availableVoidTier3DropList,
                ItemTier.VoidBoss => run.availableVoidBossDropList,
                _ => null
            };
        }
    }
}
