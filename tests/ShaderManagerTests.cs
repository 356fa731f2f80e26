/*
 * Checks shader manager initialization, lookup and unloading, and the shader key's mapping between
 * indexes, shader names and asset names. Keys come from Cards.Key, which takes its arguments in
 * pairs of shader name and asset name. The manager is one shared instance, so every test that uses
 * it sets FallbackToShaderFind first, either directly or through InitShaders.
 */
using UnityEngine;
using Xunit;
using static LANNOLIX.CardShaders.Tests.Cards;

namespace LANNOLIX.CardShaders.Tests
{
    public class ShaderManagerTests
    {
        private static ShaderManager Manager { get { return ShaderManager.Instance; } }

        [Fact]
        public void Initialize_LoadsKeyAndPreloadsEveryShader()
        {
            // A shader of the same name outside the bundle, which Shader.Find would give.
            new Shader { name = "Cards/Preload_J" };
            // This shader has the same name as the one above, but only this one goes in the
            // bundle, so Assert.Same can tell which path supplied the result.
            var bundled = new Shader { name = "Cards/Preload_J" };
            var key = Key("Cards/Preload_J", "preload_j");
            var bundle = new AssetBundle("shaders", key);
            bundle.Add("preload_j", bundled);
            Manager.FallbackToShaderFind = false;

            Assert.True(Manager.Initialize(bundle, out int code));

            Assert.Equal((int)ErrorCodes.ErrorCode.Success, code);
            Assert.True(Manager.IsInitialized);
            Assert.Same(bundle, Manager.assetBundle);
            Assert.Same(key, Manager.shaderKey);
            // Preloaded, so the cached bundle shader wins over Shader.Find.
            Manager.FallbackToShaderFind = true;
            Assert.True(Manager.TryGetShader("Cards/Preload_J", out var shader));
            Assert.Same(bundled, shader);
        }

        [Fact]
        public void Initialize_ReportsMissingBundleOrKey_AndUnloadsThePreviousBundle()
        {
            InitShaders();
            var first = Manager.assetBundle;

            // The bundle holds an asset named like the key, but it is a Texture2D, so
            // MissingKeyObject is expected.
            Assert.False(Manager.Initialize(new AssetBundle("nokey", new Texture2D(1, 1) { name = "tpcishaderkey" }), out int code));
            Assert.Equal((int)ErrorCodes.ErrorCode.MissingKeyObject, code);
            // The failed call still unloads the bundle from InitShaders together with its assets,
            // which Object's bool conversion now reports as false.
            Assert.False(first);
            Assert.False(nonFoilShader);
            Assert.False(Manager.IsInitialized);

            // With a null bundle, MissingBundle is expected and the key is cleared.
            Assert.False(Manager.Initialize(null, out code));
            Assert.Equal((int)ErrorCodes.ErrorCode.MissingBundle, code);
            Assert.Null(Manager.shaderKey);
            Assert.False(Manager.IsInitialized);
        }

        [Fact]
        public void TryGetShader_LoadsFromBundleUnderTheKeysAssetName()
        {
            InitShaders();

            Assert.True(Manager.TryGetShader(Holo, out var shader));
            Assert.Same(holoShader, shader);
        }

        [Fact]
        public void TryGetShader_FallsBackToShaderFind_OrFailsForUnknownNames()
        {
            var found = new Shader { name = "Cards/Found_J" };
            Manager.FallbackToShaderFind = true;
            // The key maps the name to an asset the bundle lacks, so the shader can only come from
            // Shader.Find; the Initialize result is ignored.
            Manager.Initialize(new AssetBundle("shaders", Key("Cards/Found_J", "not_in_bundle")), out _);

            Assert.True(Manager.TryGetShader("Cards/Found_J", out var shader));
            Assert.Same(found, shader);
            // An unknown name fails and leaves the out shader null.
            Assert.False(Manager.TryGetShader("Cards/NotInKey_J", out shader));
            Assert.Null(shader);
            // This is reset so that later tests on the shared manager start without the fallback.
            Manager.FallbackToShaderFind = false;
        }

        [Fact]
        public void UnloadShaders_UnloadsBundleAndLeavesManagerUninitialized()
        {
            InitShaders();
            var bundle = Manager.assetBundle;

            Manager.UnloadShaders();

            // The bundle and a shader loaded from it both test false, so the unload took the
            // loaded objects too.
            Assert.False(bundle);
            Assert.False(holoShader);
            Assert.False(Manager.IsInitialized);
            // Even though it was preloaded, the holo shader can no longer be had after the unload.
            Assert.False(Manager.TryGetShader(Holo, out _));
        }

        [Fact]
        public void ShaderKey_MapsIndexesAndNames()
        {
            var key = Key(NonFoil, "standard_nonfoil_j", Holo, "holofoil_j");

            // The pairs give index 0 as NonFoil with "standard_nonfoil_j" and index 1 as Holo with
            // "holofoil_j".
            Assert.Equal(2, key.Count);
            Assert.True(key.TryGetShaderName(1, out var name));
            Assert.Equal(Holo, name);
            Assert.True(key.TryGetShaderAssetPath(0, out var asset));
            Assert.Equal("standard_nonfoil_j", asset);
            Assert.True(key.TryGetAssetFromShaderName(Holo, out asset));
            Assert.Equal("holofoil_j", asset);
            // The report lists each entry as its index, a tab, " : " and the shader name.
            Assert.Contains("1\t : " + Holo, key.Report());
        }

        [Fact]
        public void ShaderKey_FailsWithReadableTexts()
        {
            var key = Key(NonFoil, "standard_nonfoil_j");
            // Index 1 is past the end of this one-entry key; the out text names the bad index
            // instead of being null.
            Assert.False(key.TryGetShaderName(1, out var value));
            Assert.Equal("INVALID KEY (1)", value);
            Assert.False(key.TryGetShaderAssetPath(-1, out value));
            Assert.Equal("INVALID KEY (-1)", value);
            // An unknown shader name gives null rather than an error text.
            Assert.False(key.TryGetAssetFromShaderName(Holo, out value));
            Assert.Null(value);

            // This key's lists were never set through Key, so lookups report that it is not
            // initialized and Count is 0.
            var empty = ScriptableObject.CreateInstance<LANNOLIXShaderKey>();
            Assert.False(empty.TryGetShaderName(0, out value));
            Assert.Equal("ShaderKey Not Initialized", value);
            Assert.False(empty.TryGetShaderAssetPath(0, out value));
            Assert.Equal("ShaderKey Not Initialized", value);
            Assert.Equal(0, empty.Count);
        }
    }
}
