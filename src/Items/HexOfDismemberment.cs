/*
 * Adds a hex item that zeroes jump power for any holder and keeps a DismembermentBehavior on
 * bodies that carry it. The stat hook, the inventory-change hook and the model transform hook keep
 * this current together. Crawl is called after each original model update, so it acts on the
 * freshly placed model transform.
 */
using RoR2;

namespace LowKeyMidItems.Items
{
    internal static class HexOfDismemberment
    {
        public static ItemDef ItemDef;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("HexOfDismemberment", "HexOfDismemberment", ItemFactory.HexTier, "Hex of Dismemberment",
                "Your character loses their legs.",
                "Your character <style=cDeath>loses their legs</style>. You can no longer jump, and have to crawl everywhere.\n<style=cSub>Fuck you.</style>",
                "Good news: Petrichor V is surprisingly wheelchair accessible.\n\nBad news: everything else.",
                ItemTag.OnKillEffect, ItemTag.ObliterationRelated);

            R2API.RecalculateStatsAPI.GetStatCoefficients += (body, args) =>
            {
                if (ItemFactory.Count(body, ItemDef) > 0)
                {
                    args.jumpPowerTotalMult = 0f;
                }
            };
            // AddItemBehavior receives the current stack, which keeps the component in step with
            // whether the item is held.
            CharacterBody.onBodyInventoryChangedGlobal += body => body.AddItemBehavior<DismembermentBehavior>(ItemFactory.Count(body, ItemDef));
            On.RoR2.ModelLocator.UpdateModelTransform += (orig, self, deltaTime) =>
            {
                orig(self, deltaTime);
                DismembermentBehavior behavior = self.GetComponent<DismembermentBehavior>();
                if (behavior && self.modelTransform)
                {
                    behavior.Crawl(self.modelTransform);
                }
            };
        }
    }
}
