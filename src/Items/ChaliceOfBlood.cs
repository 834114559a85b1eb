/*
 * Adds a cursed item whose holder may, on each skill use, put blib on the nearest visible enemy.
 * Any blib credited to the holder then ends the run as a win. The skill hook rolls and picks the
 * target here, but FeralScrungler.ApplyBlib applies the buff. ApplyBlib calls back into
 * OnBlibApplied for every blib from any source, including gagwini bubbles owned by a chalice
 * holder.
 */
using R2API;
using RoR2;
using UnityEngine.Networking;

namespace LowKeyMidItems.Items
{
    internal static class ChaliceOfBlood
    {
        public static ItemDef ItemDef;

        private const float BlibChance = 10f;
        private const float BlibRange = 60f;

        public static void Init()
        {
            ItemDef = ItemFactory.CreateItem("ChaliceOfBlood", "ChaliceOfBlood", ItemFactory.CursedTier, "Chalice of Blood",
                "Using a skill may blib a nearby enemy. Any blib you apply wins the run.",
                "Using a skill has a <style=cIsDamage>10%</style> chance to apply <style=cIsDamage>blib</style> to the nearest visible enemy within <style=cIsUtility>60m</style>. Any <style=cIsDamage>blib</style> you apply <style=cIsUtility>wins the run</style>.",
                "Drink from it and the world ends. Nobody said it would end badly.",
                ItemTag.Utility);

            // The {0} slot is filled with the source player's name when the win is announced.
            LanguageAPI.Add("LKM_CHALICE_WIN",
                "<color=#c9302c>{0} blibbed something while holding the chalice of blood. That counts as a win.</color>");

            On.RoR2.CharacterBody.OnSkillActivated += OnSkillActivated;
        }

        private static void OnSkillActivated(On.RoR2.CharacterBody.orig_OnSkillActivated orig, CharacterBody self, GenericSkill skill)
        {
            // The original skill logic runs first. The roll happens only on the server and only
            // for holders, and it uses the master's luck through CheckRoll, where 10 means 10%.
            orig(self, skill);
            if (!NetworkServer.active || ItemFactory.Count(self, ItemDef) <= 0 || !Util.CheckRoll(BlibChance, self.master))
            {
                return;
            }
            CharacterBody target = FindTarget(self);
            if (target)
            {
                FeralScrungler.ApplyBlib(target, self.master);
            }
        }

        private static CharacterBody FindTarget(CharacterBody self)
        {
            // A 180 degree angle filter accepts every direction around the aim origin. The search
            // is therefore a 60 unit sphere, limited by line of sight and sorted nearest first.
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = self.inputBank ? self.inputBank.aimOrigin : self.corePosition,
                searchDirection = self.inputBank ? self.inputBank.aimDirection : self.transform.forward,
                maxDistanceFilter = BlibRange,
                maxAngleFilter = 180f,
                teamMaskFilter = TeamMask.GetEnemyTeams(self.teamComponent.teamIndex),
                filterByLoS = true,
                sortMode = BullseyeSearch.SortMode.Distance
            };
            search.RefreshCandidates();
            // The first living result is the nearest; null is returned when nothing qualifies.
            foreach (HurtBox hurtBox in search.GetResults())
            {
                if (hurtBox.healthComponent && hurtBox.healthComponent.alive)
                {
                    return hurtBox.healthComponent.body;
                }
            }
            return null;
        }

        public static void OnBlibApplied(CharacterMaster source)
        {
            if (!source || ItemFactory.Count(source, ItemDef) <= 0)
            {
                return;
            }
            Run run = Run.instance;
            // Stopping once the server game over has begun keeps a run of blibs from broadcasting
            // and ending the run more than once.
            if (!run || run.isGameOverServer)
            {
                return;
            }
            CharacterBody sourceBody = source.GetBody();
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage
            {
                baseToken = "LKM_CHALICE_WIN",
                paramTokens = new[] { sourceBody ? sourceBody.GetUserName() : "Someone" }
            });
            run.BeginGameOver(RoR2Content.GameEndings.MainEnding);
        }
    }
}
