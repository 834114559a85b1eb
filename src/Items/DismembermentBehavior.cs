using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace LowKeyMidItems.Items
{
    // Shrinks the leg bones away every frame and tips the model forward so it
    // crawls on what is left.
    internal class DismembermentBehavior : CharacterBody.ItemBehavior
    {
        /// <summary>
        /// Degrees of pitch that Crawl adds. At 80 the model lies almost face-down.
        /// </summary>
        const float CrawlTilt = 80f;
        static readonly string[] legBoneNames =
        {
            "thigh", "upperleg", "upper_leg", "leg.l", "leg.r", "legl", "legr"
        };

        /// <summary>
        /// Each leg's top bone is stored with its scale from before shrinking, so OnDisable can put
        /// it back.
        /// </summary>
        readonly List<KeyValuePair<Transform, Vector3>> legs = new List<KeyValuePair<Transform, Vector3>>();
        float hipHeight = 1f;
        Transform model;

        void LateUpdate()
        {
            if (!body || !body.modelLocator || !body.modelLocator.modelTransform) return;

            // Survivors switch skins by swapping the model out; redo the lookup when that happens.
            if (model != body.modelLocator.modelTransform) FindLegs();

            // Re-applied every frame: animation keeps writing to these bones.
            foreach (var leg in legs)
                if (leg.Key) leg.Key.localScale = Vector3.one * 0.001f;
        }

        public void Crawl(Transform modelTransform)
        {
            modelTransform.GetPositionAndRotation(out var pos, out var rot);
            // Moves the model 0.25 up and 80% of hipHeight along its local -Z, then tilts it. For
            // example, a hipHeight of 1 shifts it 0.8 back.
            modelTransform.SetPositionAndRotation(
                pos + rot * new Vector3(0f, 0.25f, -hipHeight * 0.8f),
                rot * Quaternion.Euler(CrawlTilt, 0f, 0f));
        }

        void OnDisable()
        {
            foreach (var leg in legs)
                if (leg.Key) leg.Key.localScale = leg.Value;
        }

        void FindLegs()
        {
            OnDisable();   // put the last model's bones back before leaving them
            model = body.modelLocator.modelTransform;
            legs.Clear();

            float total = 0f;
            foreach (var bone in model.GetComponentsInChildren<Transform>(true))
            {
                if (!IsLegBone(bone)) continue;
                // Only the top bone of each leg: getting hidden hides its children too.
                if (bone.parent && IsLegBone(bone.parent)) continue;
                legs.Add(new KeyValuePair<Transform, Vector3>(bone, bone.localScale));
                total += model.InverseTransformPoint(bone.position).y;
            }
            // Average local height of the hip bones found, with a floor of 0.3. Hips at 0.9 and
            // 1.1 give 1.0. With no legs found this falls back to 1.
            hipHeight = legs.Count > 0 ? Mathf.Max(total / legs.Count, 0.3f) : 1f;
        }

        static bool IsLegBone(Transform bone)
        {
            // Case-insensitive substring match, so "Thigh.L" and "UpperLeg_R" both count.
            var name = bone.name.ToLowerInvariant();
            foreach (var part in legBoneNames)
                if (name.Contains(part)) return true;
            return false;
        }
    }
}
