/*
 * Adds void corruption pairs by hooking the item catalog's relationship setup. Each call builds
 * one extra provider, appends it to the providers passed in, and hands the larger array to the
 * original method.
 */
using HG;
using RoR2;
using RoR2.Items;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;

namespace LowKeyMidItems.Items
{
    internal static class VoidCorruption
    {
        public static void Init()
        {
            On.RoR2.ItemCatalog.SetItemRelationships += delegate (On.RoR2.ItemCatalog.orig_SetItemRelationships orig, ItemRelationshipProvider[] providers)
            {
                var provider = ScriptableObject.CreateInstance<ItemRelationshipProvider>();
                provider.name = "LKM_VoidCorruption";
                // In each ContagiousItem pair, itemDef1 is the item that gets replaced and
                // itemDef2 the void item that replaces it. The ItemDefs are read when the hook
                // runs.
                provider.relationshipType = DLC1Content.ItemRelationshipTypes.ContagiousItem;
                provider.relationships = new ItemDef.Pair[]
                {
                    new() {
                        itemDef1 = FeralScrungler.ItemDef,
                        itemDef2 = MurderousPrawn.ItemDef
                    },
                    new() {
                        itemDef1 = Plunger.ItemDef,
                        itemDef2 = LitanousGrub.ItemDef
                    }
                };
                ArrayUtils.ArrayAppend(ref providers, ref provider);
                orig(providers);
            };
        }
    }
}
