/*
 * Sets up the shared world for every test. The plug-in loads once, the game starts, and each test
 * then begins a seeded run and spawns players and imps from prefab keys. State such as the global
 * random generator is shared, so the assembly turns off parallel tests.
 */
using System.Linq;
using BepInEx.Bootstrap;
using LowKeyMidItems;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LowKeyMidItems.Tests
{
    /// <summary>The host's part: the plug-in loads once, as BepInEx would, then the game starts; each test starts a run.</summary>
    internal static class Game
    {
        public static readonly int TemplatesLeft;

        /// <summary>
        /// Runs once, on first use of Game. Plug-ins load before RoR2Application.Startup, and
        /// TemplatesLeft counts the FaceCamera objects that exist between those two steps.
        /// </summary>
        static Game()
        {
            Chainloader.LoadPlugins(typeof(LowKeyMidItemsPlugin).Assembly);
            TemplatesLeft = Object.FindObjectsOfType<FaceCamera>().Length;
            RoR2Application.Startup();
        }

        public static Run NewRun()
        {
            // Reseeding with 1 gives every run the same sequence of random rolls.
            Random.InitState(1);
            return Run.Start(1);
        }

        public static CharacterBody Spawn(string master, Vector3 at, TeamIndex team) => new MasterSummon
        {
            masterPrefab = Addressables.LoadAssetAsync<GameObject>(master).WaitForCompletion(),
            position = at,
            teamIndexOverride = team
        }.Perform().GetBody();

        public static CharacterBody Player(Vector3 at, ItemDef item = null, int count = 1)
        {
            CharacterBody body = Spawn("RoR2/Base/Core/PlayerMaster.prefab", at, TeamIndex.Player);
            if (item) body.inventory.GiveItemPermanent(item, count);
            return body;
        }

        public static CharacterBody Monster(Vector3 at) => Spawn("RoR2/Base/Imp/ImpMaster.prefab", at, TeamIndex.Monster);

        public static void Kill(CharacterBody victim, CharacterBody killer) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = killer.gameObject, damage = 1e6f });

        public static int Count<T>() where T : Object => Object.FindObjectsOfType<T>().Length;
        /// <summary>
        /// A destroyed body counts as hurt, since !body is true for it.
        /// </summary>
        public static bool Hurt(CharacterBody body) => !body || body.healthComponent.health < body.healthComponent.fullHealth;
    }
}
