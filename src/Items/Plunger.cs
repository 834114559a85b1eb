/*
 * Gives a common item that raises many stats at once. On each stat recalculation the hook reads
 * the holder's stack count and adds a share per stack to the multiplier terms and to the flat crit
 * and armor terms. Init must run before the hook can find the item's count.
 */
using R2API;
using RoR2;

namespace LowKeyMidItems.Items
{
    internal static class Plunger
    {
        public static ItemDef ItemDef;

        /// <summary>
        /// Fraction per stack; it is scaled by 100 for the flat crit chance and armor terms below.
        /// </summary>
        private const float BaseStatPercent = 0.1f;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("Plunger", "Plunger", ItemTier.Tier1, "Plunger",
                "+10% whatever.",
                "Increases <style=cIsDamage>damage</style>, <style=cIsDamage>attack speed</style>, <style=cIsUtility>movement speed</style>, <style=cIsHealing>maximum health</style>, <style=cIsHealing>regeneration</style>, <style=cIsUtility>jump power</style> and <style=cIsDamage>critical damage</style> by <style=cIsUtility>10%</style> <style=cStack>(+10% per stack)</style>, and <style=cIsDamage>critical chance</style> and <style=cIsUtility>armor</style> by <style=cIsUtility>10</style> <style=cStack>(+10 per stack)</style>.",
                "It unclogs things. It also makes you a little better at everything, by about ten percent, give or take.\n\nNobody knows why. Nobody has asked the plunger.",
                ItemTag.Damage, ItemTag.Utility, ItemTag.Healing);

            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        private static void OnGetStatCoefficients(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            int count = ItemFactory.Count(body, ItemDef);
            if (count <= 0)
                return;
            // Growth is linear: 3 stacks add 0.3 to each multiplier here and 30 to crit chance and
            // armor below.
            float percent = BaseStatPercent * count;
            args.damageMultAdd += percent;
            args.attackSpeedMultAdd += percent;
            args.moveSpeedMultAdd += percent;
            args.healthMultAdd += percent;
            args.regenMultAdd += percent;
            args.jumpPowerMultAdd += percent;
            args.critDamageMultAdd += percent;
            args.critAdd += BaseStatPercent * 100 * count;
            args.armorAdd += BaseStatPercent * 100 * count;
        }
    }
}
