/*
 * Adds a void uncommon item whose on-hit proc spawns a server-only vortex object at the victim.
 * OnDamageDealt rolls the chance and creates a PerspectiveVortex, copying in the attacker, damage
 * and crit at spawn time. The vortex then runs on its own in FixedUpdate: it pulses an effect,
 * pulls enemies toward its center every 0.1 seconds and, after 4 seconds, fires one blast and
 * destroys itself. If the attacker disappears first, the vortex is removed without a blast.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace LowKeyMidItems.Items
{
    internal static class MurderousPrawn
    {
        public static ItemDef ItemDef;
        const float ChancePerStack = 3f;
        const float DamageCoefficient = 10f;   // that's the fun bit
        public static GameObject VortexEffect;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("MurderousPrawn", "MurderousPrawn", ItemTier.VoidTier2,
                "Murderous Prawn",
                "On hit chance to summon a total perspective vortex. <style=cIsVoid>Corrupts all Feral Scrunglers</style>.",
                "<style=cIsDamage>3%</style> <style=cStack>(+3% per stack)</style> chance on hit to summon a <style=cIsVoid>total perspective vortex</style> that drags in nearby enemies for <style=cIsUtility>4</style> seconds, then collapses for <style=cIsDamage>1000%</style> base damage. <style=cIsVoid>Corrupts all Feral Scrunglers</style>.",
                "The prawn has seen the entire universe, and a tiny dot that says \"you are here.\" It did not take it well.\n\nIt would like you to see it too.\n\nKnown exceptions: Beeblebrox. For him, bring a few Vogon's Prose.",
                ItemTag.Damage);

            VortexEffect = ModAssets.Load<GameObject>(
                "RoR2/Base/Nullifier/NullifierDeathBombExplosion.prefab");

            GlobalEventManager.onServerDamageDealt += OnDamageDealt;
        }

        static void OnDamageDealt(DamageReport report)
        {
            var damageInfo = report.damageInfo;
            // Skipping zero-proc hits also keeps the vortex's own collapse, which is fired with a
            // proc coefficient of 0, from chaining into new vortexes.
            if (!NetworkServer.active || damageInfo.procCoefficient <= 0f || damageInfo.rejected) return;

            CharacterBody body = report.attackerBody;
            int count = ItemFactory.Count(body, ItemDef);
            if (count <= 0 || !report.victimBody) return;
            // The chance grows linearly with stacks and is scaled by the proc coefficient: 2
            // stacks on a 0.5-proc hit give 3 × 2 × 0.5 = 3%.
            if (!Util.CheckRoll(ChancePerStack * count * damageInfo.procCoefficient, report.attackerMaster)) return;

            // A plain GameObject with no network identity, so the vortex exists only on the
            // server.
            var vortex = new GameObject("LKM_PerspectiveVortex")
                .AddComponent<PerspectiveVortex>();
            vortex.transform.position = report.victimBody.corePosition;
            vortex.attacker = body;
            // Damage and crit are fixed here, so later changes to the attacker's stats do not
            // alter this vortex's blast.
            vortex.damage = body.damage * DamageCoefficient;
            vortex.crit = body.RollCrit();
        }
    }

    internal class PerspectiveVortex : MonoBehaviour
    {
        const float Radius = 14f;
        const float Duration = 4f;
        const float PullInterval = 0.1f;
        const float PullSpeedPerTick = 2.5f;
        const float PulseInterval = 0.5f;

        public CharacterBody attacker;
        public float damage;
        public bool crit;
        float age;
        /// <summary>
        /// Both timers start at 0, so the first physics step pulses and pulls right away.
        /// </summary>
        float pullTimer;
        float pulseTimer;

        void FixedUpdate()
        {
            if (!NetworkServer.active || !attacker) { Destroy(gameObject); return; }

            age += Time.fixedDeltaTime;

            pulseTimer -= Time.fixedDeltaTime;
            if (pulseTimer <= 0f)
            {
                pulseTimer = PulseInterval;
                // The effect scale shrinks linearly from 14 to 5.6 over the lifetime; at age 2 it
                // is 14 × 0.7 = 9.8. Pulses come every 0.5 seconds, about 8 in 4 seconds.
                ModAssets.SpawnEffect(MurderousPrawn.VortexEffect, transform.position,
                    Radius * Mathf.Lerp(1f, 0.4f, age / Duration));
            }

            pullTimer -= Time.fixedDeltaTime;
            if (pullTimer <= 0f)
            {
                pullTimer = PullInterval;
                Pull();
            }

            // Checked after the pull, so the final tick still pulls before the blast.
            if (age >= Duration) Collapse();
        }

        void Pull()
        {
            Vector3 center = transform.position;
            var team = attacker.teamComponent.teamIndex;
            for (TeamIndex index = TeamIndex.Neutral; index < TeamIndex.Count; index++)
            {
                if (!TeamManager.IsTeamEnemy(team, index)) continue;
                foreach (var teamMember in TeamComponent.GetTeamMembers(index))
                {
                    var member = teamMember.body;
                    if (!member || !member.healthComponent || !member.healthComponent.alive) continue;
                    Vector3 toCenter = center - member.corePosition;
                    float distance = toCenter.magnitude;
                    // Targets within 1.5 units of the center are left alone, which also keeps the
                    // division below away from a near-zero distance.
                    if (distance > Radius || distance < 1.5f) continue;
                    // The force is multiplied by the target's mass, with 100 as the fallback when
                    // it has neither motor nor rigidbody. Since a motor's velocity change is force
                    // divided by mass, each pull moves targets by about the same amount whatever
                    // they weigh.
                    float mass = member.characterMotor ? member.characterMotor.mass :
                                 member.rigidbody ? member.rigidbody.mass : 100f;
                    member.healthComponent.TakeDamageForce(
                        toCenter / distance * PullSpeedPerTick * mass, true, false);
                }
            }
        }

        void Collapse()
        {
            ModAssets.SpawnEffect(MurderousPrawn.VortexEffect, transform.position, Radius);
            // With no force, no falloff and proc coefficient 0, every enemy within 14 units takes
            // the full stored damage. OnDamageDealt above ignores this hit, so it cannot spawn
            // another vortex.
            new BlastAttack
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                teamIndex = attacker.teamComponent.teamIndex,
                position = transform.position,
                radius = Radius,
                baseDamage = damage,
                baseForce = 0f,
                crit = crit,
                procCoefficient = 0f,
                falloffModel = BlastAttack.FalloffModel.None,
                damageColorIndex = DamageColorIndex.Void,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
            // Destroy waits for the frame's end; disabling stops the physics steps before it.
            enabled = false;
            Destroy(gameObject);
        }
    }
}
