/*
 * Adds an equipment that fires a widened copy of the Captain airstrike projectile at the aim
 * point. When that projectile is destroyed on the server, every nearby item pickup is pushed one
 * tier down. Init clones and widens the prefab, sets RecycleRadius to the resulting blast radius
 * and attaches RecycleOnDetonate, so the recycle area matches the blast. The equipment hook fires
 * the projectile, and RecycleOnDetonate calls Recycle for each pickup in range. Recycle reuses
 * LitanousGrub.DropListFor to choose replacements.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using R2API;

namespace LowKeyMidItems.Items
{
    internal static class OrbitalStrikeCannon
    {
        public static EquipmentDef EquipmentDef;
        const float DamageCoefficient = 1f;

        // The strike's blast never gets smaller than this.
        const float MinBlastRadius = 20f;

        // Pickups within this distance of the strike are recycled one tier down.
        public static float RecycleRadius;
        static GameObject strikePrefab;
        public static GameObject ObliterateEffect;

        public static void Init()
        {
            // The cooldown is 10800 seconds, which is three hours.
            EquipmentDef = ItemFactory.CreateEquipment("OrbitalStrikeCannon", "OrbitalStrikeCannon",
                cooldown: 10800f,
                displayName: "Orbital Strike Cannon",
                pickup: "Call down an orbital strike. Worse than recycler.",
                description: "Call down an <style=cIsDamage>orbital strike</style> at your crosshair for <style=cIsDamage>100% damage</style>. Items caught in the blast are <style=cIsUtility>recycled</style> into an item of a <style=cDeath>worse tier</style>. Common items are recycled into <style=cDeath>nothing</style>. Still works in Hidden Realms.\n<style=cSub>worse than recycler</style>",
                lore: "UES Safe Travels orbital support, how can we help?\n\"Uh, yeah, could I get a strike on that red item over there?\"\nConfirmed. Firing.\n\"Wait, why is it green now?\"\nThank you for choosing UES orbital support.\n\n[Coverage area: everywhere. Yes, even there. Sorry, Captain.]");

            // CaptainAirstrikeProjectile with a wider blast and the recycling
            // bit attached.
            var strike = PrefabAPI.InstantiateClone(ModAssets.Load<GameObject>(
                "RoR2/Base/Captain/CaptainAirstrikeProjectile1.prefab"), "LKMOrbitalStrikeProjectile", true);
            var impact = strike.GetComponent<ProjectileImpactExplosion>();
            // The radius is widened 2.5 times with a floor of 20: a prefab radius of 6 gives 20,
            // and one of 10 gives 25.
            impact.blastRadius = Mathf.Max(impact.blastRadius * 2.5f, MinBlastRadius);
            impact.preserveExplosionScale = false;
            // RecycleOnDetonate reads this, so it must be set before any strike detonates.
            RecycleRadius = impact.blastRadius;
            strike.AddComponent<RecycleOnDetonate>();
            ContentAddition.AddProjectile(strike);
            strikePrefab = strike;

            ObliterateEffect = ModAssets.Load<GameObject>(
                "RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab");

            On.RoR2.EquipmentSlot.PerformEquipmentAction += PerformEquipmentAction;
        }

        static bool PerformEquipmentAction(
            On.RoR2.EquipmentSlot.orig_PerformEquipmentAction orig,
            EquipmentSlot self, EquipmentDef equipmentDef)
        {
            // Other equipment passes straight to the game's own handler.
            if (equipmentDef != EquipmentDef) return orig(self, equipmentDef);

            var body = self.characterBody;
            // Returning false reports that nothing was fired.
            if (!body) return false;

            Ray aimRay = body.inputBank ? body.inputBank.GetAimRay() :
                         new Ray(body.corePosition, body.transform.forward);
            // Aims at the first world-layer hit within 1000 units, ignoring triggers. If nothing
            // is hit, the strike lands 100 units along the aim ray.
            Vector3 point = Physics.Raycast(aimRay, out var hit, 1000f,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore) ? hit.point :
                aimRay.GetPoint(100f);

            // The projectile is spawned directly at the target point with no rotation.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = strikePrefab,
                position = point,
                rotation = Quaternion.identity,
                owner = body.gameObject,
                damage = body.damage * DamageCoefficient,
                crit = body.RollCrit(),
                force = 0f
            });
            return true;
        }

        public static void Recycle(GenericPickupController pickup)
        {
            var def = PickupCatalog.GetPickupDef(pickup.pickup.pickupIndex);
            if (def == null) return;

            ItemTier? worseTier = null;
            bool obliterate = false;
            // Equipment pickups are treated as one step above common and become a common item.
            if (def.equipmentIndex != EquipmentIndex.None) worseTier = ItemTier.Tier1;
            else if (def.itemIndex != ItemIndex.None)
            {
                // Tier3 becomes Tier2; Tier2, Boss and Lunar become Tier1; the void tiers each
                // drop one step the same way; both common tiers are destroyed. Any other tier
                // leaves worseTier null and the pickup untouched.
                switch (ItemCatalog.GetItemDef(def.itemIndex).tier)
                {
                    case ItemTier.Tier3: worseTier = ItemTier.Tier2; break;
                    case ItemTier.Tier2:
                    case ItemTier.Boss: worseTier = ItemTier.Tier1; break;
                    case ItemTier.Tier1: obliterate = true; break;
                    case ItemTier.Lunar: worseTier = ItemTier.Tier1; break;
                    case ItemTier.VoidTier3: worseTier = ItemTier.VoidTier2; break;
                    case ItemTier.VoidTier2:
                    case ItemTier.VoidBoss: worseTier = ItemTier.VoidTier1; break;
                    case ItemTier.VoidTier1: obliterate = true; break;
                }
            }

            if (obliterate)
            {
                ModAssets.SpawnEffect(ObliterateEffect, pickup.transform.position, 2f);
                // NetworkServer.Destroy removes the pickup for clients as well.
                NetworkServer.Destroy(pickup.gameObject);
                return;
            }
            if (!worseTier.HasValue) return;

            var pool = LitanousGrub.DropListFor(worseTier.Value);
            if (pool == null || pool.Count == 0) return;
            // Picks uniformly with UnityEngine.Random rather than a seeded run RNG. The pickup is
            // changed in place instead of being replaced by a new one.
            pickup.pickup = new UniquePickup(pool[Random.Range(0, pool.Count)]);
        }
    }

    internal class RecycleOnDetonate : MonoBehaviour
    {
        /// <summary>
        /// Recycling is tied to the projectile object being destroyed, not to a separate explosion
        /// callback.
        /// </summary>
        void OnDestroy()
        {
            if (!NetworkServer.active || !Run.instance) return;
            // OnDestroy also runs when a scene unloads; this check skips recycling then.
            if (!gameObject.scene.isLoaded) return;
            Vector3 center = transform.position;
            // Scans every pickup in the scene and compares squared distances against the squared
            // radius. The array is a snapshot, so pickups destroyed by Recycle do not disturb the
            // loop.
            foreach (var pickup in Object.FindObjectsOfType<GenericPickupController>())
            {
                if ((pickup.transform.position - center).sqrMagnitude
                    <= OrbitalStrikeCannon.RecycleRadius * OrbitalStrikeCannon.RecycleRadius)
                    OrbitalStrikeCannon.Recycle(pickup);
            }
        }
    }
}
