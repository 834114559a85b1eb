// Stand-in for Unity's graphics, physics components, networking and addressable assets.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
    }

    public static class ImageConversion
    {
        /// <summary>Reads the width and height from the PNG header into the texture.</summary>
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            // Only PNG data passes and no pixels are decoded, unlike Unity's LoadImage, which also
            // accepts JPG data and fills the texture with the image.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            texture.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            texture.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture };
    }

    public class Material : Object { }
    public class Renderer : Component { public Material sharedMaterial; }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; }
    public class Camera : Behaviour { }
    public class Collider : Component { }
    public class Rigidbody : Component { public float mass = 1f; }
}

namespace UnityEngine.Networking
{
    public class NetworkIdentity : Behaviour { }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        /// <summary>
        /// Does nothing in this stub, unlike the real Spawn, which makes the object appear on
        /// connected clients.
        /// </summary>
        public static void Spawn(GameObject obj) { }
        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>Serves the game's assets, the same object per key; an unknown key gives null.</summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object
        {
            if (key != null && !loaded.ContainsKey(key)) loaded[key] = RoR2.GameAssets.Create(key);
            return new AsyncOperationHandle<T>(key == null ? null : loaded[key] as T);
        }
    }

    public struct AsyncOperationHandle<T>
    {
        readonly T result;
        public AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
    }
}
