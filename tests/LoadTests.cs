/*
 * Checks that loading the plug-in registers its items, equipment, buff and bodies in the game's
 * catalogs with the right tiers, text and art. It also checks that unknown asset keys and icon
 * names load as null.
 */
using LowKeyMidItems.Items;
using RoR2;
using Xunit;

namespace LowKeyMidItems.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadRegistersEveryItemTheEquipmentAndTheirContent()
        {
            Game.NewRun();
            var items = new[]
            {
                (Plunger.ItemDef, ItemTier.Tier1), (FeralScrungler.ItemDef, ItemTier.Tier2), (VoraciousFangs.ItemDef, ItemTier.Tier3),
                (Thingamajig.ItemDef, ItemTier.Boss), (MurderousPrawn.ItemDef, ItemTier.VoidTier2), (LitanousGrub.ItemDef, ItemTier.VoidTier1),
                (TwistedBaculum.ItemDef, ItemTier.Lunar), (KrombCore.ItemDef, ItemTier.Boss), (ChaliceOfBlood.ItemDef, ItemFactory.CursedTier),
                (HexOfMildDiscomfort.ItemDef, ItemFactory.HexTier), (HexOfDismemberment.ItemDef, ItemFactory.HexTier)
            };
            foreach (var (item, tier) in items)
            {
                // Getting the same instance back from the catalog shows that the def was
                // registered under its index.
                Assert.Same(item, ItemCatalog.GetItemDef(item.itemIndex));
                Assert.Equal(tier, item.tier);
                AssertContent(item.nameToken, item.pickupToken, item.descriptionToken, item.loreToken, item.pickupIconSprite, item.pickupModelPrefab);
            }
            EquipmentDef cannon = OrbitalStrikeCannon.EquipmentDef;
            Assert.Same(cannon, EquipmentCatalog.GetEquipmentDef(cannon.equipmentIndex));
            AssertContent(cannon.nameToken, cannon.pickupToken, cannon.descriptionToken, cannon.loreToken, cannon.pickupIconSprite, cannon.pickupModelPrefab);
            Assert.Same(FeralScrungler.Blib, BuffCatalog.GetBuffDef(FeralScrungler.Blib.buffIndex));
            Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex("LKMScrunglerBody"));
            Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex("LKMFatChudBody"));
        }

        [Fact]
        public void MissingAssetsAndIconsLoadAsNull()
        {
            Game.NewRun();
            // Both missing lookups give null rather than throwing, and the Plunger icon lookup
            // returns the very sprite the item already uses.
            Assert.Null(ModAssets.Load<UnityEngine.GameObject>("RoR2/Base/Missing.prefab"));
            Assert.Null(ModAssets.LoadSprite("Missing"));
            Assert.Same(Plunger.ItemDef.pickupIconSprite, ModAssets.LoadSprite("Plunger"));
        }

        static void AssertContent(string name, string pickup, string description, string lore, UnityEngine.Sprite icon, UnityEngine.GameObject model)
        {
            foreach (string token in new[] { name, pickup, description, lore })
                Assert.NotEqual(token, Language.GetString(token));
            // The width comes from the icon file's PNG header, read by the LoadImage stub, so
            // every icon must be 64 pixels wide.
            Assert.Equal(64, icon.texture.width);
            // Each pickup model needs a child named Drawing.
            Assert.NotNull(model.transform.Find("Drawing"));
        }
    }
}
