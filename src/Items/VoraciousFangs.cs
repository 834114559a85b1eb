/*
 * Adds a legendary item whose kills set off area blasts that can chain. A death credited to a
 * holder fires a blast at once, unless the killing damage came from an earlier blast, which is
 * recognized by the shared inflictor object. Such deaths are queued and fired a moment later by a
 * global fixed-update handler. Each blast also spawns a FuryBarrage object, which plays randomly
 * placed visual explosions over 1.5 seconds and then destroys itself. Damage and queue work run
 * only on the server.
 */
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LowKeyMidItems.Items
{
    internal static class VoraciousFangs
    {
        public static ItemDef ItemDef;

        private const float DamageCoefficient = 6;
        private const int EffectsPerStack = 5;
        private const float BarrageDuration = 1.5f;
        private const float ScatterMultiplier = 1.75f;
        private const float SizePerStack = 0.5f;
        private const float ChainDelay = 0.15f;

        private static GameObject furyInflictor;
        private static GameObject[] furyEffects;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("VoraciousFangs", "VoraciousFangs", ItemTier.Tier3, "Voracious Fangs",
                "Kills unleash an arcane fury. Enemies killed by a fury unleash another.",
                "Killing an enemy unleashes an <style=cIsDamage>arcane fury</style> that deals <style=cIsDamage>600%</style> base damage to enemies within <style=cIsDamage>16m</style> <style=cStack>(+4m per stack)</style>, followed by <style=cIsDamage>5</style> <style=cStack>(+5 per stack)</style> explosions over <style=cIsUtility>1.5</style> seconds. Enemies killed by a fury unleash another fury. Bosses and execute-immune enemies are spared.",
                "The fangs are never full. Feed them one and they go looking for the next, and the next, and the one standing behind that one.",
                ItemTag.Damage, ItemTag.OnKillEffect);

            // The inflictor is never in a fight itself; it only marks a Fury's damage, so it is kept across scenes.
            furyInflictor = new GameObject("LKM_FuryInflictor");
            // Keeping it across scene loads lets the reference comparison in OnCharacterDeath keep
            // matching.
            Object.DontDestroyOnLoad(furyInflictor);
            furyEffects = new[]
            {
                CloneEffect("RoR2/Base/Common/VFX/OmniExplosionVFX.prefab", "LKM_FuryExplosion"),
                CloneEffect("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab", "LKM_FuryExplosionQuick"),
                CloneEffect("RoR2/Base/Nullifier/NullifierDeathBombExplosion.prefab", "LKM_FuryVoidExplosion")
            };

            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            RoR2Application.onFixedUpdate += UnleashPendingFuries;
        }

        // --- Fury effect prefabs ------------------------------------------------

        private static GameObject CloneEffect(string key, string name)
        {
            // The clone skips network registration and is flagged to always show and not be
            // pooled. It is then registered as an effect.
            GameObject effect = PrefabAPI.InstantiateClone(ModAssets.Load<GameObject>(key), name, false);
            VFXAttributes attributes = effect.GetComponent<VFXAttributes>();
            if (!attributes)
                attributes = effect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.DoNotPool = true;
            ContentAddition.AddEffect(effect);
            return effect;
        }

        // Bosses and execute-immune bodies.
        public static bool IsImportantBoss(CharacterBody body)
        {
            // Used by the blast filter, so bosses and execute-immune bodies take no fury damage.
            return body && (body.isBoss || (body.bodyFlags & CharacterBody.BodyFlags.ImmuneToExecutes) != 0);
        }

        // --- Arcane Fury -------------------------------------------------------

        private static readonly List<PendingFury> pendingFuries = new();

        /// <summary>
        /// One queued chain blast: who gets credit, where it goes off, and the fixed time at or
        /// after which it fires.
        /// </summary>
        private struct PendingFury
        {
            public CharacterBody attacker;
            public Vector3 center;
            public float time;
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active)
                return;
            CharacterBody attacker = report.attackerBody;
            // Only kills credited to a holder with at least one stack start a fury.
            if (ItemFactory.Count(attacker, ItemDef) <= 0)
                return;
            // Falls back to the damage position when the victim body is gone.
            Vector3 center = report.victimBody ? report.victimBody.corePosition : report.damageInfo.position;
            // Kills by a Fury chain into another one after a short delay.
            if (report.damageInfo != null && report.damageInfo.inflictor == furyInflictor)
            {
                // Example: a fury kill at fixed time 10.0 queues a blast that fires on the first
                // tick where fixed time reaches 10.15.
                pendingFuries.Add(new PendingFury
                {
                    attacker = attacker,
                    center = center,
                    time = Time.fixedTime + ChainDelay
                });
                return;
            }
            Unleash(attacker, center);
        }

        private static void UnleashPendingFuries()
        {
            if (!NetworkServer.active || pendingFuries.Count == 0)
                return;
            float now = Time.fixedTime;
            // Walking backward lets entries be removed by index without skipping any. Entries
            // added during the walk land above i and, being 0.15 seconds ahead, wait for a later
            // tick.
            for (int i = pendingFuries.Count - 1; i >= 0; i--)
            {
                if (i >= pendingFuries.Count || pendingFuries[i].time > now)
                    continue;
                PendingFury fury = pendingFuries[i];
                pendingFuries.RemoveAt(i);
                // A queued blast is dropped if the attacker is gone or no longer holds the item,
                // and its stack is read again when it fires.
                if (fury.attacker && ItemFactory.Count(fury.attacker, ItemDef) > 0)
                    Unleash(fury.attacker, fury.center);
            }
        }

        private static void Unleash(CharacterBody attacker, Vector3 center)
        {
            int stack = ItemFactory.Count(attacker, ItemDef);
            // One stack gives a 16 m radius and each further stack adds 4 m, so 3 stacks give 24
            // m.
            float radius = 12 + 4 * stack;
            new BlastAttack
            {
                // Deals full damage over the whole radius at six times the attacker's damage stat,
                // with its own crit roll. The filter spares the attacker and anything
                // IsImportantBoss matches. The inflictor marks any kills as fury kills.
                attacker = attacker.gameObject,
                inflictor = furyInflictor,
                teamIndex = attacker.teamComponent.teamIndex,
                position = center,
                radius = radius,
                baseDamage = attacker.damage * DamageCoefficient,
                baseForce = 2000f,
                crit = attacker.RollCrit(),
                procCoefficient = 0.5f,
                falloffModel = BlastAttack.FalloffModel.None,
                damageColorIndex = DamageColorIndex.DeathMark,
                attackerFiltering = (AttackerFiltering)6,
                filterCallback = (BlastAttack.BlastAttackFilterStruct target) =>
                    target.healthComponent.gameObject != attacker.gameObject && !IsImportantBoss(target.healthComponent.body)
            }.Fire();
            // Visual scale factor: 1 at one stack, 2 at three stacks.
            float size = 1 + SizePerStack * (stack - 1);
            ModAssets.SpawnEffect(furyEffects[Random.Range(0, furyEffects.Length)], center, radius * 0.5f * size);
            // Five barrage explosions per stack, each with a random start within 1.5 seconds. Each
            // is offset inside a circle of radius times 1.75 (28 m at a 16 m radius) and placed
            // between -0.2 and 0.6 radii in height.
            int effects = EffectsPerStack * stack;
            FuryBarrage barrage = new GameObject("LKM_FuryBarrage").AddComponent<FuryBarrage>();
            float spread = radius * ScatterMultiplier;
            for (int i = 0; i < effects; i++)
            {
                Vector2 offset = Random.insideUnitCircle * spread;
                barrage.Add(new FuryBarrage.Explosion
                {
                    time = Random.Range(0, BarrageDuration),
                    effect = furyEffects[Random.Range(0, furyEffects.Length)],
                    position = center + new Vector3(offset.x, Random.Range(-0.2f, 0.6f) * radius, offset.y),
                    scale = radius * Random.Range(0.2f, 0.9f) * size
                });
            }
        }
    }

    /// <summary>
    /// Spreads a set of visual explosions out over time.
    /// </summary>
    internal class FuryBarrage : MonoBehaviour
    {
        /// <summary>
        /// Explosions not yet spawned; order does not matter because each carries its own start
        /// time.
        /// </summary>
        private readonly List<Explosion> pending = new();
        private float age;

        public struct Explosion
        {
            public float time;
            public GameObject effect;
            public Vector3 position;
            public float scale;
        }

        public void Add(Explosion explosion)
        {
            pending.Add(explosion);
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            // The backward walk keeps RemoveAt from skipping the next entry.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                if (pending[i].time > age)
                    continue;
                ModAssets.SpawnEffect(pending[i].effect, pending[i].position, pending[i].scale);
                pending.RemoveAt(i);
            }
            // Once every explosion has played, the barrage object removes itself; one created with
            // nothing added goes on its first tick.
            if (pending.Count == 0)
                Destroy(gameObject);
        }
    }
}
