using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LowKeyMidItems.Items
{
    /// <summary>
    /// Server-side helper tracker: keeps one live Chud per item stack, trimming or summoning each
    /// physics tick.
    /// </summary>
    internal class ChudBehavior : CharacterBody.ItemBehavior
    {
        private const float FirstSummonDelay = 1;
        private const float ResummonDelay = 15;

        private const float JumpCooldown = 1.5f;

        private readonly List<CharacterMaster> chuds = new();
        // Short delay before the first Chud after picking up a stack.
        private float summonTimer = FirstSummonDelay;
        private float jumpTimer;

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body)
                return;
            jumpTimer -= Time.fixedDeltaTime;
            // Destroyed or dead — forget them.
            chuds.RemoveAll(master => !master || master.IsDeadAndOutOfLivesServer());
            // Lost stacks – send Chuds off to die.
            while (chuds.Count > stack)
            {
                // Trims from the end of the list, so the most recently summoned Chud is killed
                // first.
                chuds[^1].TrueKill();
                chuds.RemoveAt(chuds.Count - 1);
            }
            // Below stack and still alive – summon more.
            if (chuds.Count < stack && body.healthComponent.alive)
            {
                // The timer only counts down while under the stack count, so after a summon the
                // next one waits the full 15 seconds (1 second for the very first).
                summonTimer -= Time.fixedDeltaTime;
                if (summonTimer <= 0)
                {
                    summonTimer = ResummonDelay;
                    // A failed summon still resets the timer, so the retry waits the full resummon
                    // delay.
                    CharacterMaster chud = Minions.Summon(Thingamajig.ChudMasterPrefab, body);
                    if (chud)
                        chuds.Add(chud);
                }
            }
        }

        /// <summary>
        /// Runs when the behavior is disabled, which happens when the item count drops to zero;
        /// every tracked Chud is killed so none outlive the item.
        /// </summary>
        private void OnDisable()
        {
            if (!NetworkServer.active)
                return;
            foreach (CharacterMaster master in chuds)
            {
                if (master) master.TrueKill();
            }
            chuds.Clear();
        }

        /// <summary>
        /// Called when this body passes through a jump volume.
        /// Teleports the Chuds to staggered points along the jump arc and stops their motion.
        /// </summary>
        public void GetInTheWay(JumpVolume jumpVolume)
        {
            // Cooldown between jumps.
            if (jumpTimer > 0)
                return;
            // The cooldown stops one pass through a jump volume from repositioning the Chuds on
            // several ticks in a row.
            jumpTimer = JumpCooldown;
            Vector3 velocity = jumpVolume.alignJumpVelocityToTransform
                ? jumpVolume.transform.up * jumpVolume.jumpVelocity.magnitude
                : jumpVolume.jumpVelocity;
            Vector3 origin = body.footPosition;
            for (int i = 0; i < chuds.Count; i++)
            {
                CharacterBody chud = chuds[i] ? chuds[i].GetBody() : null;
                if (!chud)
                    continue;
                // Each Chud is placed a little further along the arc than the previous one.
                float delay = 0.3f + 0.2f * i;
                // Projectile position p = o + v·t + ½·g·t². With i = 0 and 2, t is 0.3s and 0.7s,
                // so the Chuds are spread along the arc the player is flying.
                Vector3 target = origin + velocity * delay + 0.5f * delay * delay * Physics.gravity;
                // Nudge down so they land on the ground and they don't get stuck.
                TeleportHelper.TeleportBody(chud, target + Vector3.down);
                // Zeroing velocity stops the teleported body from keeping its old momentum and
                // drifting off the placed spot.
                if (chud.characterMotor)
                    chud.characterMotor.velocity = Vector3.zero;
            }
        }
    }
}
