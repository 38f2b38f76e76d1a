// Stand-in for the Unity engine's assets: AssetBundle, Resources, TextAsset, Sprite, SpriteAtlas and
// Texture2D. A bundle here is a plain text file of this stand-in's own format:
//   AssetBundle <bundle name>
//   === <asset path> <GameObject|TextAsset|Sprite|SpriteAtlas|Texture2D>
//   <body>
// A TextAsset's body is its text; a SpriteAtlas's or Texture2D's body names its sprites, one a line;
// a GameObject's body is its tree, one object a line, indented two spaces a level, as
// "<name>: <component type full name>, ...", so that loading it builds real components.
// Art is a blank placeholder: sprites and textures carry names and sizes only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

        /// <summary>
        /// Reads a bundle file; null when there is none.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return FromText(File.ReadAllText(path));
        }

        internal static AssetBundle FromText(string text)
        {
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            if (!lines[0].StartsWith("AssetBundle "))
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle { name = lines[0].Substring("AssetBundle ".Length).Trim() };
            for (int i = 1; i < lines.Length; i++)
            {
                if (!lines[i].StartsWith("=== "))
                {
                    continue;
                }
                string[] head = lines[i].Substring(4).Split(' ');
                List<string> body = lines.Skip(i + 1).TakeWhile(l => !l.StartsWith("=== ")).ToList();
                while (body.Count > 0 && body[body.Count - 1].Length == 0)
                {
                    body.RemoveAt(body.Count - 1);
                }
                bundle.assets.Add(new KeyValuePair<string, Object>(head[0], Asset(head[0], head[1], body)));
            }
            return bundle;
        }

        internal static Object Asset(string path, string type, List<string> body)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            switch (type)
            {
                case "TextAsset":
                    return new TextAsset { name = name, text = string.Join("\n", body) };
                case "Sprite":
                    return new Sprite { name = name };
                case "SpriteAtlas":
                    return new U2D.SpriteAtlas { name = name, sprites = body.Select(n => new Sprite { name = n }).ToList() };
                case "Texture2D":
                    return new Texture2D { name = name, sprites = body.Select(n => new Sprite { name = n }).ToList() };
                default:
                    return Prefab(body);
            }
        }

        static GameObject Prefab(List<string> body)
        {
            List<GameObject> path = new List<GameObject>();
            foreach (string line in body)
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] parts = line.Trim().Split(':');
                GameObject go = new GameObject(parts[0].Trim(), true);
                if (depth > 0)
                {
                    go.transform.SetParent(path[depth - 1].transform);
                }
                path.RemoveRange(depth, path.Count - depth);
                path.Add(go);
                foreach (string typeName in parts.Skip(1).SelectMany(p => p.Split(',')).Select(p => p.Trim()).Where(p => p.Length > 0))
                {
                    go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null));
                }
            }
            return path[0];
        }

        /// <summary>
        /// Finds an asset by its full path, its file name, or its file name without extension.
        /// </summary>
        Object Find(string name)
        {
            foreach (KeyValuePair<string, Object> asset in assets)
            {
                if (string.Equals(asset.Key, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(asset.Key), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(asset.Key), name, StringComparison.OrdinalIgnoreCase))
                {
                    return asset.Value;
                }
            }
            return null;
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset<Object>(name);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return Find(name) as T;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest { asset = LoadAsset<T>(name), isDone = true };
        }

        /// <summary>
        /// The asset followed by its sprites.
        /// </summary>
        public Object[] LoadAssetWithSubAssets(string name)
        {
            Object asset = Find(name);
            if (asset == null)
            {
                return new Object[0];
            }
            IEnumerable<Sprite> sprites = asset is Texture2D texture ? texture.sprites : Enumerable.Empty<Sprite>();
            return new[] { asset }.Concat(sprites).ToArray();
        }

        /// <summary>
        /// Unloads the bundle; with true, the assets loaded from it are destroyed too.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
            if (unloadAllLoadedObjects)
            {
                assets.ForEach(a => a.Value.destroyed = true);
            }
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>
    /// Loads from the Resources folder under Application.dataPath: a .prefab file holds a
    /// GameObject tree as in a bundle, a .png a texture, any other file a TextAsset.
    /// </summary>
    public static class Resources
    {
        public static ResourceRequest LoadAsync(string path)
        {
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            Object asset = null;
            if (file != null)
            {
                string extension = Path.GetExtension(file);
                asset = extension == ".png" ? Texture2D.FromImage(File.ReadAllBytes(file))
                    : Asset(file, extension == ".prefab" ? "GameObject" : "TextAsset");
            }
            return new ResourceRequest { asset = asset, isDone = true };
        }

        static Object Asset(string file, string type)
        {
            return AssetBundle.Asset(file, type, File.ReadAllLines(file).ToList());
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            assetToUnload.destroyed = true;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }

        public byte[] bytes
        {
            get { return Encoding.UTF8.GetBytes(text); }
        }
    }

    public class Texture2D : Object
    {
        internal List<Sprite> sprites = new List<Sprite>();

        public int width { get; internal set; } = 8;
        public int height { get; internal set; } = 8;

        /// <summary>
        /// Reads a PNG's size from its header; no pixels are kept.
        /// </summary>
        internal static Texture2D FromImage(byte[] data)
        {
            Texture2D texture = new Texture2D();
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                texture.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                texture.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return texture;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal List<Sprite> sprites = new List<Sprite>();

        public int spriteCount
        {
            get { return sprites.Count; }
        }

        /// <summary>
        /// Fills the array with copies of the packed sprites, named as the engine names clones.
        /// </summary>
        public int GetSprites(Sprite[] result)
        {
            int count = Math.Min(result.Length, sprites.Count);
            for (int i = 0; i < count; i++)
            {
                result[i] = new Sprite { name = sprites[i].name + "(Clone)" };
            }
            return count;
        }
    }
}
