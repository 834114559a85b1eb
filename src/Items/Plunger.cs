using R2API;
using RoR2;

namespace LowKeyMidItems.Items
{
    internal static class Plunger
    {
        public static ItemDef ItemDef;

        private const float BaseStatPercent = 0.1f;

        private static void OnGetStatCoefficients(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            int count = ItemFactory.Count(body, ItemDef);
            if (count <= 0)
                return;
            // Each stack adds 10% to every multiplier; three stacks give +30%.
            float percent = BaseStatPercent * count;
            args.damageMultAdd += percent;
            args.attackSpeedMultAdd += percent;
            args.moveSpeedMultAdd += percent;
            args.healthMultAdd += percent;
            args.regenMultAdd += percent;
            args.jumpPowerMultAdd += percent;
            args.critDamageMultAdd += percent;
            // Crit chance is in percent points and armor is flat, so each stack gives +10 to both.
            args.critAdd += BaseStatPercent * 100 * count;
            args.armorAdd += BaseStatPercent * 100 * count;
        }
    }
}
