/*
 * Adds a lunar item that kills enemies who aim at its holder, at the price of a health curse. Init
 * registers the item and a kill effect, and adds curse per stack through the stat hook. On the
 * server it keeps a BaculumBehavior on each body, with a stack that matches the item count. The
 * behavior polls ten times a second and tests every living hostile's aim against the holder's core
 * position. It collects those with a clear sightline and only then kills them.
 */
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LowKeyMidItems.Items
{
    internal static class TwistedBaculum
    {
        public static ItemDef ItemDef;
        public static GameObject StareKillEffect;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("TwistedBaculum",
                "TwistedBaculum",
                ItemTier.Lunar,
                "Twisted Baculum",
                "Immediately kill any enemy that looks at you. <color=#FF7F7F>BUT... you kinda smell bad.</color>",
                "<style=cDeath>Immediately kill</style> any enemy that <style=cIsUtility>looks at you</style>.\n" +
                "<color=#FF7F7F>but....</color>\n" +
                "you kinda <style=cIsHealth>smell bad</style>, reducing your <style=cIsHealth>maximum health</style> by <style=cIsHealth>10%</style> <style=cStack>(+10% per stack)</style>.",
                "Don't ask where it came from. Don't ask what it's from. Definitely don't ask why everything that sees it drops dead.\n\n" +
                "The smell is, unfortunately, part of the deal.",
                ItemTag.Damage, ItemTag.OnKillEffect);

            StareKillEffect = ModAssets.Load<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab");

            RecalculateStatsAPI.GetStatCoefficients += (body, args) =>
            {
                int count = ItemFactory.Count(body, ItemDef);
                // Adds 0.1 per stack to the curse value that the stat hook folds into maximum
                // health; with no stacks, curse is untouched.
                if (count > 0)
                    args.baseCurseAdd += 0.1f * count;
            };

            CharacterBody.onBodyInventoryChangedGlobal += body =>
            {
                // Runs on every inventory change; the game's AddItemBehavior updates the stack
                // when the count is positive and removes the behavior when it is zero.
                if (NetworkServer.active)
                    body.AddItemBehavior<BaculumBehavior>(ItemFactory.Count(body, ItemDef));
            };
        }
    }

    internal class BaculumBehavior : CharacterBody.ItemBehavior
    {
        private const float CheckInterval = 0.1f;
        private const float MaxStareDistance = 150;
        /// <summary>
        /// Cosine of 10 degrees, about 0.985; an enemy aiming 15 degrees off gives a dot of about
        /// 0.966 and is skipped.
        /// </summary>
        private static readonly float stareCone = Mathf.Cos(10 * Mathf.Deg2Rad);

        private readonly List<HealthComponent> victims = new();
        private float timer;

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !body.healthComponent.alive)
                return;
            timer -= Time.fixedDeltaTime;
            // timer starts at zero, so the first check runs on the first server tick and then
            // every 0.1 seconds.
            if (timer > 0)
                return;
            timer = CheckInterval;

            Vector3 eye = body.corePosition;
            TeamIndex team = body.teamComponent.teamIndex;
            // Walks every team index and keeps only those hostile to the holder's team.
            for (TeamIndex enemy = TeamIndex.Neutral; enemy < TeamIndex.Count; enemy++)
            {
                if (!TeamManager.IsTeamEnemy(team, enemy))
                    continue;
                foreach (TeamComponent tc in TeamComponent.GetTeamMembers(enemy))
                {
                    CharacterBody enemyBody = tc.body;
                    if (!enemyBody || !enemyBody.inputBank || !enemyBody.healthComponent || !enemyBody.healthComponent.alive)
                        continue;
                    if ((enemyBody.bodyFlags & CharacterBody.BodyFlags.ImmuneToExecutes) != 0)
                        continue;
                    Vector3 aimOrigin = enemyBody.inputBank.aimOrigin;
                    Vector3 toEye = eye - aimOrigin;
                    float distance = toEye.magnitude;
                    // The lower bound keeps the division below away from a near-zero length.
                    if (distance > MaxStareDistance || distance < 0.01f)
                        continue;
                    if (Vector3.Dot(enemyBody.inputBank.aimDirection, toEye / distance) < stareCone)
                        continue;
                    // Any world geometry between the enemy's aim origin and the holder's core
                    // blocks the stare.
                    if (Physics.Linecast(aimOrigin, eye, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                        continue;
                    victims.Add(enemyBody.healthComponent);
                }
            }
            foreach (HealthComponent victim in victims)
            {
                ModAssets.SpawnEffect(TwistedBaculum.StareKillEffect, victim.body.corePosition, victim.body.radius);
                // The holder is passed as both killer and inflictor, so the death is credited to
                // it.
                victim.Suicide(gameObject, gameObject);
            }
            victims.Clear();
        }
    }
}
