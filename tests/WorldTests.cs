/*
 * Tests items and equipment that act on the world. Thingamajig spawns companions, and a jump pad
 * lifts the player and places those companions along the jump. A shop terminal trades one
 * Thingamajig for Plungers, an orbital strike drops pickups one tier, a hex raises the price of
 * money chests, and a pickup drawing turns toward the camera. Each test starts a new run and moves
 * time forward with Engine before it checks the result.
 */
using System.Linq;
using LowKeyMidItems.Items;
using RoR2;
using UnityEngine;
using Xunit;

namespace LowKeyMidItems.Tests
{
    public class WorldTests
    {
        /// <summary>
        /// Counts only companion masters that are still alive, so destroyed ones drop out of the
        /// result.
        /// </summary>
        static CharacterMaster[] Chuds() =>
            Object.FindObjectsOfType<CharacterMaster>().Where(m => m.name.StartsWith("LKMFatChudMaster") && !m.IsDeadAndOutOfLivesServer()).ToArray();

        [Fact]
        public void ThingamajigKeepsAChudPerStack()
        {
            Game.NewRun();
            CharacterBody body = Game.Player(Vector3.zero, Thingamajig.ItemDef, 2);
            // With two stacks, none spawns in the first 0.9 s, one appears by 1.1 s and the second
            // by 16.1 s.
            Engine.Simulate(0.9f);
            Assert.Empty(Chuds());
            Engine.Simulate(0.2f);
            CharacterMaster first = Assert.Single(Chuds());
            // The companion's model is stretched to 1.7 on x and z and keeps a y scale of 1.
            Assert.Equal(new Vector3(1.7f, 1f, 1.7f), first.GetBody().modelLocator.modelTransform.localScale);
            Engine.Simulate(14.8f);
            Assert.Single(Chuds());
            Engine.Simulate(0.2f);
            Assert.Equal(2, Chuds().Length);
            body.inventory.RemoveItemPermanent(Thingamajig.ItemDef);
            // After one stack is removed and a physics step runs, the remaining companion is the
            // one that spawned first.
            Engine.PhysicsStep();
            Assert.Same(first, Assert.Single(Chuds()));
            body.inventory.RemoveItemPermanent(Thingamajig.ItemDef);
            Assert.Empty(Chuds());
        }

        [Fact]
        public void ChudsGetInTheWayOfAJumpOnlyOnceAPass()
        {
            Game.NewRun();
            CharacterBody body = Game.Player(new Vector3(5, 0, 5), Thingamajig.ItemDef, 2);
            // After 16.2 s both companions exist.
            Engine.Simulate(16.2f);
            JumpVolume pad = new GameObject("Pad").AddComponent<JumpVolume>();
            pad.jumpVelocity = new Vector3(0, 20, 10);
            pad.OnTriggerStay(body.GetComponent<Collider>());
            Assert.Equal(pad.jumpVelocity, body.characterMotor.velocity);
            CharacterBody[] chuds = Chuds().Select(m => m.GetBody()).ToArray();
            for (int i = 0; i < 2; i++)
            {
                // Companion i is placed at t = 0.3 s or 0.5 s along the player's jump arc, one
                // unit below it. For i = 0: (5,0,5) + (0,6,3) gives (5,6,8), then 0.045 times
                // gravity is added and y drops by 1.
                float t = 0.3f + 0.2f * i;
                Vector3 expected = new Vector3(5, 0, 5) + pad.jumpVelocity * t + 0.5f * t * t * Physics.gravity + Vector3.down;
                Assert.True(Vector3.Distance(expected, chuds[i].transform.position) < 1e-3f);
                Assert.Equal(Vector3.zero, chuds[i].characterMotor.velocity);
            }
            Vector3[] placed = chuds.Select(c => c.transform.position).ToArray();
            Engine.Simulate(1f);
            pad.OnTriggerStay(body.GetComponent<Collider>());
            // A second trigger one second later must leave both companions where they were.
            Assert.Equal(placed, chuds.Select(c => c.transform.position));
        }

        [Fact]
        public void ShopTerminalTradesAThingamajigForPlungers()
        {
            Game.NewRun();
            CharacterBody body = Game.Player(Vector3.zero, Thingamajig.ItemDef, 2);
            PurchaseInteraction terminal = Interactable<ShopTerminalBehavior>(CostTypeIndex.Money, 25);
            terminal.OnInteractionBegin(body.GetComponent<Interactor>());
            // The purchase turns two Thingamajigs into one and adds five Plungers.
            Assert.Equal(1, body.inventory.GetItemCountPermanent(Thingamajig.ItemDef));
            Assert.Equal(5, body.inventory.GetItemCountPermanent(Plunger.ItemDef));
            Assert.Contains(Chat.log, line => line.Contains("Player brought the thingamajig"));
            Assert.False(terminal.available);
            PurchaseInteraction chest = Interactable<ChestBehavior>(CostTypeIndex.Money, 25);
            chest.OnInteractionBegin(body.GetComponent<Interactor>());
            // Buying a chest takes no Thingamajig, and the chest is used up.
            Assert.Equal(1, body.inventory.GetItemCountPermanent(Thingamajig.ItemDef));
            Assert.False(chest.available);
        }

        /// <summary>
        /// Builds a bare GameObject named after T that carries T and a PurchaseInteraction, with
        /// the given cost type and cost already set.
        /// </summary>
        static PurchaseInteraction Interactable<T>(CostTypeIndex costType, int cost) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.AddComponent<T>();
            PurchaseInteraction purchase = go.AddComponent<PurchaseInteraction>();
            purchase.costType = costType;
            purchase.cost = cost;
            return purchase;
        }

        [Fact]
        public void OrbitalStrikeRecyclesPickupsInItsBlastOneTierDown()
        {
            Game.NewRun();
            CharacterBody holder = Game.Player(Vector3.zero), monster = Game.Monster(new Vector3(0, 0, 100));
            // The Fruit equipment action reports false here. The cannon action below reports true.
            Assert.False(holder.equipmentSlot.PerformEquipmentAction(RoR2Content.Equipment.Fruit));
            var red = Pickup(RoR2Content.Items.Behemoth, new Vector3(0, 0, 110));
            var green = Pickup(RoR2Content.Items.Feather, new Vector3(5, 0, 100));
            var common = Pickup(RoR2Content.Items.Syringe, new Vector3(-5, 0, 100));
            var outside = Pickup(RoR2Content.Items.Behemoth, new Vector3(0, 0, 130));
            var equipment = GenericPickupController.CreatePickup(new UniquePickup(PickupCatalog.FindPickupIndex(RoR2Content.Equipment.Fruit.equipmentIndex)), new Vector3(0, 0, 95));
            Assert.True(holder.equipmentSlot.PerformEquipmentAction(OrbitalStrikeCannon.EquipmentDef));
            // The single explosion lands on the monster's position, (0,0,100).
            Assert.Equal(new Vector3(0, 0, 100), Object.FindObjectsOfType<RoR2.Projectile.ProjectileImpactExplosion>().Single().transform.position);
            Engine.Simulate(2f);
            // Pickups within the blast drop one tier: Behemoth becomes tier 2, Feather and the
            // Fruit equipment become tier 1, and the Syringe, which is already tier 1, is
            // destroyed. The Behemoth 30 units away stays unchanged.
            Assert.Equal(ItemTier.Tier2, Tier(red));
            Assert.Equal(ItemTier.Tier1, Tier(green));
            Assert.Equal(ItemTier.Tier1, Tier(equipment));
            Assert.False(common);
            Assert.Equal(RoR2Content.Items.Behemoth.itemIndex, PickupCatalog.GetPickupDef(outside.pickup.pickupIndex).itemIndex);
            // The blast deals exactly the holder's damage to the monster.
            Assert.Equal(monster.healthComponent.fullHealth - holder.damage, monster.healthComponent.health, 3);
        }

        static GenericPickupController Pickup(ItemDef item, Vector3 at) =>
            GenericPickupController.CreatePickup(new UniquePickup(PickupCatalog.FindPickupIndex(item.itemIndex)), at);

        /// <summary>
        /// Resolves a pickup to the tier of its item definition.
        /// </summary>
        static ItemTier Tier(GenericPickupController pickup) =>
            ItemCatalog.GetItemDef(PickupCatalog.GetPickupDef(pickup.pickup.pickupIndex).itemIndex).tier;

        [Fact]
        public void HexFeeRaisesMoneyChestsAndKeepsOtherChanges()
        {
            Run run = Game.NewRun();
            run.difficultyCoefficient = 2.5f;
            Inventory first = Game.Player(Vector3.zero, HexOfMildDiscomfort.ItemDef, 1).inventory;
            Inventory second = Game.Player(Vector3.zero, HexOfMildDiscomfort.ItemDef, 2).inventory;
            PurchaseInteraction chest = Interactable<ChestBehavior>(CostTypeIndex.Money, 25), bought = Interactable<ChestBehavior>(CostTypeIndex.Money, 25),
                lunar = Interactable<ChestBehavior>(CostTypeIndex.LunarCoin, 1);
            bought.available = false;
            Engine.Simulate(0.52f);
            // With three stacks in total and a difficulty coefficient of 2.5, the chest rises from
            // 25 to 46. The used chest and the lunar-coin chest keep their costs.
            Assert.Equal(46, chest.cost);
            Assert.Equal(25, bought.cost);
            Assert.Equal(1, lunar.cost);
            chest.cost = 56;
            Engine.Simulate(0.52f);
            Assert.Equal(56, chest.cost);
            second.RemoveItemPermanent(HexOfMildDiscomfort.ItemDef, 2);
            first.RemoveItemPermanent(HexOfMildDiscomfort.ItemDef, 1);
            Engine.Simulate(0.52f);
            // The 21 added by the fee is taken back while the manual raise to 56 is kept: 56 minus
            // 21 gives 35.
            Assert.Equal(35, chest.cost);
        }

        [Fact]
        public void PickupModelFacesTheCamera()
        {
            Assert.Equal(0, Game.TemplatesLeft);
            Game.NewRun();
            Transform drawing = Object.Instantiate(Plunger.ItemDef.pickupModelPrefab).transform.Find("Drawing");
            Engine.Frame();
            // With no camera rig, the drawing sits at a 45-degree yaw. Once a rig with a scene
            // camera exists, it takes the camera's rotation.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 45f, 0f), drawing.rotation) < 0.1f);
            CameraRigController rig = new GameObject("Rig").AddComponent<CameraRigController>();
            rig.sceneCam = new GameObject("Camera").AddComponent<Camera>();
            rig.sceneCam.transform.rotation = Quaternion.Euler(10f, 30f, 0f);
            Engine.Frame();
            Assert.True(Quaternion.Angle(rig.sceneCam.transform.rotation, drawing.rotation) < 0.1f);
        }
    }
}
