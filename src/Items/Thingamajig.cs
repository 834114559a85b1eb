/*
 * Adds a boss item that attaches a ChudBehavior, sized by stack count, to each holder on the
 * server. It also builds a widened clone of the golem body and master as the minion prefab. Two
 * hooks extend it. On jump pads, after the normal pad logic runs, any collider carrying a
 * ChudBehavior gets GetInTheWay called. At a money-cost shop terminal, a holder trades one copy
 * for five Plungers with an effect and chat message, before the purchase itself proceeds.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API;

namespace LowKeyMidItems.Items
{
    internal static class Thingamajig
    {
        public static ItemDef ItemDef;
        public static GameObject ChudMasterPrefab;
        const int SecretPlungers = 5;
        static GameObject secretEffect;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("Thingamajig", "Thingamajig", ItemTier.Boss,
                "Thingamajig",
                "Summons fat chud. He will get in your way.",
                "Summons <style=cIsUtility>1</style> <style=cStack>(+1 per stack)</style> <style=cIsUtility>fat chud</style> that has a <style=cIsHealth>100%</style> chance to get in your way when you jump on a movement pad.\n\n<style=cSub>can be brought to the flux terminal for a secret...</style>",
                "\"What is it?\"\n\"It's a thingamajig.\"\n\"What does it do?\"\n\"It summons a fat chud.\"\n\"Why?\"\n\"...\"\n\nThe terminal hums when you hold it near. Don't tell anyone.",
                ItemTag.Utility, ItemTag.SprintRelated);

            LanguageAPI.Add("LKM_THINGAMAJIG_SECRET",
                "<color=#c9c26b>{0} brought the thingamajig to the flux terminal. Something clicked. (+50% whatever)</color>");

            var icon = ModAssets.LoadSprite("Thingamajig");
            var chudBody = Minions.CloneBody("RoR2/Base/Golem/GolemBody.prefab",
                "LKMFatChudBody", "LKM_FATCHUD_BODY_NAME", "Fat Chud", icon);

            // Wider rather than taller.
            var model = chudBody.GetComponent<ModelLocator>();
            // Scales x and z by 1.7 and leaves y alone, but only when the locator has a model
            // transform.
            if (model && model.modelTransform)
                model.modelTransform.localScale = Vector3.Scale(model.modelTransform.localScale,
                    new Vector3(1.7f, 1f, 1.7f));

            ChudMasterPrefab = Minions.CloneMaster("RoR2/Base/Golem/GolemMaster.prefab",
                "LKMFatChudMaster", chudBody);

            secretEffect = ModAssets.Load<GameObject>(
                "RoR2/Base/Common/VFX/ShrineUseEffect.prefab");

            CharacterBody.onBodyInventoryChangedGlobal += body =>
            {
                if (NetworkServer.active)
                    body.AddItemBehavior<ChudBehavior>(ItemFactory.Count(body, ItemDef));
            };
            On.RoR2.JumpVolume.OnTriggerStay += OnJumpVolume;
            On.RoR2.PurchaseInteraction.OnInteractionBegin += OnPurchase;

            BossDrops.Add(ItemDef);
        }

        static void OnJumpVolume(On.RoR2.JumpVolume.orig_OnTriggerStay orig,
            JumpVolume self, Collider other)
        {
            // The original pad behavior runs first, on every physics step the collider stays
            // inside the volume.
            orig(self, other);
            if (!NetworkServer.active) return;
            var chud = other.GetComponent<ChudBehavior>();
            if (chud) chud.GetInTheWay(self);
        }

        // Using a shop terminal while holding a Thingamajig trades it for Plungers.
        static void OnPurchase(On.RoR2.PurchaseInteraction.orig_OnInteractionBegin orig,
            PurchaseInteraction self, Interactor activator)
        {
            // Only purchases paid in money, on objects that have a ShopTerminalBehavior, qualify.
            if (NetworkServer.active && activator && self.costType == CostTypeIndex.Money
                && self.GetComponent<ShopTerminalBehavior>())
            {
                var body = activator.GetComponent<CharacterBody>();
                var inventory = body ? body.inventory : null;
                if (inventory && inventory.GetItemCountPermanent(ItemDef) > 0)
                {
                    // One Thingamajig is traded per purchase: holding 3 and buying 3 times yields
                    // 15 Plungers.
                    inventory.RemoveItemPermanent(ItemDef, 1);
                    inventory.GiveItemPermanent(Plunger.ItemDef, SecretPlungers);
                    ModAssets.SpawnEffect(secretEffect, self.transform.position, 3f);
                    Chat.SendBroadcastChat(new Chat.SimpleChatMessage
                    {
                        baseToken = "LKM_THINGAMAJIG_SECRET",
                        paramTokens = new[] { body.GetUserName() }
                    });
                }
            }
            // Called after the trade whether or not it happened, so the purchase goes through as
            // usual.
            orig(self, activator);
        }
    }
}
