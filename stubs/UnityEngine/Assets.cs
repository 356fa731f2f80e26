// A stand-in for the Unity engine, which can't run here: shaders, textures and materials.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly List<Shader> _made = new List<Shader>();

        public Shader()
        {
            _made.Add(this);
        }

        // Finds a shader by name among those made so far and not unloaded, else null.
        public static Shader Find(string name)
        {
            return _made.Find(shader => shader && shader.name == name);
        }
    }

    // Textures are blank placeholders with a name.
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public bool enableInstancing { get; set; }

        public bool HasProperty(string name)
        {
            return _textures.ContainsKey(name);
        }

        public Texture GetTexture(string name)
        {
            _textures.TryGetValue(name, out var texture);
            return texture;
        }

        public void SetTexture(string name, Texture value)
        {
            _textures[name] = value;
        }
    }
}
