/*
 * Checks that item stacks change a body's stats and return them to base once removed. The tests
 * compare whole stat arrays, and check a curse on health, a gaze kill and model changes after the
 * simulation has run.
 */
using System.Linq;
using LowKeyMidItems.Items;
using RoR2;
using UnityEngine;
using Xunit;

namespace LowKeyMidItems.Tests
{
    public class StatTests
    {
        /// <summary>
        /// Reads the live stats in the same order as BaseStats, so the two arrays can be compared
        /// element by element.
        /// </summary>
        static float[] Stats(CharacterBody b) => new[] { b.damage, b.attackSpeed, b.moveSpeed, b.maxHealth, b.regen, b.jumpPower, b.critMultiplier };
        /// <summary>
        /// The last element, 2f, is the base value compared against critMultiplier.
        /// </summary>
        static float[] BaseStats(CharacterBody b) => new[] { b.baseDamage, b.baseAttackSpeed, b.baseMoveSpeed, b.baseMaxHealth, b.baseRegen, b.baseJumpPower, 2f };

        [Fact]
        public void PlungersRaiseEveryStatAndGiveItBackWhenGone()
        {
            Game.NewRun();
            CharacterBody body = Game.Player(Vector3.zero, Plunger.ItemDef, 3);
            // Three stacks should give 1.3 times every base stat, for example a base damage of 12
            // becoming 15.6.
            Assert.Equal(BaseStats(body).Select(s => s * 1.3f), Stats(body), new Near());
            Assert.Equal(body.baseCrit + 30f, body.crit, 3);
            Assert.Equal(body.baseArmor + 30f, body.armor, 3);
            body.inventory.RemoveItemPermanent(Plunger.ItemDef, 3);
            // Once all three stacks are gone, every stat must be back at its base value.
            Assert.Equal(BaseStats(body), Stats(body), new Near());
            Assert.Equal(body.baseArmor, body.armor);
        }

        [Fact]
        public void BaculumCursesHealthAndKillsOnlyWhatStaresFromCloseEnough()
        {
            Game.NewRun();
            // Only staring must die: offAxis aims 20 degrees away from the holder, tooFar is 160
            // units away and immune has the execute-immunity flag.
            CharacterBody staring = Game.Monster(new Vector3(0, 0, 50)), offAxis = Game.Monster(new Vector3(0, 0, -50)),
                tooFar = Game.Monster(new Vector3(0, 0, 160)), immune = Game.Monster(new Vector3(50, 0, 0));
            immune.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            foreach (CharacterBody monster in new[] { staring, tooFar, immune })
                monster.inputBank.aimDirection = -monster.transform.position.normalized;
            offAxis.inputBank.aimDirection = Quaternion.AngleAxis(20f, Vector3.up) * Vector3.forward;
            CharacterBody holder = Game.Player(Vector3.zero, TwistedBaculum.ItemDef, 2);
            // Two stacks divide full health by 1.2, so a base of 120 gives 100.
            Assert.Equal(holder.baseMaxHealth / 1.2f, holder.healthComponent.fullHealth, 3);
            Engine.Simulate(0.1f);
            // Unity's bool conversion is false for a destroyed object, so this asserts the monster
            // was removed.
            Assert.False(staring);
            Assert.True(offAxis && tooFar && immune);
        }

        [Fact]
        public void HexOfDismembermentTakesTheLegsAndTipsTheModelUntilRemoved()
        {
            Game.NewRun();
            CharacterBody body = Game.Player(new Vector3(3, 0, 4), HexOfDismemberment.ItemDef);
            Transform model = body.modelLocator.modelTransform, thigh = model.Find("Thigh.L");
            Assert.Equal(0f, body.jumpPower);
            // Two frames are checked so the shrunk thigh, the 80-degree tip and the offset from
            // the body must hold on every frame, not only the first.
            for (int frame = 0; frame < 2; frame++)
            {
                Engine.Frame();
                Assert.Equal(0.001f, thigh.localScale.x, 5);
                Assert.True(Quaternion.Angle(Quaternion.Euler(80f, 0f, 0f), model.rotation) < 0.1f);
                Assert.True(Vector3.Distance(body.transform.position + new Vector3(0, 0.25f, -0.8f), model.position) < 0.001f);
            }
            body.inventory.RemoveItemPermanent(HexOfDismemberment.ItemDef);
            Assert.Equal(1f, thigh.localScale.x);
            Assert.Equal(body.baseJumpPower, body.jumpPower);
        }

        class Near : System.Collections.Generic.IEqualityComparer<float>
        {
            /// <summary>
            /// Allows an absolute error below 0.001 per element. GetHashCode returns a constant, so
            /// only Equals decides the match.
            /// </summary>
            public bool Equals(float a, float b) => System.Math.Abs(a - b) < 1e-3f;
            public int GetHashCode(float f) => 0;
        }
    }
}
