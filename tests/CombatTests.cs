/*
 * Spawns imps and a player holding one item in a fresh run, sets the item off by a kill, a hit, a
 * skill use or elapsed time, then checks who was hurt, buffed, moved or destroyed and which effect
 * objects exist. Spawn distances place targets inside and outside each effect's reach, and the
 * Engine.Simulate steps bracket each delay and duration.
 */
using System.Linq;
using LowKeyMidItems.Items;
using RoR2;
using UnityEngine;
using Xunit;

namespace LowKeyMidItems.Tests
{
    public class CombatTests
    {
        [Fact]
        public void FangsKillUnleashesAFuryThatChainsAfterItsDelay()
        {
            Game.NewRun();
            Vector3 at = new Vector3(50, 0, 0);
            // Distances from victim are near 10, far 20, boss 5, weak 10 and chained 24. Near is
            // hit and far is not, so the first fury reaches between 10 and 20, which leaves
            // chained out of its reach but 14 from weak.
            CharacterBody victim = Game.Monster(at), near = Game.Monster(at + new Vector3(10, 0, 0)), far = Game.Monster(at + new Vector3(20, 0, 0)),
                boss = Game.Monster(at + new Vector3(0, 0, 5)), weak = Game.Monster(at - new Vector3(10, 0, 0)), chained = Game.Monster(at - new Vector3(24, 0, 0));
            boss.isBoss = true;
            weak.healthComponent.health = 1f;
            CharacterBody holder = Game.Player(at + new Vector3(0, 0, -3), VoraciousFangs.ItemDef);
            Game.Kill(victim, holder);
            Assert.Equal(near.healthComponent.fullHealth - 6f * holder.damage, near.healthComponent.health, 3);
            // Unity's bool conversion is false for a destroyed object, so this checks that the
            // 1-health imp died.
            Assert.False(weak);
            Assert.False(Game.Hurt(far) || Game.Hurt(boss) || Game.Hurt(holder) || Game.Hurt(chained));
            // Chained stays whole through 0.1 s and is hurt by 0.2 s, so the chained fury waits
            // for a delay between those two times before it strikes.
            Engine.Simulate(0.1f);
            Assert.False(Game.Hurt(chained));
            Engine.Simulate(0.1f);
            Assert.True(Game.Hurt(chained));
            Assert.Equal(2, Game.Count<FuryBarrage>());
            Engine.Simulate(1.5f);
            // After another 1.5 s both furies are gone and have left six effect objects each.
            Assert.Equal(2 * (1 + 5), Game.Count<VFXAttributes>());
            Assert.Equal(0, Game.Count<FuryBarrage>());
        }

        [Fact]
        public void ScrunglerSummonsBubblesAndBlib()
        {
            Game.NewRun();
            CharacterBody holder = Game.Player(Vector3.zero, FeralScrungler.ItemDef);
            holder.master.luck = 1000f;
            Game.Kill(Game.Monster(new Vector3(0, 0, 5)), holder);
            Game.Kill(Game.Monster(new Vector3(0, 0, 5)), holder);
            BodyIndex index = BodyCatalog.FindBodyIndex("LKMScrunglerBody");
            // Single fails unless exactly one scrungler body exists after the two kills, and that
            // body's minion owner must be the holder's master.
            CharacterBody scrungler = Object.FindObjectsOfType<CharacterBody>().Single(b => b.bodyIndex == index);
            Assert.Same(holder.master, scrungler.master.minionOwnership.ownerMaster);

            CharacterBody inside = Game.Monster(new Vector3(15, 0, 0)), outside = Game.Monster(new Vector3(30, 0, 0));
            // A plain kill makes no bubble. The elite kill, 5 from inside and 20 from outside,
            // makes one, and within 2 s that bubble blibs only inside.
            Game.Kill(Game.Monster(new Vector3(-10, 0, 0)), holder);
            Assert.Equal(0, Game.Count<GagwiniBubble>());
            CharacterBody elite = Game.Monster(new Vector3(10, 0, 0));
            elite.isElite = true;
            Game.Kill(elite, holder);
            Assert.Equal(1, Game.Count<GagwiniBubble>());
            Engine.Simulate(2f);
            Assert.Equal(1, inside.GetBuffCount(FeralScrungler.Blib));
            Assert.Equal(0, outside.GetBuffCount(FeralScrungler.Blib));
            // Counted from the elite kill, the bubble is gone by 8.1 s, but the blib on inside
            // lasts past 14.6 s and lapses by 15.2 s.
            Engine.Simulate(6.1f);
            Assert.Equal(0, Game.Count<GagwiniBubble>());
            Engine.Simulate(6.5f);
            Assert.Equal(1, inside.GetBuffCount(FeralScrungler.Blib));
            Engine.Simulate(0.6f);
            Assert.Equal(0, inside.GetBuffCount(FeralScrungler.Blib));

            // No time passes between calls, so the blib from the first call is still there when
            // the second adds three more. Generic damage stays at 100, so only electrical damage
            // is raised.
            Assert.Equal(103f, DamageTaken(inside, 1, DamageTypeExtended.Electrical), 3);
            Assert.Equal(106f, DamageTaken(inside, 3, DamageTypeExtended.Electrical), 3);
            Assert.Equal(100f, DamageTaken(inside, 0, DamageTypeExtended.Generic), 3);
            // The scrungler's own death also leaves a bubble.
            scrungler.healthComponent.Suicide();
            Assert.Equal(1, Game.Count<GagwiniBubble>());
        }

        /// <summary>
        /// Adds blib stacks, resets health to 1000 and returns how much a 100-point hit with no
        /// attacker takes off.
        /// </summary>
        static float DamageTaken(CharacterBody body, int addStacks, DamageTypeExtended type)
        {
            for (int i = 0; i < addStacks; i++) body.AddTimedBuff(FeralScrungler.Blib, 15f);
            float before = body.healthComponent.health = 1000f;
            body.healthComponent.TakeDamage(new DamageInfo { damage = 100f, damageType = new DamageTypeCombo { damageTypeExtended = type } });
            return before - body.healthComponent.health;
        }

        [Fact]
        public void ChaliceBlibsTheNearestEnemyAndWinsTheRunOnce()
        {
            Run run = Game.NewRun();
            CharacterBody holder = Game.Player(Vector3.zero, ChaliceOfBlood.ItemDef);
            holder.master.luck = 1000f;
            CharacterBody nearer = Game.Monster(new Vector3(0, 0, 10)), farther = Game.Monster(new Vector3(0, 0, 20));
            // One activation blibs the imp at 10 but not the one at 20, and it ends the run with
            // the main ending.
            holder.OnSkillActivated(null);
            Assert.Equal(1, nearer.GetBuffCount(FeralScrungler.Blib));
            Assert.Equal(0, farther.GetBuffCount(FeralScrungler.Blib));
            Assert.True(run.isGameOverServer);
            Assert.Same(RoR2Content.GameEndings.MainEnding, run.gameOverEnding);
            // A second activation logs no second blib line, so the chalice ends the run only once.
            holder.OnSkillActivated(null);
            Assert.Single(Chat.log, line => line.Contains("Player blibbed"));

            run = Game.NewRun();
            CharacterBody other = Game.Player(Vector3.zero);
            // A blib applied for a player without the chalice leaves the run going.
            FeralScrungler.ApplyBlib(Game.Monster(new Vector3(0, 0, 10)), other.master);
            Assert.False(run.isGameOverServer);
        }

        [Fact]
        public void PrawnVortexPullsThenCollapsesOnEnemiesOnly()
        {
            Game.NewRun();
            Vector3 at = new Vector3(20, 0, 0);
            CharacterBody victim = Game.Monster(at), near = Game.Monster(at + new Vector3(0, 0, 10)), far = Game.Monster(at + new Vector3(0, 0, 30));
            CharacterBody holder = Game.Player(at + new Vector3(0, 0, -5), MurderousPrawn.ItemDef);
            holder.master.luck = 1000f;
            // A hit with proc coefficient 0 opens no vortex; with proc coefficient 1, one opens at
            // the victim's position.
            Hit(victim, holder, 0f);
            Assert.Equal(0, Game.Count<PerspectiveVortex>());
            Hit(victim, holder, 1f);
            Assert.Equal(at, Object.FindObjectsOfType<PerspectiveVortex>().Single().transform.position);
            Engine.Simulate(1f);
            // After 1 s near, which started 10 away, has been pulled within 9, while far at 30 has
            // not moved.
            Assert.True(Vector3.Distance(at, near.transform.position) < 9f);
            Assert.Equal(30f, Vector3.Distance(at, far.transform.position), 3);
            Engine.Simulate(3.1f);
            Assert.Equal(0, Game.Count<PerspectiveVortex>());
            Assert.Equal(near.healthComponent.fullHealth - 10f * holder.damage, near.healthComponent.health, 3);
            Assert.False(Game.Hurt(far) || Game.Hurt(holder));

            // The holder is destroyed after this hit, so far loses only the 1 point of the hit
            // itself, and no vortex is left after 5 s.
            Hit(far, holder, 1f);
            Object.Destroy(holder.gameObject);
            Engine.Simulate(5f);
            Assert.Equal(0, Game.Count<PerspectiveVortex>());
            Assert.Equal(far.healthComponent.fullHealth - 1f, far.healthComponent.health, 3);
        }

        static void Hit(CharacterBody victim, CharacterBody attacker, float proc) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker.gameObject, damage = 1f, procCoefficient = proc });

        [Fact]
        public void KrombCoreStrikesEveryOtherMinuteWhenItsRollPasses()
        {
            Game.NewRun();
            CharacterBody near = Game.Monster(new Vector3(0, 0, 30)), far = Game.Monster(new Vector3(0, 0, 70));
            // Near is at 30 and far at 70. With luck at -1000, the check around 120 s does
            // nothing. With luck at 1000, the next strike lands between 239.5 s and 240.5 s and
            // costs near 3 × holder.damage.
            CharacterBody holder = Game.Player(Vector3.zero, KrombCore.ItemDef, 3);
            holder.master.luck = -1000f;
            Engine.Simulate(120.5f);
            Assert.False(Game.Hurt(near));
            holder.master.luck = 1000f;
            Engine.Simulate(119f);
            Assert.False(Game.Hurt(near));
            Engine.Simulate(1f);
            Assert.Equal(near.healthComponent.fullHealth - 3f * holder.damage, near.healthComponent.health, 3);
            Assert.False(Game.Hurt(far));
        }
    }
}
