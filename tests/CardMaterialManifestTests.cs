/*
 * Checks how a card material manifest records a material: its shader name, material asset name,
 * the three texture names, version, options, and whether it keeps the material itself. Each test
 * builds a material on a newly made shader, with one texture per listed property, and then reads
 * the manifest's properties back.
 */
using UnityEngine;
using Xunit;
using static LANNOLIX.CardShaders.Tests.Cards;

namespace LANNOLIX.CardShaders.Tests
{
    public class CardMaterialManifestTests
    {
        /// <summary>
        /// Each texture is named "tex" plus its property id, so an assertion can tell which
        /// property a recorded name came from.
        /// </summary>
        private static Material CardMaterial(string shaderName, params string[] textureIds)
        {
            var material = new Material(new Shader { name = shaderName }) { name = "card_mat" };
            foreach (var id in textureIds)
            {
                material.SetTexture(id, new Texture2D(1, 1) { name = "tex" + id });
            }
            return material;
        }

        [Fact]
        public void SetValueFromMaterial_DescribesTheCard()
        {
            var material = CardMaterial(Holo, LANNOLIXCardMaterialManifest.ColorTextureID, LANNOLIXCardMaterialManifest.EtchTextureID, LANNOLIXCardMaterialManifest.WhiteplateTextureID);
            var manifest = ScriptableObject.CreateInstance<LANNOLIXCardMaterialManifest>();

            // PackMaterial and version 3 are passed so that the asserts below can check that both
            // values, and the material reference, are kept.
            manifest.SetValueFromMaterial(material, "Cards/", LANNOLIXCardMaterialManifest.Options.PackMaterial, 3);

            Assert.Equal(Holo, manifest.ShaderAsset);
            // The expected material asset name is the last segment of the shader name:
            // "Cards/Holo/HoloFoil_J" gives "HoloFoil_J".
            Assert.Equal("HoloFoil_J", manifest.MaterialAssetName);
            Assert.Equal("tex" + LANNOLIXCardMaterialManifest.ColorTextureID, manifest.ColorTexture);
            Assert.Equal("tex" + LANNOLIXCardMaterialManifest.EtchTextureID, manifest.EtchTexture);
            Assert.Equal("tex" + LANNOLIXCardMaterialManifest.WhiteplateTextureID, manifest.WhitePlateTexture);
            Assert.Equal(3, manifest.Version);
            Assert.Equal(LANNOLIXCardMaterialManifest.Options.PackMaterial, manifest.options);
            Assert.Same(material, manifest.material);
        }

        [Fact]
        public void SetValueFromMaterial_MapsBuiltInShaders_TakesMainTex_AndDropsTheMaterialForPackTexturesOnly()
        {
            // "Standard" is not a card shader name; the asserts expect it recorded as the NonFoil
            // one, with _MainTex taken as the colour texture.
            var material = CardMaterial("Standard", "_MainTex");
            var manifest = ScriptableObject.CreateInstance<LANNOLIXCardMaterialManifest>();

            // No options or version are passed, so the defaults are checked: no material is kept
            // and the version is 0.
            manifest.SetValueFromMaterial(material, "Cards/");

            Assert.Equal(NonFoil, manifest.ShaderAsset);
            Assert.Equal("Standard_NonFoil_J", manifest.MaterialAssetName);
            Assert.Equal("tex_MainTex", manifest.ColorTexture);
            Assert.Null(manifest.material);
            Assert.Equal(0, manifest.Version);
        }

        [Fact]
        public void SetValuesManual_TakesColourTextureAndDefaultShader()
        {
            var manifest = ScriptableObject.CreateInstance<LANNOLIXCardMaterialManifest>();

            // Only a colour texture name is given; the shader and material asset names are
            // expected to come out as the NonFoil ones.
            manifest.SetValuesManual("card42");

            Assert.Equal("card42", manifest.ColorTexture);
            Assert.Equal(NonFoil, manifest.ShaderAsset);
            Assert.Equal("Standard_NonFoil_J", manifest.MaterialAssetName);
        }
    }
}
