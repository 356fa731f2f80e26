using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;
using static LANNOLIX.CardShaders.Tests.Cards;

namespace LANNOLIX.CardShaders.Tests
{
    public class MaterialManagerTests
    {
        private static readonly string Color = LANNOLIXCardMaterialManifest.ColorTextureID, Etch = LANNOLIXCardMaterialManifest.EtchTextureID, Whiteplate = LANNOLIXCardMaterialManifest.WhiteplateTextureID;

        private static MaterialManager Manager { get { return MaterialManager.Instance; } }

        private static MeshRenderer Renderer(int slots = 1)
        {
            return new MeshRenderer { sharedMaterials = new Material[slots] };
        }

        /// <summary>
        /// Checks slot 0 only: its shader, instancing turned on, and each of the three block
        /// textures being the very object the bundle holds under the card name plus property id, as
        /// CardBundle names them.
        /// </summary>
        private static void AssertDressed(MeshRenderer renderer, AssetBundle card, Shader shader)
        {
            Assert.Same(shader, renderer.sharedMaterials[0].shader);
            Assert.True(renderer.sharedMaterials[0].enableInstancing);
            foreach (var id in new[] { Color, Etch, Whiteplate })
            {
                Assert.Same(card.LoadAsset<Texture2D>(card.name + id), Property(renderer, id));
            }
        }

        [Fact]
        public void UpdateMaterial_DressesTheCard()
        {
            InitShaders();
            var card = CardBundle("card1", holoShader);
            var renderer = Renderer();

            Assert.True(Manager.UpdateMaterial(renderer, card));

            AssertDressed(renderer, card, holoShader);
        }

        [Fact]
        public void UpdateMaterialCo_DressesTheCard()
        {
            InitShaders();
            var card = CardBundle("card1", holoShader);
            var request = new MaterialManager.MaterialUpdateRequest { meshRenderer = Renderer(), cardBundle = card };

            // A plain card without etch starts first and waits on its texture loads while card1 runs.
            var plain = new MaterialManager.MaterialUpdateRequest { meshRenderer = Renderer(), cardBundle = new AssetBundle("plain", new Texture2D(1, 1) { name = "plain" }) };
            var routine = Manager.UpdateMaterialCo(plain);
            routine.MoveNext(); // loads the card material
            // The cast below needs this second step to yield a nested routine; Run would otherwise
            // drive that routine to its end.
            routine.MoveNext();
            var prepare = (IEnumerator)routine.Current;
            prepare.MoveNext();
            var loads = (IEnumerator)prepare.Current;
            // Stopping here leaves three enumerators part-way, so card1's whole update runs while
            // plain's is unfinished.
            loads.MoveNext();

            Run(Manager.UpdateMaterialCo(request));
            // They are finished innermost first, the order Run uses, so each outer routine resumes
            // only after the one it yielded is done.
            Run(loads);
            Run(prepare);
            Run(routine);

            // The null etch on plain's renderer checks that none of card1's textures carried over
            // to it.
            Assert.Equal(0, request.error);
            AssertDressed(request.meshRenderer, card, holoShader);
            Assert.Null(Property(plain.meshRenderer, Etch));
        }

        [Fact]
        public void UpdateMaterial_FindsTheManifestThroughTheFallbackChain()
        {
            InitShaders();
            var renderer = Renderer();

            // The manifest is stored under "MaterialManifest_rh" rather than the default name, and
            // the update is still expected to find it.
            var suffixed = CardBundle("suffixed", holoShader, "MaterialManifest_rh");
            Assert.True(Manager.UpdateMaterial(renderer, suffixed));
            AssertDressed(renderer, suffixed, holoShader);

            // Second case: no manifest at all, only a material named like its bundle and that
            // material's colour texture.
            var cardMaterial = new Material(holoShader) { name = "legacy" };
            var colour = new Texture2D(1, 1) { name = "legacy_colour" };
            cardMaterial.SetTexture(Color, colour);
            Assert.True(Manager.UpdateMaterial(renderer, new AssetBundle("legacy", cardMaterial, colour)));
            // A material named after the bundle is packed, so the card gets that very material.
            Assert.Same(cardMaterial, renderer.sharedMaterials[0]);
            Assert.Same(colour, Property(renderer, Color));

            // Last case: only a texture named after the bundle. The card falls back to NonFoil
            // with that texture as its colour. Because the same renderer is reused, the null etch
            // shows the earlier cards' textures were not kept.
            var named = new Texture2D(1, 1) { name = "plain" };
            Assert.True(Manager.UpdateMaterial(renderer, new AssetBundle("plain", named)));
            Assert.Same(nonFoilShader, renderer.sharedMaterials[0].shader);
            Assert.Same(named, Property(renderer, Color));
            Assert.Null(Property(renderer, Etch));
        }

        [Fact]
        public void UpdateMaterial_SharesOneMaterialByShader_AndFillsSlot1OfThreeSlots()
        {
            InitShaders();
            var first = Renderer();
            // Slots 0 and 2 hold a material to keep and slot 1 is empty; the asserts show that
            // only slot 1 receives the card material.
            var second = Renderer(3);
            var kept = new Material(nonFoilShader);
            second.sharedMaterials = new[] { kept, null, kept };

            Manager.UpdateMaterial(first, CardBundle("card1", holoShader));
            Manager.UpdateMaterial(second, CardBundle("card2", holoShader));

            // Two different cards on the holo shader end up with one material object, so each
            // card's own textures must live in its renderer's property block and not in the
            // material.
            Assert.Same(first.sharedMaterials[0], second.sharedMaterials[1]);
            Assert.Same(kept, second.sharedMaterials[0]);
            Assert.Same(kept, second.sharedMaterials[2]);

            // A manifest from an older bundle names the built-in "Standard" shader.
            var old = CardBundle("old", nonFoilShader);
            // LoadAsset hands back the very manifest stored in the bundle, so this change is seen
            // by both updates below.
            typeof(LANNOLIXCardMaterialManifest).GetField("_s", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(old.LoadAsset<LANNOLIXCardMaterialManifest>("MaterialManifest"), "Standard");
            Manager.UpdateMaterial(first, old);
            Manager.UpdateMaterial(second, old);
            // Even with the changed manifest, both renderers are still expected to share one
            // material.
            Assert.Same(first.sharedMaterials[0], second.sharedMaterials[1]);
        }

        [Fact]
        public void UpdateMaterial_LetsTheDelegatesValuesWin()
        {
            InitShaders();
            var renderer = Renderer();
            var own = new Texture2D(1, 1);

            // The delegate gets the block by ref and sets the colour texture; the assert shows its
            // value replaces the card's colour texture, so it must run after the card textures are
            // written.
            Manager.UpdateMaterial(renderer, CardBundle("card1", holoShader), "MaterialManifest", (ref MaterialPropertyBlock block) => block.SetTexture(Color, own));

            Assert.Same(own, Property(renderer, Color));
        }

        [Fact]
        public void UpdateMaterial_FallsBackToNonFoilForAShaderTheKeyLacks()
        {
            InitShaders();
            // This shader exists but is not in the key, and InitShaders turned the Shader.Find
            // fallback off, so the lookup cannot reach it; both paths are expected to fall back to
            // NonFoil.
            var unknown = new Shader { name = "Cards/Unknown_J" };
            var renderer = Renderer();
            var request = new MaterialManager.MaterialUpdateRequest { meshRenderer = Renderer(), cardBundle = CardBundle("card2", unknown) };

            Assert.True(Manager.UpdateMaterial(renderer, CardBundle("card1", unknown)));
            Run(Manager.UpdateMaterialCo(request));

            Assert.Same(nonFoilShader, renderer.sharedMaterials[0].shader);
            Assert.Same(nonFoilShader, request.meshRenderer.sharedMaterials[0].shader);
        }

        [Fact]
        public void UpdateMaterial_FailsForAMissingRendererOrBundle()
        {
            InitShaders();
            // The request has no cardBundle, so there is nothing to load.
            var request = new MaterialManager.MaterialUpdateRequest { meshRenderer = Renderer() };

            Assert.False(Manager.UpdateMaterial(null, CardBundle("card1", holoShader)));
            Assert.False(Manager.UpdateMaterial(Renderer(), null));
            Run(Manager.UpdateMaterialCo(request));
            // The coroutine has no return value, so its failure shows in request.error, which is
            // expected to be 2 here.
            Assert.Equal(2, request.error);
        }

        [Fact]
        public void ModifyColorTexture_SwapsOnlyTheColourTexture()
        {
            InitShaders();
            var card = CardBundle("card1", holoShader);
            // This second colour texture is named just after the bundle, next to the one
            // CardBundle named "card1" plus the property. The default settings pick this one, and
            // useHighResColor picks the other.
            var lowRes = new Texture2D(1, 1) { name = "card1" };
            card.Add(lowRes.name, lowRes);
            var request = new MaterialManager.MaterialUpdateRequest { meshRenderer = Renderer(), cardBundle = card };
            Manager.UpdateMaterial(request.meshRenderer, card);

            Run(Manager.ModifyColorTexture(request, new MaterialManager.ModifyMaterialSettings()));
            Assert.Same(lowRes, Property(request.meshRenderer, Color));
            // Only the colour changes; the etch from the full update stays.
            Assert.Same(card.LoadAsset<Texture2D>("card1" + Etch), Property(request.meshRenderer, Etch));

            Run(Manager.ModifyColorTexture(request, new MaterialManager.ModifyMaterialSettings { useHighResColor = true }));
            AssertDressed(request.meshRenderer, card, holoShader);
            Assert.Equal(0, request.error);
        }

        [Fact]
        public void ModifyColorTexture_SetsError1WhenTheTextureIsMissing()
        {
            InitShaders();
            var request = new MaterialManager.MaterialUpdateRequest { meshRenderer = Renderer(), cardBundle = CardBundle("card1", holoShader) };

            // CardBundle adds no texture named only after the bundle, so the default settings find
            // nothing and error 1 is expected.
            Run(Manager.ModifyColorTexture(request, new MaterialManager.ModifyMaterialSettings()));

            Assert.Equal(1, request.error);
        }

        [Fact]
        public void ApplyTextureWithNonHoloMaterialToRenderer_ShowsOnlyThatTexture()
        {
            InitShaders();
            var renderer = Renderer();
            // This texture is in no bundle; the call takes the texture object itself.
            var unloaded = new Texture2D(1, 1);
            Manager.UpdateMaterial(renderer, CardBundle("card1", holoShader));

            Manager.ApplyTextureWithNonHoloMaterialToRenderer(renderer, unloaded);

            // The holo card becomes NonFoil with only the colour set; the etch from the earlier
            // update is gone.
            Assert.Same(nonFoilShader, renderer.sharedMaterials[0].shader);
            Assert.Same(unloaded, Property(renderer, Color));
            Assert.Null(Property(renderer, Etch));
        }

        [Fact]
        public void Clear_MakesTheNextUpdateLoadTheManifestAgain()
        {
            InitShaders();
            var renderer = Renderer();
            Manager.UpdateMaterial(renderer, CardBundle("card1", holoShader));
            // This bundle has the same name as before but a different shader, so the resulting
            // shader tells whether the new manifest was read after Clear.
            var reloaded = CardBundle("card1", nonFoilShader);

            Manager.Clear();
            Manager.UpdateMaterial(renderer, reloaded);

            Assert.Same(nonFoilShader, renderer.sharedMaterials[0].shader);
        }
    }
}
