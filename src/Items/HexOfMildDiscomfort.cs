/*
 * Raises the price of each available money chest by a fee taken from the hex stacks that all
 * players hold together, rechecked twice a second on the server. DiscomfortFee sits on each
 * adjusted chest and remembers its base cost and the last fee added. The fee can then change
 * without losing a price set elsewhere.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace LowKeyMidItems.Items
{
    internal class DiscomfortFee : MonoBehaviour
    {
        public int baseCost;
        public int fee;
    }

    internal static class HexOfMildDiscomfort
    {
        public static ItemDef ItemDef;

        private const float UpdateInterval = 0.5f;
        private static float updateTimer;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("HexOfMildDiscomfort", "HexOfMildDiscomfort", ItemFactory.HexTier, "Hex of Mild Discomfort",
                "All chests cost 1 extra gold.",
                "All chests cost <style=cDeath>1</style> <style=cStack>(+1 per stack)</style> extra gold. <style=cDeath>Scales with time.</style>\n<style=cSub>Stacks from every player add up.</style>",
                "It's only one gold. What's one gold? Don't worry about it.\n\nDon't look at the fine print either.",
                ItemTag.OnKillEffect, ItemTag.ObliterationRelated);

            RoR2Application.onFixedUpdate += UpdateChestPrices;
        }

        private static void UpdateChestPrices()
        {
            if (!NetworkServer.active || !Run.instance)
            {
                return;
            }
            updateTimer -= Time.fixedDeltaTime;
            if (updateTimer > 0f)
            {
                return;
            }
            updateTimer = UpdateInterval;

            int count = 0;
            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                count += ItemFactory.Count(player.master, ItemDef);
            }
            float difficulty = Run.instance.difficultyCoefficient;
            // Example: two stacks across players at difficulty 1.5 give ceil(2.25) = 3 per stack,
            // a fee of 6.
            int fee = count * Mathf.CeilToInt(difficulty * difficulty);

            foreach (ChestBehavior chestBehavior in InstanceTracker.GetInstancesList<ChestBehavior>())
            {
                PurchaseInteraction purchase = chestBehavior.GetComponent<PurchaseInteraction>();
                if (!purchase || purchase.costType != CostTypeIndex.Money || !purchase.available)
                {
                    continue;
                }
                DiscomfortFee discomfort = chestBehavior.GetComponent<DiscomfortFee>();
                if (!discomfort)
                {
                    // A chest gets the component only once a fee exists, so without the hex chests
                    // stay untouched.
                    if (fee == 0)
                    {
                        continue;
                    }
                    discomfort = chestBehavior.gameObject.AddComponent<DiscomfortFee>();
                }
                // A cost that no longer equals base plus fee means something else repriced the
                // chest, so the base is rebuilt. A fresh component has both at 0: a 25 gold chest
                // gets base 25, and with fee 6 its cost becomes 31.
                if (purchase.cost != discomfort.baseCost + discomfort.fee)
                {
                    discomfort.baseCost = purchase.cost - discomfort.fee;
                }
                if (discomfort.fee != fee)
                {
                    discomfort.fee = fee;
                    // Networkcost is the synced setter, so clients see the new price.
                    purchase.Networkcost = discomfort.baseCost + fee;
                }
            }
        }
    }
}
