// Stand-in for MMHOOK's On.RoR2 hooks: each hooked method's delegates and event; the game's own method runs
// through the chain, the newest hook outermost and the game's body innermost.
using System;
using System.Collections.Generic;
using UnityEngine;
using G = RoR2;

namespace MonoMod.RuntimeDetour
{
    /// <summary>
    /// A hook here runs only when a stub method passes its own body to Compose. MMHOOK's events
    /// instead detour the game's compiled method through MonoMod, so a hook runs on every call of
    /// that method, wherever the call comes from.
    /// </summary>
    public sealed class HookChain<THook, TOrig> where THook : Delegate where TOrig : Delegate
    {
        readonly List<THook> hooks = new List<THook>();
        readonly Func<THook, TOrig, TOrig> bind;
        public HookChain(Func<THook, TOrig, TOrig> bind) { this.bind = bind; }
        public void Add(THook hook) => hooks.Add(hook);
        public void Remove(THook hook) => hooks.Remove(hook);

        public TOrig Compose(TOrig body)
        {
            foreach (THook hook in hooks) body = bind(hook, body);
            return body;
        }
    }
}

namespace On.RoR2
{
    using MonoMod.RuntimeDetour;

    public static class BossGroup
    {
        public delegate void orig_DropRewards(G.BossGroup self);
        public delegate void hook_DropRewards(orig_DropRewards orig, G.BossGroup self);
        internal static readonly HookChain<hook_DropRewards, orig_DropRewards> DropRewardsChain = new HookChain<hook_DropRewards, orig_DropRewards>((h, o) => s => h(o, s));
        public static event hook_DropRewards DropRewards { add => DropRewardsChain.Add(value); remove => DropRewardsChain.Remove(value); }
    }

    public static class ItemCatalog
    {
        public delegate void orig_SetItemRelationships(G.ItemRelationshipProvider[] providers);
        public delegate void hook_SetItemRelationships(orig_SetItemRelationships orig, G.ItemRelationshipProvider[] providers);
        internal static readonly HookChain<hook_SetItemRelationships, orig_SetItemRelationships> SetItemRelationshipsChain = new HookChain<hook_SetItemRelationships, orig_SetItemRelationships>((h, o) => p => h(o, p));
        public static event hook_SetItemRelationships SetItemRelationships { add => SetItemRelationshipsChain.Add(value); remove => SetItemRelationshipsChain.Remove(value); }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(G.HealthComponent self, G.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, G.HealthComponent self, G.DamageInfo damageInfo);
        internal static readonly HookChain<hook_TakeDamage, orig_TakeDamage> TakeDamageChain = new HookChain<hook_TakeDamage, orig_TakeDamage>((h, o) => (s, d) => h(o, s, d));
        public static event hook_TakeDamage TakeDamage { add => TakeDamageChain.Add(value); remove => TakeDamageChain.Remove(value); }
    }

    public static class CharacterBody
    {
        public delegate void orig_OnSkillActivated(G.CharacterBody self, G.GenericSkill skill);
        public delegate void hook_OnSkillActivated(orig_OnSkillActivated orig, G.CharacterBody self, G.GenericSkill skill);
        internal static readonly HookChain<hook_OnSkillActivated, orig_OnSkillActivated> OnSkillActivatedChain = new HookChain<hook_OnSkillActivated, orig_OnSkillActivated>((h, o) => (s, k) => h(o, s, k));
        public static event hook_OnSkillActivated OnSkillActivated { add => OnSkillActivatedChain.Add(value); remove => OnSkillActivatedChain.Remove(value); }
    }

    public static class JumpVolume
    {
        public delegate void orig_OnTriggerStay(G.JumpVolume self, Collider other);
        public delegate void hook_OnTriggerStay(orig_OnTriggerStay orig, G.JumpVolume self, Collider other);
        internal static readonly HookChain<hook_OnTriggerStay, orig_OnTriggerStay> OnTriggerStayChain = new HookChain<hook_OnTriggerStay, orig_OnTriggerStay>((h, o) => (s, c) => h(o, s, c));
        public static event hook_OnTriggerStay OnTriggerStay { add => OnTriggerStayChain.Add(value); remove => OnTriggerStayChain.Remove(value); }
    }

    public static class PurchaseInteraction
    {
        public delegate void orig_OnInteractionBegin(G.PurchaseInteraction self, G.Interactor activator);
        public delegate void hook_OnInteractionBegin(orig_OnInteractionBegin orig, G.PurchaseInteraction self, G.Interactor activator);
        internal static readonly HookChain<hook_OnInteractionBegin, orig_OnInteractionBegin> OnInteractionBeginChain = new HookChain<hook_OnInteractionBegin, orig_OnInteractionBegin>((h, o) => (s, a) => h(o, s, a));
        public static event hook_OnInteractionBegin OnInteractionBegin { add => OnInteractionBeginChain.Add(value); remove => OnInteractionBeginChain.Remove(value); }
    }

    public static class EquipmentSlot
    {
        public delegate bool orig_PerformEquipmentAction(G.EquipmentSlot self, G.EquipmentDef equipmentDef);
        public delegate bool hook_PerformEquipmentAction(orig_PerformEquipmentAction orig, G.EquipmentSlot self, G.EquipmentDef equipmentDef);
        internal static readonly HookChain<hook_PerformEquipmentAction, orig_PerformEquipmentAction> PerformEquipmentActionChain = new HookChain<hook_PerformEquipmentAction, orig_PerformEquipmentAction>((h, o) => (s, e) => h(o, s, e));
        public static event hook_PerformEquipmentAction PerformEquipmentAction { add => PerformEquipmentActionChain.Add(value); remove => PerformEquipmentActionChain.Remove(value); }
    }

    public static class ModelLocator
    {
        public delegate void orig_UpdateModelTransform(G.ModelLocator self, float deltaTime);
        public delegate void hook_UpdateModelTransform(orig_UpdateModelTransform orig, G.ModelLocator self, float deltaTime);
        internal static readonly HookChain<hook_UpdateModelTransform, orig_UpdateModelTransform> UpdateModelTransformChain = new HookChain<hook_UpdateModelTransform, orig_UpdateModelTransform>((h, o) => (s, d) => h(o, s, d));
        public static event hook_UpdateModelTransform UpdateModelTransform { add => UpdateModelTransformChain.Add(value); remove => UpdateModelTransformChain.Remove(value); }
    }
}
