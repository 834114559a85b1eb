/*
 * Clones game character prefabs into new networked body and master prefabs, and summons such a
 * master as a minion of a body. CloneMaster must get the body made by CloneBody so that the
 * summoned master spawns the cloned body.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace LowKeyMidItems
{
    internal static class Minions
    {
        public static GameObject CloneBody(string key, string name, string nameToken, string displayName, Sprite portrait)
        {
            GameObject body = PrefabAPI.InstantiateClone(ModAssets.Load<GameObject>(key), name, true);
            CharacterBody bodyComponent = body.GetComponent<CharacterBody>();
            bodyComponent.baseNameToken = nameToken;
            if (portrait)
            {
                // The portrait uses the sprite's whole texture.
                bodyComponent.portraitIcon = portrait.texture;
            }
            LanguageAPI.Add(nameToken, displayName);
            ContentAddition.AddBody(body);
            return body;
        }

        public static GameObject CloneMaster(string key, string name, GameObject bodyPrefab)
        {
            GameObject master = PrefabAPI.InstantiateClone(ModAssets.Load<GameObject>(key), name, true);
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            ContentAddition.AddMaster(master);
            return master;
        }

        public static CharacterMaster Summon(GameObject masterPrefab, CharacterBody owner)
        {
            Quaternion rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            // Places the minion 4 units from the owner's feet in a random horizontal direction,
            // lifted 1 unit. The random yaw only moves the spot; the minion itself spawns with no
            // rotation.
            Vector3 position = owner.footPosition + rotation * Vector3.forward * 4f + Vector3.up;
            CharacterMaster minion = new MasterSummon
            {
                masterPrefab = masterPrefab,
                position = position,
                rotation = Quaternion.identity,
                summonerBodyObject = owner.gameObject,
                ignoreTeamMemberLimit = true,
                useAmbientLevel = false
            }.Perform();
            // Perform can return null, so the leash goes only to a master that spawned.
            if (minion)
            {
                minion.inventory.GiveItemPermanent(RoR2Content.Items.MinionLeash, 1);
            }
            return minion;
        }
    }
}
