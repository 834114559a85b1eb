// Stand-in for the game's RoR2 assembly, part three: interactables, pickups, effects, chat, cameras and projectiles.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum CostTypeIndex { None, Money, PercentHealth, LunarCoin, WhiteItem }

    public class PurchaseInteraction : MonoBehaviour
    {
        public CostTypeIndex costType = CostTypeIndex.Money;
        public int cost;
        public bool available = true;
        public int Networkcost { get => cost; set => cost = value; }

        /// <summary>The game's part charges the activator's master and takes the purchase; hookable.</summary>
        public void OnInteractionBegin(Interactor activator) => On.RoR2.PurchaseInteraction.OnInteractionBeginChain.Compose((self, a) =>
        {
            if (!self.available) return;
            CharacterMaster master = a ? a.GetComponent<CharacterBody>()?.master : null;
            if (self.costType == CostTypeIndex.Money && master) master.money -= (uint)Mathf.Max(0, self.cost);
            self.available = false;
        })(this, activator);
    }

    public class ShopTerminalBehavior : MonoBehaviour { }

    public class ChestBehavior : MonoBehaviour
    {
        private void OnEnable() => InstanceTracker.Add(this);
        private void OnDisable() => InstanceTracker.Remove(this);
    }

    public static class InstanceTracker
    {
        static class Of<T> { internal static readonly List<T> list = new List<T>(); }
        public static List<T> GetInstancesList<T>() => Of<T>.list;
        public static void Add<T>(T instance) => Of<T>.list.Add(instance);
        public static void Remove<T>(T instance) => Of<T>.list.Remove(instance);
    }

    public class JumpVolume : MonoBehaviour
    {
        public bool alignJumpVelocityToTransform;
        public Vector3 jumpVelocity;

        /// <summary>The game's part launches the body; hookable.</summary>
        public void OnTriggerStay(Collider other) => On.RoR2.JumpVolume.OnTriggerStayChain.Compose((self, o) =>
        {
            CharacterMotor motor = o.GetComponent<CharacterMotor>();
            if (motor) motor.velocity = self.alignJumpVelocityToTransform ? self.transform.up * self.jumpVelocity.magnitude : self.jumpVelocity;
        })(this, other);
    }

    public static class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition) => body.transform.position = targetFootPosition;
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public CharacterBody characterBody => GetComponent<CharacterBody>();

        /// <summary>The game's own action performs none of the plug-in's equipment and returns false; hookable.</summary>
        public bool PerformEquipmentAction(EquipmentDef equipmentDef) =>
            On.RoR2.EquipmentSlot.PerformEquipmentActionChain.Compose((self, def) => false)(this, equipmentDef);
    }

    public class GenericPickupController : MonoBehaviour
    {
        public UniquePickup pickup;

        public static GenericPickupController CreatePickup(UniquePickup pickup, Vector3 position)
        {
            var controller = new GameObject("GenericPickup").AddComponent<GenericPickupController>();
            controller.pickup = pickup;
            controller.transform.position = position;
            return controller;
        }
    }

    public class BossGroup : MonoBehaviour
    {
        private readonly List<UniquePickup> bossDrops = new List<UniquePickup>();

        /// <summary>The game's part drops one pickup per player from bossDrops; hookable.</summary>
        public void DropRewards() => On.RoR2.BossGroup.DropRewardsChain.Compose(self =>
        {
            if (self.bossDrops.Count == 0) return;
            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
                GenericPickupController.CreatePickup(Run.instance.treasureRng.NextElementUniform(self.bossDrops), self.transform.position);
        })(this);
    }

    public class EffectData
    {
        public Vector3 origin;
        public float scale = 1f;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public VFXPriority vfxPriority;
        public bool DoNotPool;
    }

    public static class EffectManager
    {
        /// <summary>Puts a copy of the effect at the origin, scaled.</summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
            Object.Instantiate(effectPrefab, effectData.origin, Quaternion.identity).transform.localScale = Vector3.one * effectData.scale;
    }

    public static class Chat
    {
        public static readonly List<string> log = new List<string>();

        public abstract class ChatMessageBase
        {
            public abstract string ConstructChatString();
        }

        public class SimpleChatMessage : ChatMessageBase
        {
            public string baseToken;
            public string[] paramTokens;
            public override string ConstructChatString() => string.Format(Language.GetString(baseToken), paramTokens ?? new string[0]);
        }

        /// <summary>Formats the message, prints it and keeps it.</summary>
        public static void SendBroadcastChat(ChatMessageBase message)
        {
            string text = message.ConstructChatString();
            log.Add(text);
            System.Console.WriteLine("[Chat] " + text);
        }
    }

    public class CameraRigController : MonoBehaviour
    {
        static readonly List<CameraRigController> list = new List<CameraRigController>();
        public static ReadOnlyCollection<CameraRigController> readOnlyInstancesList => list.AsReadOnly();
        public Camera sceneCam;
        private void OnEnable() => list.Add(this);
        private void OnDisable() => list.Remove(this);
    }
}

namespace RoR2.Projectile
{
    public class FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();

        public GameObject FireProjectile(FireProjectileInfo info)
        {
            GameObject projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var explosion = projectile.GetComponent<ProjectileImpactExplosion>();
            if (explosion) { explosion.owner = info.owner; explosion.damage = info.damage; explosion.crit = info.crit; }
            return projectile;
        }
    }

    /// <summary>Detonates when its lifetime runs out: a blast of its radius, then the projectile is destroyed.</summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius, lifetime = 1.5f;
        public bool preserveExplosionScale = true;
        internal GameObject owner;
        internal float damage;
        internal bool crit;
        float age;

        /// <summary>
        /// This stub detonates only when the lifetime runs out, never on hitting something, unlike
        /// the game's class.
        /// </summary>
        private void FixedUpdate()
        {
            if ((age += Time.fixedDeltaTime) < lifetime) return;
            CharacterBody body = owner ? owner.GetComponent<CharacterBody>() : null;
            new BlastAttack
            {
                attacker = owner, inflictor = gameObject, teamIndex = body ? body.teamComponent.teamIndex : TeamIndex.None,
                position = transform.position, radius = blastRadius, baseDamage = damage, crit = crit
            }.Fire();
            Destroy(gameObject);
        }
    }
}
