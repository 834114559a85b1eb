/*
 * Loads game assets by addressable key and mod icons from PNG files embedded in the assembly, and
 * builds the billboard pickup models used for items and equipment. Failed loads are logged and
 * return null instead of throwing.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LowKeyMidItems
{
    internal static class ModAssets
    {
        private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public static T Load<T>(string key) where T : Object
        {
            // WaitForCompletion blocks until loading ends, so callers get the asset synchronously
            // during Init.
            T asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
            if (!asset)
            {
                LowKeyMidItemsPlugin.Log.LogError("Missing addressable asset '" + key + "'");
            }
            return asset;
        }

        public static Sprite LoadSprite(string name)
        {
            // Each name is decoded once. A missing resource is not cached and is looked up again
            // on the next call.
            if (sprites.TryGetValue(name, out Sprite cached))
            {
                return cached;
            }

            // The resource name is the namespace, the icon name and .png: ChaliceOfBlood becomes
            // LowKeyMidItems.ChaliceOfBlood.png.
            using (System.IO.Stream stream = typeof(ModAssets).Assembly.GetManifestResourceStream("LowKeyMidItems." + name + ".png"))
            {
                if (stream == null)
                {
                    LowKeyMidItemsPlugin.Log.LogError("Missing embedded icon '" + name + "'");
                    return null;
                }
                byte[] png = new byte[stream.Length];
                stream.Read(png, 0, png.Length);
                // The 2×2 size is a placeholder; LoadImage resizes the texture to the PNG.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(texture, png);
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.name = name;
                // Centre pivot at 100 pixels per unit, so a 256 pixel icon is 2.56 units wide.
                Sprite sprite = Sprite.Create(
                    texture,
                    new Rect(0f, 0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f),
                    100f);
                sprite.name = name;
                sprites[name] = sprite;
                return sprite;
            }
        }

        public static GameObject CreatePickupModel(string name, Sprite sprite)
        {
            GameObject root = new GameObject(name + "Pickup");
            GameObject drawing = new GameObject("Drawing");
            drawing.transform.SetParent(root.transform, false);
            drawing.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            drawing.AddComponent<SpriteRenderer>().sprite = sprite;
            drawing.AddComponent<FaceCamera>();
            // Cloned as a non-networked prefab; the scene template is destroyed afterwards.
            GameObject pickupModel = PrefabAPI.InstantiateClone(root, name + "Pickup", false);
            Object.Destroy(root);
            return pickupModel;
        }

        public static void SpawnEffect(GameObject effectPrefab, Vector3 position, float scale)
        {
            if (!effectPrefab)
            {
                return;
            }
            // The true argument sends the effect over the network as well as playing it here.
            EffectManager.SpawnEffect(effectPrefab, new EffectData
            {
                origin = position,
                scale = scale
            }, true);
        }
    }
}
