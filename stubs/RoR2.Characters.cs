// Stand-in for the game's RoR2 assembly, part two: masters, bodies, inventories, teams, damage and death.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral, Player, Monster, Lunar, Void, Count }

    public struct TeamMask
    {
        int mask;
        public static TeamMask GetEnemyTeams(TeamIndex team) => new TeamMask { mask = ~(1 << (int)team) };
        public bool HasTeam(TeamIndex team) => team >= 0 && (mask & (1 << (int)team)) != 0;
    }

    public static class TeamManager
    {
        public static bool IsTeamEnemy(TeamIndex a, TeamIndex b) => a != b;
    }

    public class TeamComponent : MonoBehaviour
    {
        static readonly List<TeamComponent>[] members = Enumerable.Range(0, (int)TeamIndex.Count).Select(_ => new List<TeamComponent>()).ToArray();
        TeamIndex team = TeamIndex.None;
        bool registered;

        public CharacterBody body => GetComponent<CharacterBody>();

        public TeamIndex teamIndex
        {
            get => team;
            set { OnDisable(); team = value; if (gameObject.inScene) OnEnable(); }
        }

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex team) =>
            team >= 0 && team < TeamIndex.Count ? members[(int)team].ToList().AsReadOnly() : new List<TeamComponent>().AsReadOnly();

        private void OnEnable()
        {
            if (!registered && team >= 0 && team < TeamIndex.Count) { members[(int)team].Add(this); registered = true; }
        }

        private void OnDisable()
        {
            if (registered) members[(int)team].Remove(this);
            registered = false;
        }
    }

    public class MinionOwnership
    {
        public CharacterMaster ownerMaster;
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static ReadOnlyCollection<PlayerCharacterMasterController> instances => list.AsReadOnly();
        public string userName = "Player";
        public CharacterMaster master => GetComponent<CharacterMaster>();
        private void OnEnable() => list.Add(this);
        private void OnDisable() => list.Remove(this);
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public float luck;
        public uint money;
        public TeamIndex teamIndex;
        CharacterBody body;
        bool outOfLives;

        public Inventory inventory => GetComponent<Inventory>();
        public MinionOwnership minionOwnership { get; } = new MinionOwnership();
        public CharacterBody GetBody() => body;
        public bool IsDeadAndOutOfLivesServer() => outOfLives;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.teamComponent.teamIndex = teamIndex;
            body.RecalculateStats();
            body.healthComponent.health = body.healthComponent.fullHealth;
            CharacterBody.RaiseStart(body);
            body.OnInventoryChanged();
            return body;
        }

        /// <summary>
        /// Any death marks the master as out of lives here. The game's master first checks for an
        /// extra life and can respawn the body instead.
        /// </summary>
        internal void OnBodyDeath() => outOfLives = true;

        public void TrueKill()
        {
            if (body && body.healthComponent.alive) body.healthComponent.Suicide();
            outOfLives = true;
        }
    }

    /// <summary>Puts a master and its body in the scene, on the summoner's team unless overridden.</summary>
    public class MasterSummon
    {
        public GameObject masterPrefab, summonerBodyObject;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        /// <summary>
        /// ignoreTeamMemberLimit and useAmbientLevel are read nowhere here. The game uses them to
        /// cap a team's members and to set the summoned master's level.
        /// </summary>
        public bool ignoreTeamMemberLimit;
        public bool? useAmbientLevel;
        public TeamIndex? teamIndexOverride;

        public CharacterMaster Perform()
        {
            CharacterMaster master = UnityEngine.Object.Instantiate(masterPrefab, position, rotation).GetComponent<CharacterMaster>();
            CharacterBody summoner = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            master.teamIndex = teamIndexOverride ?? (summoner ? summoner.teamComponent.teamIndex : TeamIndex.Monster);
            if (summoner) master.minionOwnership.ownerMaster = summoner.master;
            master.SpawnBody(position, rotation);
            return master;
        }
    }

    /// <summary>Permanent item counts (the effective count is the permanent one) and the acquisition order.</summary>
    public class Inventory : MonoBehaviour
    {
        public static event Action<Inventory> onInventoryChangedGlobal;
        readonly Dictionary<ItemIndex, int> counts = new Dictionary<ItemIndex, int>();
        public List<ItemIndex> itemAcquisitionOrder { get; } = new List<ItemIndex>();

        public int GetItemCountPermanent(ItemIndex index) => counts.TryGetValue(index, out int count) ? count : 0;
        public int GetItemCountPermanent(ItemDef def) => def ? GetItemCountPermanent(def.itemIndex) : 0;
        public int GetItemCountEffective(ItemDef def) => GetItemCountPermanent(def);
        public void GiveItemPermanent(ItemDef def, int count = 1) => GiveItemPermanent(def.itemIndex, count);
        public void RemoveItemPermanent(ItemDef def, int count = 1) => GiveItemPermanent(def.itemIndex, -count);
        public void RemoveItemPermanent(ItemIndex index, int count = 1) => GiveItemPermanent(index, -count);

        public void GiveItemPermanent(ItemIndex index, int count = 1)
        {
            if (index == ItemIndex.None || count == 0) return;
            int now = Math.Max(0, GetItemCountPermanent(index) + count);
            counts[index] = now;
            if (now > 0 && !itemAcquisitionOrder.Contains(index)) itemAcquisitionOrder.Add(index);
            if (now == 0) itemAcquisitionOrder.Remove(index);
            Items.ContagiousItemManager.OnInventoryChanged(this);
            onInventoryChangedGlobal?.Invoke(this);
            CharacterBody body = GetComponent<CharacterMaster>()?.GetBody();
            if (body) body.OnInventoryChanged();
        }
    }

    public class GenericSkill : MonoBehaviour { }
    public class Interactor : MonoBehaviour { }

    public class CharacterBody : MonoBehaviour
    {
        public static event Action<CharacterBody> onBodyStartGlobal, onBodyDestroyGlobal, onBodyInventoryChangedGlobal;

        [Flags]
        public enum BodyFlags { None = 0, IgnoreFallDamage = 1, Mechanical = 2, ImmuneToExecutes = 4 }

        public class ItemBehavior : MonoBehaviour
        {
            public CharacterBody body;
            public int stack;
        }

        public string baseNameToken;
        public Texture portraitIcon;
        public BodyIndex bodyIndex = BodyIndex.None;
        public BodyFlags bodyFlags;
        public bool isBoss, isElite;
        public float radius = 1f;
        public float baseMaxHealth = 100f, baseRegen = 1f, baseMoveSpeed = 7f, baseDamage = 12f, baseAttackSpeed = 1f,
            baseCrit, baseArmor, baseJumpPower = 15f;
        public float maxHealth, regen, moveSpeed, damage, attackSpeed, crit, armor, jumpPower, critMultiplier, cursePenalty;
        readonly List<(BuffDef buff, float end)> timedBuffs = new List<(BuffDef, float)>();

        public CharacterMaster master { get; internal set; }
        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public EquipmentSlot equipmentSlot => GetComponent<EquipmentSlot>();
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position;

        internal static void RaiseStart(CharacterBody body) => onBodyStartGlobal?.Invoke(body);
        private void OnDestroy() => onBodyDestroyGlobal?.Invoke(this);

        internal void OnInventoryChanged()
        {
            onBodyInventoryChangedGlobal?.Invoke(this);
            RecalculateStats();
        }

        /// <summary>Base stats with each coefficient the stat hook hands back applied.</summary>
        public void RecalculateStats()
        {
            // Only the coefficients the stat hook hands back change the base stats here. Level,
            // items, buffs and shields play no other part, unlike in the game's RecalculateStats.
            var args = R2API.RecalculateStatsAPI.Collect(this);
            cursePenalty = 1f + args.baseCurseAdd;
            maxHealth = baseMaxHealth * (1f + args.healthMultAdd) / cursePenalty;
            regen = baseRegen * (1f + args.regenMultAdd);
            moveSpeed = baseMoveSpeed * (1f + args.moveSpeedMultAdd);
            damage = baseDamage * (1f + args.damageMultAdd);
            attackSpeed = baseAttackSpeed * (1f + args.attackSpeedMultAdd);
            crit = baseCrit + args.critAdd;
            armor = baseArmor + args.armorAdd;
            jumpPower = baseJumpPower * (1f + args.jumpPowerMultAdd) * args.jumpPowerTotalMult;
            critMultiplier = 2f * (1f + args.critDamageMultAdd);
        }

        public T AddItemBehavior<T>(int stack) where T : ItemBehavior
        {
            T behavior = GetComponent<T>();
            if (stack <= 0)
            {
                if (behavior) Destroy(behavior);
                return null;
            }
            if (!behavior) (behavior = gameObject.AddComponent<T>()).body = this;
            behavior.stack = stack;
            return behavior;
        }

        public void AddTimedBuff(BuffDef buff, float duration)
        {
            if (!buff.canStack) timedBuffs.RemoveAll(b => b.buff == buff);
            timedBuffs.Add((buff, Time.fixedTime + duration));
        }

        public int GetBuffCount(BuffDef buff) => timedBuffs.Count(b => b.buff == buff);
        private void FixedUpdate() => timedBuffs.RemoveAll(b => b.end <= Time.fixedTime);

        public bool RollCrit() => Util.CheckRoll(crit, master);

        public string GetUserName() =>
            master && master.GetComponent<PlayerCharacterMasterController>() is PlayerCharacterMasterController player && player
                ? player.userName : Language.GetString(baseNameToken);

        /// <summary>The game's part of a skill use; hookable.</summary>
        public void OnSkillActivated(GenericSkill skill) => On.RoR2.CharacterBody.OnSkillActivatedChain.Compose((s, k) => { })(this, skill);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body.maxHealth;
        public bool alive => health > 0f;

        /// <summary>Takes health, raises onServerDamageDealt, and at zero the body dies; hookable.</summary>
        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.TakeDamageChain.Compose((self, info) =>
        {
            // Armor, crit and damage type are ignored here, so info.damage comes off health as
            // given. The game's TakeDamage multiplies the damage on a crit and reduces it by the
            // victim's armor.
            if (!self.alive || info.rejected) return;
            self.health -= info.damage;
            GlobalEventManager.RaiseDamageDealt(new DamageReport(info, self));
            if (!self.alive) self.Die(info);
        })(this, damageInfo);

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            // Only a CharacterMotor is pushed, and alwaysApply and disableAirControlUntilCollision
            // are ignored. The game also pushes a body that moves by rigidbody.
            CharacterMotor motor = body.characterMotor;
            if (motor) motor.velocity += force / motor.mass;
        }

        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null)
        {
            if (!alive) return;
            health = 0f;
            Die(new DamageInfo { attacker = killerOverride, inflictor = inflictorOverride, position = transform.position });
        }

        void Die(DamageInfo info)
        {
            GlobalEventManager.RaiseDeath(new DamageReport(info, this));
            body.master?.OnBodyDeath();
            // The body object is destroyed at once here. The game first puts the body through its
            // death state.
            Destroy(gameObject);
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public float mass = 100f;
        public Vector3 velocity;
        /// <summary>
        /// Velocity moves the transform with no gravity, friction or collision, unlike the game's
        /// motor.
        /// </summary>
        private void FixedUpdate() => transform.position += velocity * Time.fixedDeltaTime;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 aimOrigin => transform.position;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        private void LateUpdate() => UpdateModelTransform(Time.deltaTime);

        /// <summary>The game's part puts the model at the body's position and rotation; hookable.</summary>
        public void UpdateModelTransform(float deltaTime) => On.RoR2.ModelLocator.UpdateModelTransformChain.Compose((self, dt) =>
        {
            if (self.modelTransform) self.modelTransform.SetPositionAndRotation(self.transform.position, self.transform.rotation);
        })(this, deltaTime);
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
    }

    [Flags]
    public enum DamageType : uint { Generic = 0, BypassArmor = 2, Shock5s = 16 }

    [Flags]
    public enum DamageTypeExtended : ulong { Generic = 0, Electrical = 1 << 20 }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
    }

    public enum DamageColorIndex { Default, Poison, Hypothermia, Item, CritHeal, WeakPoint, Heal, Bleed, Nearby, Fragile, Void, DeathMark }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit, rejected;
        public GameObject attacker, inflictor;
        public Vector3 position;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public CharacterBody victimBody, attackerBody;
        public CharacterMaster attackerMaster;
        public bool victimIsElite;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim)
        {
            this.damageInfo = damageInfo;
            victimBody = victim.body;
            victimIsElite = victimBody.isElite;
            attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
        }
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal, onServerDamageDealt;
        internal static void RaiseDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
        internal static void RaiseDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    [Flags]
    public enum AttackerFiltering { Default = 0, AlwaysHitSelf = 1, NeverHitSelf = 2, AlwaysHit = 4 }

    /// <summary>Hits every living body of another team within the radius, the filter and NeverHitSelf respected.</summary>
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct BlastAttackFilterStruct
        {
            public HealthComponent healthComponent;
        }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit;
        public FalloffModel falloffModel;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;
        public Func<BlastAttackFilterStruct, bool> filterCallback;

        public void Fire()
        {
            // falloffModel and baseForce are not used, so every body hit takes the full baseDamage
            // and no push. The game lowers damage with distance under Linear or SweetSpot falloff
            // and applies the force.
            var hits = new List<HealthComponent>();
            for (TeamIndex team = TeamIndex.Neutral; team < TeamIndex.Count; team++)
            {
                if (team == teamIndex) continue;
                foreach (TeamComponent member in TeamComponent.GetTeamMembers(team))
                {
                    HealthComponent health = member.GetComponent<HealthComponent>();
                    if (!health || !health.alive || (member.transform.position - position).sqrMagnitude > radius * radius) continue;
                    if ((attackerFiltering & AttackerFiltering.NeverHitSelf) != 0 && member.gameObject == attacker) continue;
                    if (filterCallback != null && !filterCallback(new BlastAttackFilterStruct { healthComponent = health })) continue;
                    hits.Add(health);
                }
            }
            foreach (HealthComponent health in hits)
                health.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit, position = position,
                    procCoefficient = procCoefficient, damageColorIndex = damageColorIndex, damageType = damageType
                });
        }
    }

    public static class Util
    {
        /// <summary>Rolls once plus once per point of luck: the best roll counts with luck, the worst against.</summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master = null)
        {
            if (percentChance <= 0f) return false;
            int luck = master ? Mathf.RoundToInt(master.luck) : 0;
            bool result = UnityEngine.Random.Range(0f, 100f) < percentChance;
            for (int i = Math.Abs(luck); i > 0; i--)
            {
                bool roll = UnityEngine.Random.Range(0f, 100f) < percentChance;
                result = luck > 0 ? result || roll : result && roll;
            }
            return result;
        }
    }

    /// <summary>Hurt boxes of the masked teams within range and angle, nearest first; nothing blocks sight.</summary>
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle }

        public Vector3 searchOrigin, searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public TeamMask teamMaskFilter;
        public bool filterByLoS;
        public SortMode sortMode;
        List<HurtBox> results = new List<HurtBox>();

        public void RefreshCandidates()
        {
            // filterByLoS is not applied here. SortMode.Angle gives every result the key 0, so the
            // results keep the order in which they were found. The game's search checks line of
            // sight when asked and sorts by angle.
            results = Enumerable.Range(0, (int)TeamIndex.Count).Where(t => teamMaskFilter.HasTeam((TeamIndex)t))
                .SelectMany(t => TeamComponent.GetTeamMembers((TeamIndex)t)).Select(m => m.GetComponent<HurtBox>()).Where(h => h)
                .Where(h => Vector3.Distance(h.transform.position, searchOrigin) <= maxDistanceFilter
                    && Vector3.Angle(searchDirection, h.transform.position - searchOrigin) <= maxAngleFilter)
                .OrderBy(h => sortMode == SortMode.Distance ? Vector3.Distance(h.transform.position, searchOrigin) : 0f).ToList();
        }

        public IEnumerable<HurtBox> GetResults() => results;
    }

    public struct LayerIndex
    {
        public int mask;
        public static readonly LayerIndex world = new LayerIndex { mask = 1 };
    }
}

namespace RoR2.Items
{
    /// <summary>An inventory holding the second item of a ContagiousItem pair turns every copy of the first into it.</summary>
    public static class ContagiousItemManager
    {
        internal static void OnInventoryChanged(Inventory inventory)
        {
            foreach (ItemDef.Pair pair in ItemCatalog.GetItemPairsForRelationship(DLC1Content.ItemRelationshipTypes.ContagiousItem))
            {
                int count = inventory.GetItemCountPermanent(pair.itemDef1);
                if (count > 0 && inventory.GetItemCountPermanent(pair.itemDef2) > 0)
                {
                    inventory.RemoveItemPermanent(pair.itemDef1, count);
                    inventory.GiveItemPermanent(pair.itemDef2, count);
                }
            }
        }
    }
}
