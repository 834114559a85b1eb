/*
 * Adds an item that can summon a scrungler minion on kill, a stackable blib debuff that raises
 * electric damage, and a networked gagwini bubble that spreads blib. Init must run before anything
 * uses Blib or the prefabs: it creates the buff, clones the minion body and master, builds the
 * bubble prefab and attaches the hooks. The body start and destroy events keep a list of living
 * scrunglers. The death handler uses it to find a scrungler near a dying elite and to allow one
 * scrungler per owner. Bubbles pulse on the server and call ApplyBlib, which also notifies
 * ChaliceOfBlood.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace LowKeyMidItems.Items
{
    internal static class FeralScrungler
    {
        public static ItemDef ItemDef;
        public static BuffDef Blib;

        private static GameObject scrunglerBodyPrefab;
        private static GameObject scrunglerMasterPrefab;
        private static GameObject bubblePrefab;
        /// <summary>
        /// Holds scrungler bodies from start until their object is destroyed, so an entry can be
        /// dead but still present; readers check alive.
        /// </summary>
        private static readonly List<CharacterBody> livingScrunglers = new List<CharacterBody>();

        private const float EliteDeathRadius = 40f;
        private const float BlibDuration = 15f;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("FeralScrungler", "FeralScrungler", ItemTier.Tier2, "Feral Scrungler",
                "Tiny chance on kill to summon the scrungler. Elites that die near it leave gagwini bubbles.",
                "<style=cIsUtility>1%</style> <style=cStack>(+0.0005% per stack)</style> chance on kill to summon <style=cIsUtility>the scrungler</style>. While the scrungler is alive, <style=cIsDamage>elite monsters</style> that die near it create a <style=cIsUtility>gagwini bubble</style> on death. The gagwini bubble applies <style=cIsDamage>1</style> stack of <style=cIsDamage>blib</style> to monsters inside it. Blib increases damage from <style=cIsDamage>electric attacks</style> by <style=cIsDamage>3%</style> <style=cStack>(+1% per stack)</style>. When the scrungler dies, it pops into one final gagwini bubble.",
                "It was in the vents. It has always been in the vents.\n\nDo not make eye contact with the scrungler. Do not feed the scrungler. If the scrungler offers you a gagwini, accept it. You do not want to know what happens if you refuse.",
                ItemTag.Damage, ItemTag.SprintRelated);

            Blib = ScriptableObject.CreateInstance<BuffDef>();
            Blib.name = "LKM_Blib";
            Blib.canStack = true;
            Blib.isDebuff = true;
            Blib.buffColor = new Color(0.55f, 1f, 0.35f);
            Blib.iconSprite = ModAssets.LoadSprite("FeralScrungler");
            ContentAddition.AddBuffDef(Blib);

            scrunglerBodyPrefab = Minions.CloneBody("RoR2/Base/Imp/ImpBody.prefab", "LKMScrunglerBody",
                "LKM_SCRUNGLER_BODY_NAME", "The Scrungler", ModAssets.LoadSprite("FeralScrungler"));
            scrunglerMasterPrefab = Minions.CloneMaster("RoR2/Base/Imp/ImpMaster.prefab", "LKMScrunglerMaster", scrunglerBodyPrefab);
            bubblePrefab = CreateBubblePrefab();

            CharacterBody.onBodyStartGlobal += body =>
            {
                if (IsScrungler(body))
                {
                    livingScrunglers.Add(body);
                }
            };
            CharacterBody.onBodyDestroyGlobal += body => livingScrunglers.Remove(body);
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            On.RoR2.HealthComponent.TakeDamage += AmplifyElectricDamage;
        }

        private static bool IsScrungler(CharacterBody body)
        {
            // The None check stops a body without a catalog index from matching when the lookup
            // also returns None.
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == BodyCatalog.FindBodyIndex(scrunglerBodyPrefab);
        }

        private static GameObject CreateBubblePrefab()
        {
            GameObject bubble = new GameObject("LKMGagwiniBubble");
            // The root carries the NetworkIdentity, so a spawned bubble also exists on clients and
            // runs its own Update there for the visual.
            bubble.AddComponent<NetworkIdentity>();
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.name = "Sphere";
            // Removing the collider keeps the visual sphere from blocking anything; Pulse measures
            // blib range by distance instead.
            Object.DestroyImmediate(sphere.GetComponent<Collider>());
            sphere.GetComponent<MeshRenderer>().sharedMaterial = ModAssets.Load<Material>("RoR2/Base/Clay/matClayBubble.mat");
            sphere.transform.SetParent(bubble.transform, false);
            // Starts at zero size, and GagwiniBubble grows it. The child must keep the name Sphere
            // because GagwiniBubble.Awake finds it by that name.
            sphere.transform.localScale = Vector3.zero;
            bubble.AddComponent<GagwiniBubble>();
            // The clone is registered for networking and becomes the prefab; the scene template is
            // then destroyed.
            GameObject prefab = PrefabAPI.InstantiateClone(bubble, "LKMGagwiniBubble", true);
            Object.Destroy(bubble);
            return prefab;
        }

        private static void SpawnBubble(Vector3 position, TeamIndex team, CharacterMaster owner)
        {
            GameObject bubble = Object.Instantiate(bubblePrefab, position, Quaternion.identity);
            GagwiniBubble gagwini = bubble.GetComponent<GagwiniBubble>();
            // Team and owner are plain fields set before spawning; only Pulse reads them, and
            // Pulse runs on the server.
            gagwini.teamIndex = team;
            gagwini.ownerMaster = owner;
            NetworkServer.Spawn(bubble);
        }

        private static CharacterMaster OwnerOf(CharacterBody scrungler)
        {
            // Gives null for a scrungler without a master or owner; bubbles and blibs from it then
            // carry no source for the chalice.
            return scrungler.master ? scrungler.master.minionOwnership.ownerMaster : null;
        }

        public static void ApplyBlib(CharacterBody target, CharacterMaster source)
        {
            // Each call adds another timed 15 second stack, so the blib count rises with repeated
            // applications.
            target.AddTimedBuff(Blib, BlibDuration);
            ChaliceOfBlood.OnBlibApplied(source);
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active || !report.victimBody)
            {
                return;
            }
            CharacterBody victim = report.victimBody;
            // A dying scrungler leaves a bubble of its own team, credited to its owner.
            if (IsScrungler(victim))
            {
                SpawnBubble(victim.corePosition, victim.teamComponent.teamIndex, OwnerOf(victim));
            }
            else if (report.victimIsElite)
            {
                // Only the first living scrungler that is hostile to the victim and within 40
                // units counts, compared on squared distance (1600). The break keeps one elite
                // from spawning several bubbles.
                foreach (CharacterBody scrungler in livingScrunglers)
                {
                    if (scrungler && scrungler.healthComponent.alive && TeamManager.IsTeamEnemy(scrungler.teamComponent.teamIndex, victim.teamComponent.teamIndex)
                        && (scrungler.corePosition - victim.corePosition).sqrMagnitude <= EliteDeathRadius * EliteDeathRadius)
                    {
                        SpawnBubble(victim.corePosition, scrungler.teamComponent.teamIndex, OwnerOf(scrungler));
                        break;
                    }
                }
            }

            // The summon roll runs for every kill, including a scrungler's death, after the bubble
            // step.
            CharacterMaster killerMaster = report.attackerMaster;
            int stack = ItemFactory.Count(killerMaster, ItemDef);
            // Owners who already have a living scrungler get no roll, which caps it at one per
            // owner.
            if (stack <= 0 || !report.attackerBody || OwnsScrungler(killerMaster))
            {
                return;
            }
            // CheckRoll takes a percent: one stack gives 1%, and three give 1 + 0.0005 × 2 =
            // 1.001%.
            if (Util.CheckRoll(1f + 0.0005f * (stack - 1), killerMaster))
            {
                Minions.Summon(scrunglerMasterPrefab, report.attackerBody);
            }
        }

        private static bool OwnsScrungler(CharacterMaster owner)
        {
            foreach (CharacterBody scrungler in livingScrunglers)
            {
                if (scrungler && scrungler.master && scrungler.master.minionOwnership.ownerMaster == owner)
                {
                    return true;
                }
            }
            return false;
        }

        private static void AmplifyElectricDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Scales the damage before the original runs, so every later step sees the raised
            // value. One stack gives ×1.03; three give 1.03 + 0.01 × 2 = ×1.05.
            if (self.body && (damageInfo.damageType.damageTypeExtended & DamageTypeExtended.Electrical) != 0)
            {
                int count = self.body.GetBuffCount(Blib);
                if (count > 0)
                {
                    damageInfo.damage *= 1.03f + 0.01f * (count - 1);
                }
            }
            orig(self, damageInfo);
        }
    }

    /// <summary>
    /// Expanding sphere that, on the server, gives each enemy of its team inside a 10 unit radius
    /// one blib stack during its 8 second life.
    /// </summary>
    internal class GagwiniBubble : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public CharacterMaster ownerMaster;

        private const float Radius = 10f;
        private const float Lifetime = 8f;
        private const float PulseInterval = 0.5f;

        private Transform sphere;
        private float age;
        private float pulseTimer;
        /// <summary>
        /// Health components this bubble has already blibbed. HashSet.Add returns false for
        /// repeats, which limits each victim to one stack per bubble.
        /// </summary>
        private readonly HashSet<HealthComponent> blibbed = new HashSet<HealthComponent>();

        private void Awake()
        {
            sphere = transform.Find("Sphere");
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Grows over the first 0.3 s and shrinks over the last 0.4 s; at age 0.15 the factor
            // is 0.5, giving a 10 unit diameter out of the full 20. Unity's sphere primitive is
            // one unit across, hence Radius × 2.
            float scale = Mathf.Clamp01(age / 0.3f) * Mathf.Clamp01((Lifetime - age) / 0.4f);
            sphere.localScale = Vector3.one * (Radius * 2f) * scale;
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            // The timer starts at zero, so the first physics step pulses at once and then every
            // 0.5 s, roughly 16 pulses over the lifetime.
            pulseTimer -= Time.fixedDeltaTime;
            if (pulseTimer <= 0f)
            {
                pulseTimer = PulseInterval;
                Pulse();
            }
            // Age advances in Update, so this physics-step check reads the frame clock.
            if (age >= Lifetime)
            {
                // Destroy waits for the frame's end; disabling stops the physics steps before it.
                enabled = false;
                NetworkServer.Destroy(gameObject);
            }
        }

        private void Pulse()
        {
            TeamMask enemies = TeamMask.GetEnemyTeams(teamIndex);
            for (TeamIndex team = TeamIndex.Neutral; team < TeamIndex.Count; team++)
            {
                if (!enemies.HasTeam(team))
                {
                    continue;
                }
                foreach (TeamComponent member in TeamComponent.GetTeamMembers(team))
                {
                    CharacterBody body = member.body;
                    // Range is the squared distance from the body's core to the bubble centre. The
                    // Add call comes last, so only bodies that pass the other tests are recorded.
                    if (body && body.healthComponent && body.healthComponent.alive
                        && (body.corePosition - transform.position).sqrMagnitude <= Radius * Radius
                        && blibbed.Add(body.healthComponent))
                    {
                        FeralScrungler.ApplyBlib(body, ownerMaster);
                    }
                }
            }
        }
    }
}
