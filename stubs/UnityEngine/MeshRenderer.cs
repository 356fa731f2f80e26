// A stand-in for the Unity engine, which can't run here: a renderer's material slots and property block.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        internal Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void Clear()
        {
            textures.Clear();
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            textures.TryGetValue(name, out var texture);
            return texture;
        }
    }

    public class MeshRenderer : Object
    {
        private Material[] _sharedMaterials = new Material[0];
        private Dictionary<string, Texture> _properties = new Dictionary<string, Texture>();

        // Copies in and out, as Unity's do.
        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set { _sharedMaterials = (Material[])value.Clone(); }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _properties = new Dictionary<string, Texture>(properties.textures);
        }

        // Replaces the block's values with the renderer's.
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.textures = new Dictionary<string, Texture>(_properties);
        }
    }
}
