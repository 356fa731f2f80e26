// A stand-in for the Unity engine, which can't run here: asset bundles and their load requests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<KeyValuePair<string, Object>> _assets = new List<KeyValuePair<string, Object>>();

        // Unity builds bundles offline; here a caller puts the assets in, each under its own name.
        public AssetBundle(string name, params Object[] assets)
        {
            this.name = name;
            foreach (var asset in assets)
            {
                Add(asset.name, asset);
            }
        }

        // A shader's asset name is its file's, not the shader's name.
        public void Add(string assetName, Object asset)
        {
            _assets.Add(new KeyValuePair<string, Object>(assetName, asset));
        }

        // Names match case-insensitively, as Unity's do.
        private Object Find(string name, Type type)
        {
            return _assets.Find(entry => string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase) && type.IsInstanceOfType(entry.Value)).Value;
        }

        public bool Contains(string name)
        {
            return Find(name, typeof(Object)) != null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)Find(name, typeof(T));
        }

        // Loads at once; the request is complete when it is handed back.
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest { asset = LoadAsset<T>(name) };
        }

        public string[] GetAllAssetNames()
        {
            return _assets.ConvertAll(entry => entry.Key).ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            unloaded = true;
            if (unloadAllLoadedObjects)
            {
                _assets.ForEach(entry => entry.Value.unloaded = true);
            }
        }
    }

    public class AssetBundleRequest
    {
        public Object asset { get; internal set; }
    }
}
