/*
 * Adds a boss-tier item that attaches a countdown behavior to each holder on the server. Every 120
 * seconds the behavior rolls a 50% chance through Util.CheckRoll, which factors in the master's
 * luck. On success it strikes one random living enemy within 60 units for the holder's damage
 * times the stack count. Init must run once before play: it builds the item, loads
 * KrombCore.StrikeEffect (which the behavior reads), registers the boss drop and hooks inventory
 * changes.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace LowKeyMidItems.Items
{
    internal static class KrombCore
    {
        public static ItemDef ItemDef;
        public static GameObject StrikeEffect;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("KrombCore", "KrombCore", ItemTier.Boss,
                "Kromb Core",
                "Has a 50% chance of dealing some damage every other minute.",
                "Every other minute, has a <style=cIsDamage>50%</style> chance of dealing <style=cIsDamage>some damage</style> <style=cStack>(more per stack)</style> to a random nearby enemy.",
                "It's a core. Of a kromb. It does something, sometimes, about half the time, every couple of minutes."
                + "\n\nField testers report that it is \"definitely a boss item.\"",
                ItemTag.Damage);
            StrikeEffect = ModAssets.Load<GameObject>(
                "RoR2/Base/Lightning/LightningStrikeImpact.prefab");

            BossDrops.Add(ItemDef);

            // Runs on every inventory change, server only. AddItemBehavior keeps a single
            // KrombCoreBehavior whose stack field matches the count passed in, and removes it when
            // that count is zero.
            CharacterBody.onBodyInventoryChangedGlobal += body =>
            {
                if (NetworkServer.active)
                    body.AddItemBehavior<KrombCoreBehavior>(ItemFactory.Count(body, ItemDef));
            };
        }
    }

    internal class KrombCoreBehavior : CharacterBody.ItemBehavior
    {
        const float Interval = 120f;
        const float Range = 60f;
        const float DamageCoefficientPerStack = 1f;

        /// <summary>
        /// Starts at a full interval, so the first strike check comes 120 seconds after the
        /// behavior is added.
        /// </summary>
        float timer = Interval;

        void FixedUpdate()
        {
            // Returning before the countdown freezes the timer while the holder is dead or
            // missing.
            if (!NetworkServer.active || !body || !body.healthComponent.alive) return;

            timer -= Time.fixedDeltaTime;
            if (timer > 0f) return;
            // The timer is reset before the roll and the target search, so a failed 50% roll or an
            // empty area still costs the whole 120 seconds.
            timer = Interval;

            if (!Util.CheckRoll(50f, body.master)) return;

            var candidates = new System.Collections.Generic.List<CharacterBody>();
            var team = body.teamComponent.teamIndex;
            for (TeamIndex index = TeamIndex.Neutral; index < TeamIndex.Count; index++)
            {
                if (!TeamManager.IsTeamEnemy(team, index)) continue;
                foreach (var teamMember in TeamComponent.GetTeamMembers(index))
                {
                    var member = teamMember.body;
                    if (!member || !member.healthComponent || !member.healthComponent.alive) continue;
                    // Squared distances avoid a square root: 60 units is compared against 3600.
                    if ((member.corePosition - body.corePosition).sqrMagnitude > Range * Range) continue;
                    candidates.Add(member);
                }
            }
            if (candidates.Count == 0) return;

            CharacterBody target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            ModAssets.SpawnEffect(KrombCore.StrikeEffect, target.corePosition, 1f);
            // Damage scales linearly with stacks: a body damage of 12 with 3 stacks deals 12 × 1 ×
            // 3 = 36 before crit.
            target.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = gameObject,
                inflictor = gameObject,
                damage = body.damage * DamageCoefficientPerStack * stack,
                crit = body.RollCrit(),
                position = target.corePosition,
                procCoefficient = 1f,
                damageColorIndex = DamageColorIndex.Bleed,
                damageType = DamageType.Generic
            });
        }
    }
}
