using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// ShaderManager and MaterialManager are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANNOLIX.CardShaders.Tests
{
    /// <summary>
    /// Makes the assets a game would have in its bundles, and reads a renderer back.
    /// </summary>
    static class Cards
    {
        public const string NonFoil = "Cards/Standard/Standard_NonFoil_J";
        public const string Holo = "Cards/Holo/HoloFoil_J";
        public static Shader nonFoilShader, holoShader;

        /// <summary>
        /// Fills the key's two private lists, as Unity's serializer does when the key asset loads.
        /// </summary>
        public static LANNOLIXShaderKey Key(params string[] shaderAndAssetNames)
        {
            var key = ScriptableObject.CreateInstance<LANNOLIXShaderKey>();
            key.name = "tpcishaderkey";
            var shaderNames = new List<string>();
            var assetNames = new List<string>();
            for (int i = 0; i < shaderAndAssetNames.Length; i += 2)
            {
                shaderNames.Add(shaderAndAssetNames[i]);
                assetNames.Add(shaderAndAssetNames[i + 1]);
            }
            typeof(LANNOLIXShaderKey).GetField("_shaderNames", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(key, shaderNames);
            typeof(LANNOLIXShaderKey).GetField("_shaderAssetNames", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(key, assetNames);
            return key;
        }

        /// <summary>
        /// Initializes ShaderManager with a shaders bundle holding the NonFoil and holo shaders and
        /// their key, and clears MaterialManager.
        /// </summary>
        public static void InitShaders()
        {
            nonFoilShader = new Shader { name = NonFoil };
            holoShader = new Shader { name = Holo };
            ShaderManager.Instance.FallbackToShaderFind = false;
            var shaders = new AssetBundle("shaders", Key(NonFoil, "standard_nonfoil_j", Holo, "holofoil_j"));
            shaders.Add("standard_nonfoil_j", nonFoilShader);
            shaders.Add("holofoil_j", holoShader);
            ShaderManager.Instance.Initialize(shaders, out _);
            MaterialManager.Instance.Clear();
        }

        /// <summary>
        /// A card bundle holding a MaterialManifest made from a card material on the given shader,
        /// and the material's colour, etch and whiteplate textures, each named after the bundle and
        /// its property.
        /// </summary>
        public static AssetBundle CardBundle(string name, Shader shader, string manifestName = "MaterialManifest")
        {
            var material = new Material(shader) { name = name + "_mat" };
            var bundle = new AssetBundle(name);
            foreach (var id in new[] { LANNOLIXCardMaterialManifest.ColorTextureID, LANNOLIXCardMaterialManifest.EtchTextureID, LANNOLIXCardMaterialManifest.WhiteplateTextureID })
            {
                var texture = new Texture2D(1, 1) { name = name + id };
                material.SetTexture(id, texture);
                bundle.Add(texture.name, texture);
            }
            var manifest = ScriptableObject.CreateInstance<LANNOLIXCardMaterialManifest>();
            manifest.SetValueFromMaterial(material, "Cards/");
            bundle.Add(manifestName, manifest);
            return bundle;
        }

        public static Texture Property(MeshRenderer renderer, string id)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.GetTexture(id);
        }

        /// <summary>
        /// Drives a coroutine as Unity's StartCoroutine does: a yielded IEnumerator runs to its end
        /// before the outer one goes on.
        /// </summary>
        public static void Run(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator inner)
                {
                    Run(inner);
                }
            }
        }
    }
}
