// Stand-in for UnityEngine's Resources: loads the files of the Resources folder beside this assembly.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        /// <summary>
        /// "&lt;path&gt;.prefab" is built into a GameObject asset (see PrefabReader); "&lt;path&gt;.wav" is a
        /// blank placeholder AudioClip; any other file "&lt;path&gt;.&lt;ext&gt;" is a TextAsset; with no
        /// file (art, scenes) the result is null.
        /// Loaded assets are kept per path.
        /// </summary>
        public static Object Load(string path)
        {
            Object asset;
            if (_loaded.TryGetValue(path, out asset))
            {
                return asset;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string folder = Path.GetDirectoryName(file);
            string name = Path.GetFileName(file);
            if (File.Exists(file + ".prefab"))
            {
                asset = PrefabReader.Read(File.ReadAllText(file + ".prefab"), name);
            }
            else if (File.Exists(file + ".wav"))
            {
                asset = new AudioClip { name = name };
            }
            else if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, name + ".*");
                if (files.Length > 0)
                {
                    asset = new TextAsset(name, File.ReadAllBytes(files[0]));
                }
            }
            if (asset != null)
            {
                _loaded[path] = asset;
            }
            return asset;
        }

        /// <summary>
        /// The asset if it is of that type.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>
        /// Loaded assets stay loaded here.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }
}
