// Stand-in for the game's RoR2 assembly, part one: content definitions, catalogs, start-up, the run and the
// game's own assets served through Addressables.
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss, AssignedAtRuntime }
    public enum ItemTag { Any, Damage, Healing, Utility, AIBlacklist, OnKillEffect, EquipmentRelated, SprintRelated, ObliterationRelated }
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum BodyIndex { None = -1 }

    public class ItemTierDef : ScriptableObject
    {
        public ItemTier tier;
    }

    public class ItemDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public ItemTag[] tags = new ItemTag[0];
        public bool canRemove = true, hidden;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public ItemIndex itemIndex = ItemIndex.None;
        private ItemTierDef _itemTierDef;
        internal ItemTier noDefTier = ItemTier.NoTier;

        public ItemTier tier => _itemTierDef ? _itemTierDef.tier : noDefTier;

        public struct Pair
        {
            public ItemDef itemDef1, itemDef2;
        }
    }

    public static class ColorCatalog
    {
        public enum ColorIndex { None, Tier1Item, Tier2Item, Tier3Item, LunarItem, Equipment, BossItem }
    }

    public class EquipmentDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public float cooldown;
        public bool canDrop, enigmaCompatible, appearsInSinglePlayer, appearsInMultiPlayer;
        public ColorCatalog.ColorIndex colorIndex;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public class BuffDef : ScriptableObject
    {
        public bool canStack, isDebuff;
        public Color buffColor;
        public Sprite iconSprite;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class GameEndingDef : ScriptableObject { }
    public class ItemRelationshipType : ScriptableObject { }

    public class ItemRelationshipProvider : ScriptableObject
    {
        public ItemRelationshipType relationshipType;
        public ItemDef.Pair[] relationships;
    }

    /// <summary>The game's own content: a few plain items in each tier, one equipment, the leash and the ending.</summary>
    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef Syringe, Hoof, Feather, Missile, Behemoth, Clover, Knurl, Pearl, LunarDagger, MinionLeash;
        }

        public static class Equipment
        {
            public static EquipmentDef Fruit;
        }

        public static class GameEndings
        {
            public static GameEndingDef MainEnding = ScriptableObject.CreateInstance<GameEndingDef>();
        }
    }

    public static class DLC1Content
    {
        public static class Items
        {
            public static ItemDef MissileVoid, CloverVoid, SyringeVoid, VoidBossItem;
        }

        public static class ItemRelationshipTypes
        {
            public static ItemRelationshipType ContagiousItem = ScriptableObject.CreateInstance<ItemRelationshipType>();
        }
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && tokens.TryGetValue(token, out string text) ? text : token;
    }

    public static class ItemCatalog
    {
        internal static ItemDef[] itemDefs = new ItemDef[0];
        static readonly Dictionary<ItemRelationshipType, ItemDef.Pair[]> relationships = new Dictionary<ItemRelationshipType, ItemDef.Pair[]>();

        public static IEnumerable<ItemDef> allItemDefs => itemDefs;
        public static ItemDef GetItemDef(ItemIndex index) => index >= 0 && (int)index < itemDefs.Length ? itemDefs[(int)index] : null;
        public static ItemDef.Pair[] GetItemPairsForRelationship(ItemRelationshipType type) =>
            relationships.TryGetValue(type, out ItemDef.Pair[] pairs) ? pairs : new ItemDef.Pair[0];

        /// <summary>Keeps the pairs of each relationship type; hookable.</summary>
        public static void SetItemRelationships(ItemRelationshipProvider[] providers) =>
            On.RoR2.ItemCatalog.SetItemRelationshipsChain.Compose(p =>
            {
                relationships.Clear();
                foreach (ItemRelationshipProvider provider in p)
                    relationships[provider.relationshipType] = GetItemPairsForRelationship(provider.relationshipType).Concat(provider.relationships).ToArray();
            })(providers);
    }

    public static class EquipmentCatalog
    {
        internal static EquipmentDef[] equipmentDefs = new EquipmentDef[0];
        public static IEnumerable<EquipmentDef> allEquipmentDefs => equipmentDefs;
        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => index >= 0 && (int)index < equipmentDefs.Length ? equipmentDefs[(int)index] : null;
    }

    public static class BuffCatalog
    {
        internal static BuffDef[] buffDefs = new BuffDef[0];
        public static BuffDef GetBuffDef(BuffIndex index) => index >= 0 && (int)index < buffDefs.Length ? buffDefs[(int)index] : null;
    }

    public static class BodyCatalog
    {
        internal static GameObject[] bodyPrefabs = new GameObject[0];

        public static BodyIndex FindBodyIndex(GameObject bodyObject) =>
            bodyObject && bodyObject.GetComponent<CharacterBody>() is CharacterBody body ? body.bodyIndex : BodyIndex.None;

        public static BodyIndex FindBodyIndex(string bodyName) =>
            (BodyIndex)Array.FindIndex(bodyPrefabs, b => b.name == bodyName);
    }

    public struct PickupIndex
    {
        public readonly int value;
        public PickupIndex(int value) { this.value = value; }
        public bool isValid => value >= 0 && value < PickupCatalog.pickupDefs.Count;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public UniquePickup(PickupIndex pickupIndex) { this.pickupIndex = pickupIndex; }
    }

    public class PickupDef
    {
        public PickupIndex pickupIndex;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public static class PickupCatalog
    {
        internal static readonly List<PickupDef> pickupDefs = new List<PickupDef>();

        public static PickupIndex FindPickupIndex(ItemIndex index) =>
            new PickupIndex(pickupDefs.FindIndex(d => index != ItemIndex.None && d.itemIndex == index));

        public static PickupIndex FindPickupIndex(EquipmentIndex index) =>
            new PickupIndex(pickupDefs.FindIndex(d => index != EquipmentIndex.None && d.equipmentIndex == index));

        public static PickupDef GetPickupDef(PickupIndex index) => index.isValid ? pickupDefs[index.value] : null;

        internal static void Init()
        {
            pickupDefs.Clear();
            foreach (ItemDef item in ItemCatalog.itemDefs) pickupDefs.Add(new PickupDef { itemIndex = item.itemIndex });
            foreach (EquipmentDef equipment in EquipmentCatalog.equipmentDefs) pickupDefs.Add(new PickupDef { equipmentIndex = equipment.equipmentIndex });
            for (int i = 0; i < pickupDefs.Count; i++) pickupDefs[i].pickupIndex = new PickupIndex(i);
        }
    }

    public class RoR2Application : MonoBehaviour
    {
        public static event Action onFixedUpdate;

        private void FixedUpdate() => onFixedUpdate?.Invoke();

        /// <summary>
        /// The game's start-up once the plug-ins have loaded: its own content and what was handed in go into the
        /// catalogs, the item relationships are set, and the application object that raises onFixedUpdate is made.
        /// </summary>
        public static void Startup()
        {
            RoR2Content.Equipment.Fruit = new EquipmentDef { name = "Fruit", nameToken = "FRUIT_NAME" };
            ItemCatalog.itemDefs = Indexed(GameAssets.OwnItems().Concat(ItemAPI.items), (d, i) => d.itemIndex = (ItemIndex)i);
            EquipmentCatalog.equipmentDefs = Indexed(ItemAPI.equipment.Prepend(RoR2Content.Equipment.Fruit), (d, i) => d.equipmentIndex = (EquipmentIndex)i);
            PickupCatalog.Init();
            BuffCatalog.buffDefs = Indexed(ContentAddition.buffs, (d, i) => d.buffIndex = (BuffIndex)i);
            BodyCatalog.bodyPrefabs = Indexed(GameAssets.bodyKeys.Select(k => UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(k).WaitForCompletion())
                .Concat(ContentAddition.bodies), (b, i) => b.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i);

            var own = ScriptableObject.CreateInstance<ItemRelationshipProvider>();
            own.relationshipType = DLC1Content.ItemRelationshipTypes.ContagiousItem;
            own.relationships = new[]
            {
                new ItemDef.Pair { itemDef1 = RoR2Content.Items.Syringe, itemDef2 = DLC1Content.Items.SyringeVoid },
                new ItemDef.Pair { itemDef1 = RoR2Content.Items.Missile, itemDef2 = DLC1Content.Items.MissileVoid },
                new ItemDef.Pair { itemDef1 = RoR2Content.Items.Clover, itemDef2 = DLC1Content.Items.CloverVoid }
            };
            ItemCatalog.SetItemRelationships(new[] { own });

            var application = new GameObject("RoR2Application");
            DontDestroyOnLoad(application);
            application.AddComponent<RoR2Application>();
        }

        /// <summary>A catalog's entries in order, each given its index.</summary>
        static T[] Indexed<T>(IEnumerable<T> defs, Action<T, int> setIndex)
        {
            T[] array = defs.ToArray();
            for (int i = 0; i < array.Length; i++) setIndex(array[i], i);
            return array;
        }
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public Xoroshiro128Plus treasureRng;
        public float difficultyCoefficient = 1f;
        public bool isGameOverServer { get; private set; }
        public GameEndingDef gameOverEnding { get; private set; }
        public List<PickupIndex> availableTier1DropList, availableTier2DropList, availableTier3DropList, availableBossDropList,
            availableLunarItemDropList, availableVoidTier1DropList, availableVoidTier2DropList, availableVoidTier3DropList, availableVoidBossDropList;

        /// <summary>Starts a run on a fresh scene, as the server, with the drop list of each tier.</summary>
        public static Run Start(ulong seed)
        {
            Engine.UnloadScene();
            NetworkServer.active = true;
            Chat.log.Clear();
            Run run = new GameObject("Run").AddComponent<Run>();
            instance = run;
            run.treasureRng = new Xoroshiro128Plus(seed);
            List<PickupIndex> drops(ItemTier tier) => ItemCatalog.itemDefs.Where(d => d.tier == tier && !d.hidden)
                .Select(d => PickupCatalog.FindPickupIndex(d.itemIndex)).ToList();
            run.availableTier1DropList = drops(ItemTier.Tier1);
            run.availableTier2DropList = drops(ItemTier.Tier2);
            run.availableTier3DropList = drops(ItemTier.Tier3);
            run.availableBossDropList = drops(ItemTier.Boss);
            run.availableLunarItemDropList = drops(ItemTier.Lunar);
            run.availableVoidTier1DropList = drops(ItemTier.VoidTier1);
            run.availableVoidTier2DropList = drops(ItemTier.VoidTier2);
            run.availableVoidTier3DropList = drops(ItemTier.VoidTier3);
            run.availableVoidBossDropList = drops(ItemTier.VoidBoss);
            return run;
        }

        /// <summary>
        /// In this stub, the call only records that the run is over and which ending it reached.
        /// The game's own call goes on to run its end-of-run sequence.
        /// </summary>
        public void BeginGameOver(GameEndingDef ending)
        {
            isGameOverServer = true;
            gameOverEnding = ending;
        }
    }

    /// <summary>The xoroshiro128+ generator, seeded through splitmix64.</summary>
    public class Xoroshiro128Plus
    {
        ulong s0, s1;

        public Xoroshiro128Plus(ulong seed)
        {
            s0 = SplitMix(ref seed);
            s1 = SplitMix(ref seed);
        }

        static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        public ulong nextUlong
        {
            get
            {
                ulong a = s0, b = s1, result = a + b;
                b ^= a;
                s0 = (a << 24 | a >> 40) ^ b ^ (b << 16);
                s1 = b << 37 | b >> 27;
                return result;
            }
        }

        public int RangeInt(int minInclusive, int maxExclusive) => minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
        public T NextElementUniform<T>(List<T> list) => list[RangeInt(0, list.Count)];
    }

    /// <summary>The game's assets that the plug-in loads by key, each built once in its plainest form.</summary>
    internal static class GameAssets
    {
        internal static readonly string[] bodyKeys = { "RoR2/Base/Commando/CommandoBody.prefab", "RoR2/Base/Imp/ImpBody.prefab", "RoR2/Base/Golem/GolemBody.prefab" };

        static readonly Dictionary<string, ItemTier> tierDefs = new Dictionary<string, ItemTier>
        {
            ["RoR2/Base/Common/Tier1Def.asset"] = ItemTier.Tier1, ["RoR2/Base/Common/Tier2Def.asset"] = ItemTier.Tier2,
            ["RoR2/Base/Common/Tier3Def.asset"] = ItemTier.Tier3, ["RoR2/Base/Common/LunarTierDef.asset"] = ItemTier.Lunar,
            ["RoR2/Base/Common/BossTierDef.asset"] = ItemTier.Boss, ["RoR2/DLC1/Common/VoidTier1Def.asset"] = ItemTier.VoidTier1,
            ["RoR2/DLC1/Common/VoidTier2Def.asset"] = ItemTier.VoidTier2, ["RoR2/DLC1/Common/VoidTier3Def.asset"] = ItemTier.VoidTier3,
            ["RoR2/DLC1/Common/VoidBossDef.asset"] = ItemTier.VoidBoss,
            ["RoR2/DLC4/CursedTierDef.asset"] = (ItemTier)11, ["RoR2/DLC4/HexDef.asset"] = (ItemTier)13
        };

        static readonly string[] effects =
        {
            "RoR2/Base/Common/VFX/ShrineUseEffect.prefab", "RoR2/Base/Nullifier/NullifierDeathBombExplosion.prefab",
            "RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab", "RoR2/Base/Lightning/LightningStrikeImpact.prefab",
            "RoR2/Base/Common/VFX/OmniExplosionVFX.prefab"
        };

        internal static UnityEngine.Object Create(string key)
        {
            string name = key.Substring(key.LastIndexOf('/') + 1).Split('.')[0];
            if (tierDefs.TryGetValue(key, out ItemTier tier))
                return new ItemTierDef { name = name, tier = tier };
            if (effects.Contains(key))
                return Prefab(name);
            switch (key)
            {
                case "RoR2/Base/Clay/matClayBubble.mat": return new Material { name = name };
                case "RoR2/Base/Commando/CommandoBody.prefab": return Body(name, 110f, 12f);
                case "RoR2/Base/Imp/ImpBody.prefab": return Body(name, 140f, 12f);
                case "RoR2/Base/Golem/GolemBody.prefab": return Body(name, 480f, 20f);
                case "RoR2/Base/Core/PlayerMaster.prefab": return Master(name, "RoR2/Base/Commando/CommandoBody.prefab", true);
                case "RoR2/Base/Imp/ImpMaster.prefab": return Master(name, "RoR2/Base/Imp/ImpBody.prefab", false);
                case "RoR2/Base/Golem/GolemMaster.prefab": return Master(name, "RoR2/Base/Golem/GolemBody.prefab", false);
                case "RoR2/Base/Captain/CaptainAirstrikeProjectile1.prefab":
                    GameObject strike = Prefab(name);
                    strike.AddComponent<Projectile.ProjectileImpactExplosion>().blastRadius = 8f;
                    return strike;
                default: return null;
            }
        }

        static GameObject Prefab(string name) => new GameObject(name, false);

        static GameObject Body(string name, float health, float damage)
        {
            GameObject body = Prefab(name);
            CharacterBody component = body.AddComponent<CharacterBody>();
            component.baseMaxHealth = health;
            component.baseDamage = damage;
            component.baseNameToken = name.ToUpperInvariant() + "_NAME";
            foreach (Type type in new[] { typeof(HealthComponent), typeof(TeamComponent), typeof(InputBankTest), typeof(CharacterMotor),
                typeof(Collider), typeof(Interactor), typeof(EquipmentSlot), typeof(HurtBox) })
                body.AddComponent(type);
            Transform model = Prefab("Model").transform;
            model.SetParent(body.transform, false);
            foreach (string side in new[] { "L", "R" })
            {
                Transform thigh = Prefab("Thigh." + side).transform;
                thigh.SetParent(model, false);
                thigh.localPosition = new Vector3(side == "L" ? -0.2f : 0.2f, 1f, 0f);
                Prefab("Calf." + side).transform.SetParent(thigh, false);
            }
            body.AddComponent<ModelLocator>().modelTransform = model;
            return body;
        }

        static GameObject Master(string name, string bodyKey, bool player)
        {
            GameObject master = Prefab(name);
            master.AddComponent<Inventory>();
            master.AddComponent<CharacterMaster>().bodyPrefab = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(bodyKey).WaitForCompletion();
            if (player) master.AddComponent<PlayerCharacterMasterController>();
            return master;
        }

        internal static IEnumerable<ItemDef> OwnItems()
        {
            ItemDef item(string name, ItemTier tier, bool hidden = false) => new ItemDef { name = name, nameToken = name.ToUpperInvariant() + "_NAME", noDefTier = tier, hidden = hidden };
            return new[]
            {
                RoR2Content.Items.Syringe = item("Syringe", ItemTier.Tier1), RoR2Content.Items.Hoof = item("Hoof", ItemTier.Tier1),
                RoR2Content.Items.Feather = item("Feather", ItemTier.Tier2), RoR2Content.Items.Missile = item("Missile", ItemTier.Tier2),
                RoR2Content.Items.Behemoth = item("Behemoth", ItemTier.Tier3), RoR2Content.Items.Clover = item("Clover", ItemTier.Tier3),
                RoR2Content.Items.Knurl = item("Knurl", ItemTier.Boss), RoR2Content.Items.Pearl = item("Pearl", ItemTier.Boss),
                RoR2Content.Items.LunarDagger = item("LunarDagger", ItemTier.Lunar),
                DLC1Content.Items.SyringeVoid = item("SyringeVoid", ItemTier.VoidTier1), DLC1Content.Items.MissileVoid = item("MissileVoid", ItemTier.VoidTier2),
                DLC1Content.Items.CloverVoid = item("CloverVoid", ItemTier.VoidTier3), DLC1Content.Items.VoidBossItem = item("VoidBossItem", ItemTier.VoidBoss),
                RoR2Content.Items.MinionLeash = item("MinionLeash", ItemTier.NoTier, true)
            };
        }
    }
}
