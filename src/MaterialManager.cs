using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.CardShaders
{
    /// <summary>
    /// Singleton class MaterialManager manages mesh renderer and material pair which is assigned to the card.
    /// </summary>
    public class MaterialManager
    {
        /// <summary>
        /// Pool of reusable per-bundle manifest dictionaries. The capacity of 240 is twice the 120
        /// created up front, so recycled dictionaries can be added back without the list growing.
        /// </summary>
        private static List<Dictionary<string, LANNOLIXCardMaterialManifest>> _dictPool = new List<Dictionary<string, LANNOLIXCardMaterialManifest>>(240);
        private static readonly int typicalNumCardsInMatch = 120;
        /// <summary>
        /// Fills the pool once, before first use, with one dictionary per card of a typical match.
        /// </summary>
        static MaterialManager()
        {
            for (int i = 0; i < typicalNumCardsInMatch; i ++)
            {
                _dictPool.Add(new Dictionary<string, LANNOLIXCardMaterialManifest>());
            }
        }
        /// <summary>
        /// Takes the last pooled dictionary, or makes a new one when the pool is empty. It is
        /// cleared here rather than on recycle, so a recycled dictionary keeps its old manifests
        /// until it is handed out again.
        /// </summary>
        private static Dictionary<string, LANNOLIXCardMaterialManifest> GetDict()
        {
            Dictionary<string, LANNOLIXCardMaterialManifest> dict = null;
            if (_dictPool.Count == 0)
            {
                dict = new Dictionary<string, LANNOLIXCardMaterialManifest>();
            }
            else
            {
                dict = _dictPool[_dictPool.Count - 1];
                _dictPool.RemoveAt(_dictPool.Count - 1);
            }
            dict.Clear();
            return dict;
        }
        /// <summary>
        /// Returns a dictionary to the pool. Null is ignored, and a dictionary already pooled (same
        /// reference) is not added twice. The check is a linear scan over the pool.
        /// </summary>
        private static void RecycleDict(Dictionary<string, LANNOLIXCardMaterialManifest> value)
        {
            if (value != null)
            {
                foreach (Dictionary<string, LANNOLIXCardMaterialManifest> dict in _dictPool)
                {
                    if (dict == value)
                    {
                        return;
                    }
                }
                _dictPool.Add(value);
            }
        }

        private bool ForceEnableGPUInstancing = true;

        private static MaterialManager _instance = null;

        /// <summary>
        /// Returns shader instance.
        /// </summary>
        public static MaterialManager Instance
        {
            // Created lazily on first access. Every caller shares this one instance and its cached
            // materials and property block.
            get
            {
                if (_instance == null)
                {
                    _instance = new MaterialManager();
                }

                return _instance;
            }
        }

        // BEG - A set of currently well understood names for materials
        private const string unityUnlitTextureName = "Unlit/Texture";
        private const string defaultNonHoloShaderName = "Cards/Standard/Standard_NonFoil_J";
        /// <summary>
        /// A manifest naming one of these shaders is redirected to defaultNonHoloShaderName by
        /// SanitizeShaderName.
        /// </summary>
        private static readonly string[] unityStandardShaderNames = new string[] { unityUnlitTextureName, "Standard" };
        // END

        private MaterialPropertyBlock _materialPropertyBlock = new MaterialPropertyBlock();
        /// <summary>
        /// Keyed by shader name. A card whose manifest has no packed material reuses the material
        /// stored here for its shader, so cards with the same shader share one material.
        /// </summary>
        private Dictionary<string, Material> _materialsForShaders = new Dictionary<string, Material>();

        /// <summary>
        /// Keyed by bundle name, then by converted manifest name. Each inner dictionary comes from
        /// the pool and goes back to it in Clear.
        /// </summary>
        private Dictionary<string, Dictionary<string, LANNOLIXCardMaterialManifest>> _managedBundles = new Dictionary<string, Dictionary<string, LANNOLIXCardMaterialManifest>>();

        // BEG TEMP - Simple solution to make dealing with alt cards easier.
        private string[] manifestSuffixOptions = new string[] { "_alt", "_rh", "_td", "_rs", "_h", "_e", "_ph", "_op" };

        /// <summary>
        /// Fallback chain: the named manifest, then the first suffixed manifest in
        /// manifestSuffixOptions order, then a manifest built from a material named after the
        /// bundle, then one built from the bundle name alone. The last step always creates an
        /// instance, so this never returns null.
        /// </summary>
        private LANNOLIXCardMaterialManifest GetCardManifest(AssetBundle cardBundle, string manifestName)
        {
            LANNOLIXCardMaterialManifest cardManifest = null;
            if (cardBundle.Contains(manifestName))
            {
                cardManifest = cardBundle.LoadAsset<LANNOLIXCardMaterialManifest>(manifestName);
            }
            if (!cardManifest)
            {
                cardManifest = TEMP_FindFirstAvailableManifestInBundle(cardBundle);
            }
            if (!cardManifest)
            {
                string assets = "Assets...";
                foreach (string assetName in cardBundle.GetAllAssetNames())
                {
                    assets += "\n" + assetName;
                }
                Debug.LogWarning(assets);

                var material = cardBundle.LoadAsset<Material>(cardBundle.name);
                cardManifest = ScriptableObject.CreateInstance<LANNOLIXCardMaterialManifest>();
                if (material)
                {
                    cardManifest.SetValueFromMaterial(material, "Legacy", LANNOLIXCardMaterialManifest.Options.PackMaterial, 0);
                }
                else
                {
                    cardManifest.SetValuesManual(cardBundle.name);
                }
            }

            return cardManifest;
        }

        /// <summary>
        /// Only a PackMaterial manifest that references a material loads from the card bundle.
        /// Otherwise the material cached for the manifest's ShaderAsset is used. Returns null when
        /// neither applies.
        /// </summary>
        private Material GetLoadedCardMaterial(AssetBundle cardBundle, LANNOLIXCardMaterialManifest cardManifest)
        {
            Material material = null;
            if (cardManifest.options == LANNOLIXCardMaterialManifest.Options.PackMaterial && cardManifest.material)
            {
                material = cardBundle.LoadAsset<Material>(cardManifest.material.name);
            }

            if (!material && _materialsForShaders.TryGetValue(cardManifest.ShaderAsset, out var foundMaterial))
            {
                material = foundMaterial;
            }

            return material;
        }


        // Deals with obsolete Manifest name (not alt, rh etc).
        private static string ConvertManifestName(string optManifestName)
        {
            // Order matters because the checks are suffix matches. "ph" and "rh" must come before
            // "h", or a name like "x_ph" would map to "MaterialManifest_h". The plain
            // "MaterialManifest" matches none of these and is returned unchanged.
            if (optManifestName.EndsWith("alt")) { return "MaterialManifest_alt"; }
            if (optManifestName.EndsWith("ph")) { return "MaterialManifest_ph"; }
            if (optManifestName.EndsWith("op")) { return "MaterialManifest_op"; }
            if (optManifestName.EndsWith("td")) { return "MaterialManifest_td"; }
            if (optManifestName.EndsWith("rh")) { return "MaterialManifest_rh"; }
            if (optManifestName.EndsWith("_rs")) { return "MaterialManifest_rs"; }
            if (optManifestName.EndsWith("h")) { return "MaterialManifest_h"; }
            if (optManifestName.EndsWith("e")) { return "MaterialManifest_e"; }
            return optManifestName;
        }

        /// <summary>
        /// Exact, case-sensitive matches only. Any other name passes through unchanged.
        /// </summary>
        private string TEMP_CorrectBadMaterialNames(string possiblyBadMaterialName)
        {
            if (possiblyBadMaterialName.Equals("HoloFoil_SWSecret_J")) { return "HoloFoil_SwSecret_Amplify_J"; }
            if (possiblyBadMaterialName.Equals("HoloFoil_SWHolo_J")) { return "HoloFoil_SwHolo_Amplify_J"; }
            return possiblyBadMaterialName;
        }

        /// <summary>
        /// Returns the first manifest found in suffix order, so a bundle holding both "_alt" and
        /// "_rh" yields "_alt". Returns null if none exist.
        /// </summary>
        private LANNOLIXCardMaterialManifest TEMP_FindFirstAvailableManifestInBundle(AssetBundle cardBundle)
        {
            foreach (string suffix in manifestSuffixOptions)
            {
                string manifestName = "MaterialManifest" + suffix;
                if (cardBundle.Contains(manifestName))
                {
                    return cardBundle.LoadAsset<LANNOLIXCardMaterialManifest>(manifestName);
                }
            }
            return null;
        }

        /// <summary>
        /// Configures the mesh renderer with the appropriate options for rendering the card (i.e. the shader,
        /// color and etch maps, and shader uniform param values).
        /// </summary>
        /// <param name="meshRenderer">
        /// The mesh renderer instance on TcgCardDisplay GameObject.
        /// </param>
        /// <param name="cardBundle">
        /// The loaded card asset bundle, which must include the color texture (if used), etch texture (if used),
        /// shader mesh, shader asset, material asset (if used), and *_Manifest* file.
        /// </param>
        /// <param name="optManifestName">
        /// The name of the *_Manifest* asset within the card bundle(i.e. '*_Manifest*').
        /// </param>
        /// <param name="setMaterialProperties">
        /// Optional method delegate allowing you to override the MaterialPropertyBlock values after manifest has
        /// been processed.
        /// </param>
        /// <returns>
        /// Returns TRUE when configuration completes successfully, FALSE otherwise.
        /// </returns>
        public bool UpdateMaterial(
            MeshRenderer meshRenderer,
            AssetBundle cardBundle,
            string optManifestName = "MaterialManifest",
            SetMaterialPropertyBlock setMaterialProperties = null)
        {
            if (!meshRenderer || !cardBundle)
            {
                Debug.LogError("meshRenderer or cardBundle provided to UpdateMaterial is null.");
                return false;
            }

            // Cached per bundle and manifest name, so repeated cards from the same bundle load
            // their manifest only once.
            LANNOLIXCardMaterialManifest cardManifest = GetManagedManifest(optManifestName, cardBundle);

            if (!cardManifest)
            {
                Debug.LogError($"Cannot Find a Manifest in the card bundle {cardBundle} with the key {optManifestName}");
                return false;
            }

            var material = GetLoadedCardMaterial(cardBundle, cardManifest);
            // Sanitizing happens before the lookup, so "Standard" and "Unlit/Texture" never reach
            // the error branch below.
            var sanitizedShaderName = SanitizeShaderName(cardManifest.ShaderAsset);

            // Not Found. Fallback needed.
            if (ShaderManager.Instance.TryGetShader(sanitizedShaderName, out var shader))
            {
                if (!material)
                {
                    var matName = TEMP_CorrectBadMaterialNames(cardManifest.MaterialAssetName);
                    // The fallback material is loaded from the shared shaders bundle, not the card
                    // bundle. If no material has that name, a new one is made from the shader.
                    material = ShaderManager.Instance.assetBundle.LoadAsset<Material>(matName) ?? new Material(shader);
                }

                // Stored so later cards using this shader get the same material from
                // GetLoadedCardMaterial.
                _materialsForShaders[cardManifest.ShaderAsset] = material;
            }
            else
            {
                Debug.LogError($"Unexpected shader name '{cardManifest.ShaderAsset}' assigned to ShaderAsset, which couldn't be found in ShaderManager and wasn't handled by SanitizeShaderName. Shader will fall back to using NonHolo_J.");
                // Throws if the default non-holo shader is also unavailable.
                material = GetOrCreateNonHoloMaterial();
            }

            if (material && shader)
            {
                material.shader = shader;
            }

            // Configure and apply the MaterialPropertyBlock.
            PrepareMaterialPropertyBlock(meshRenderer, cardManifest, cardBundle);
            // The property block is filled before the material is applied, and SetPropertyBlock
            // runs last, so the renderer gets the finished block.
            ApplyMaterialToMeshRenderer(material, meshRenderer);


            // Apply custom MaterialPropertyBlock method delegate, if provided.
            if (setMaterialProperties != null)
            {
                // Runs after the manifest values are set, so values written by the delegate take
                // precedence.
                setMaterialProperties(ref _materialPropertyBlock);
            }

            meshRenderer.SetPropertyBlock(_materialPropertyBlock);

            return true;
        }

        /// <summary>
        /// Sets the shader uniform parameter values for a card, according to the specified card bundle's
        /// MaterialManifest.
        /// </summary>
        /// <param name="meshRenderer">
        /// The mesh renderer instance on TcgCardDisplay GameObject.
        /// </param>
        /// <param name="cardManifest">
        /// The card MaterialManifest.
        /// </param>
        /// <param name="cardBundle">
        /// The loaded card asset bundle, which must include the color texture (if used), etch texture (if used),
        /// shader mesh, shader asset, material asset (if used), and *_Manifest* file.
        /// </param>
        /// <returns>
        /// Returns TRUE when configuration completes successfully, FALSE otherwise.
        /// </returns>
        private bool PrepareMaterialPropertyBlock(
            MeshRenderer meshRenderer,
            LANNOLIXCardMaterialManifest cardManifest,
            AssetBundle cardBundle)
        {
            bool success = false;
            // The block is shared by every card. Clearing it keeps textures from the previous card
            // from carrying over.
            _materialPropertyBlock.Clear();

            // Unknown versions are logged but still handled with the version 0 layout. The result
            // is therefore always true.
            switch (cardManifest.Version)
            {
                case 0:
                    success = DefaultPreparation(cardManifest, cardBundle);
                    break;
                default:
                    Debug.LogWarning($"{cardBundle.name} Is an unknown version according to its manifest (Version {cardManifest.Version})");
                    success = DefaultPreparation(cardManifest, cardBundle);
                    break;
            }

            return success;
        }

        /// <summary>
        /// This method will use the default settings to prepare a matierial property block based on a passed in manifest.
        /// </summary>
        private bool DefaultPreparation(LANNOLIXCardMaterialManifest cardManifest, AssetBundle cardBundle)
        {
            Texture2D texture;
            // Set color map, but only if non-empty.
            if (!string.IsNullOrEmpty(cardManifest.ColorTexture))
            {
                texture = cardBundle.LoadAsset<Texture2D>(cardManifest.ColorTexture);
                _materialPropertyBlock.SetTexture(LANNOLIXCardMaterialManifest.ColorTextureID, texture);
            }
            else
            {
                // With no ColorTexture named, a texture named after the bundle is tried, and it is
                // set only if found.
                texture = cardBundle.LoadAsset<Texture2D>(cardBundle.name);
                if (texture != null)
                {
                    _materialPropertyBlock.SetTexture(LANNOLIXCardMaterialManifest.ColorTextureID, texture);
                }
            }

            // Set etch map, but only if name field is non-empty.
            if (!string.IsNullOrEmpty(cardManifest.EtchTexture))
            {
                texture = cardBundle.LoadAsset<Texture2D>(cardManifest.EtchTexture);
                _materialPropertyBlock.SetTexture(LANNOLIXCardMaterialManifest.EtchTextureID, texture);
            }

            // Set whiteplate texture, but only if the name field is non-empty.
            if (!string.IsNullOrEmpty(cardManifest.WhitePlateTexture))
            {
                texture = cardBundle.LoadAsset<Texture2D>(cardManifest.WhitePlateTexture);
                _materialPropertyBlock.SetTexture(LANNOLIXCardMaterialManifest.WhiteplateTextureID, texture);
            }
            return true;
        }

        /// <summary>
        /// Configures the mesh renderer with the appropriate options for rendering the card (i.e. the shader,
        /// color and etch maps, and shader uniform param values).
        /// </summary>
        /// <param name="materialUpdateRequest">
        /// A MaterialUpdateRequest the result of which is the assignment to the passed forward MeshRenderer of
        /// a material and property block based on the card manifest.
        /// </param>
        ///
        /// <returns>
        /// Returns Enumerator of Coroutine.
        /// </returns>
        public IEnumerator UpdateMaterialCo(MaterialUpdateRequest materialUpdateRequest)
        {
            // Error codes on the request: 2 means a renderer or bundle is missing, 1 means no
            // manifest was found.
            if (!materialUpdateRequest.meshRenderer || !materialUpdateRequest.cardBundle)
            {
                Debug.LogError("meshRenderer or cardBundle provided to UpdateMaterialCo");
                materialUpdateRequest.error = 2;
                yield break;
            }

            // Get Manifest for instance
            var cardManifest = GetManagedManifest(materialUpdateRequest.optManifestName, materialUpdateRequest.cardBundle);

            if (!cardManifest)
            {
                Debug.LogError("Cannot Find A Manifest in the card bundle " + materialUpdateRequest.cardBundle.name + " with the key " + materialUpdateRequest.optManifestName);
                materialUpdateRequest.error = 1;
                yield break;
            }
           
            // Find Material
            var material = GetLoadedCardMaterial(materialUpdateRequest.cardBundle, cardManifest);
            var sanitizedShaderName = SanitizeShaderName(cardManifest.ShaderAsset);

            // Not Found. Fallback needed.
            if (ShaderManager.Instance.TryGetShader(sanitizedShaderName, out var shader))
            {
                if (!material)
                {
                    // Some of our material names were not 100% the same as the root bundle name.
                    // This method allows us to correct them. At the time of this writing there were only 2.
                    var matName = TEMP_CorrectBadMaterialNames(cardManifest.MaterialAssetName);
                    // Asynchronous load from the shaders bundle. The coroutine resumes once the
                    // request completes.
                    AssetBundleRequest request = ShaderManager.Instance.assetBundle.LoadAssetAsync<Material>(matName);
                    yield return request;

                    material = (request.asset as Material) ?? new Material(shader);
                }

                _materialsForShaders[cardManifest.ShaderAsset] = material;
            }
            else
            {
                Debug.LogError($"Unexpected shader name '{cardManifest.ShaderAsset}' assigned to ShaderAsset, which couldn't be found in ShaderManager and wasn't handled by SanitizeShaderName. Shader will fall back to using NonHolo_J.");
                material = GetOrCreateNonHoloMaterial();
            }

            if (material && shader)
            {
                material.shader = shader;
            }
            
            // Configure and apply the MaterialPropertyBlock.
            yield return PrepareMaterialPropertyBlockCo(materialUpdateRequest, cardManifest);
            // PrepareMaterialPropertyBlockCo has already been awaited, so all textures are loaded
            // before the material and block are applied.
            ApplyMaterialToMeshRenderer(material, materialUpdateRequest.meshRenderer);


            // Apply custom MaterialPropertyBlock method delegate, if provided.
            if (materialUpdateRequest.setMaterialProperties != null)
            {
                materialUpdateRequest.setMaterialProperties(ref _materialPropertyBlock);
            }

            materialUpdateRequest.meshRenderer.SetPropertyBlock(_materialPropertyBlock);
        }

        /// <summary>
        /// Gets A Managed Manifest from the Material Manager.  If that manifest does not yet exist, it will load
        /// A card manifest from the passed in card bundle and add it to the Material Manager as a managed manifest.
        /// </summary>
        /// <param name="manifestName">
        /// Key name for the manifest in the mat manifests dictionary.
        /// </param>
        ///
        /// <returns>
        /// Returns the managed manifest.
        /// </returns>
        private LANNOLIXCardMaterialManifest GetManagedManifest(string manifestName, AssetBundle cardBundle)
        {
            if (!_managedBundles.TryGetValue(cardBundle.name, out var manifestsForBundle))
            {
                manifestsForBundle = GetDict();
                _managedBundles[cardBundle.name] = manifestsForBundle;
            }

            // Converted after the bundle entry exists, so "x_alt" and "MaterialManifest_alt" share
            // one cache slot.
            manifestName = ConvertManifestName(manifestName);

            // A null entry is treated as missing and reloaded.
            if (!manifestsForBundle.TryGetValue(manifestName, out var manifest) || manifest == null)
            {
                manifest = GetCardManifest(cardBundle, manifestName);
                manifestsForBundle[manifestName] = manifest;
            }

            return manifest;
        }

        /// <summary>
        /// Applies shared material properties and enables GPU instancing
        /// </summary>
        /// <param name="material">
        /// Material to apply into the MeshRenderer
        /// </param>
        /// <param name="meshRenderer">
        /// MeshRenderer that will receive the material and any modifications
        /// </param>
        private void ApplyMaterialToMeshRenderer(Material material, MeshRenderer meshRenderer)
        {
            // This is set on a shared material, so it affects every renderer using it.
            material.enableInstancing = ForceEnableGPUInstancing;

            // The sharedMaterials array is changed and then assigned back, because editing it
            // alone does not update the renderer. The renderer needs at least one material slot.
            Material[] materials = meshRenderer.sharedMaterials;
            // With three or more slots the card material goes into slot 1 and the other slots are
            // kept. Otherwise it replaces slot 0.
            if (materials.Length >= 3)
            {
                materials[2] = materials[2]; // not required, but left for clarity
                materials[1] = material;
                materials[0] = materials[0]; // not required, but left for clarity
            }
            else
            {
                materials[0] = material;
            }
            meshRenderer.sharedMaterials = materials;
        }

        /// <summary>
        /// Sets the shader uniform parameter values for a card, according to the card manifest.
        /// NOTE: this coroutine carries out the same functionality as PrepareMaterialPropertyBlock, but asynchronously.
        /// </summary>
        /// <param name="materialUpdateRequest">
        /// The request holding the loaded card asset bundle, which must include the color texture (if used),
        /// etch texture (if used), shader mesh, shader asset, material asset (if used), and *_Manifest* file.
        /// </param>
        /// <param name="cardManifest">
        /// The card manifest
        /// </param>
        ///
        /// <returns>
        /// Returns Enumerator of Coroutine.
        /// </returns>
        private IEnumerator PrepareMaterialPropertyBlockCo(
            MaterialUpdateRequest materialUpdateRequest,
            LANNOLIXCardMaterialManifest cardManifest)
        {
            // Unknown versions also fall back to the default layout.
            switch (cardManifest.Version)
            {
                case 0: // V-Oldest
                    yield return DefaultPreparationCo(materialUpdateRequest, cardManifest);
                    break;
                default:
                    Debug.LogWarning($"{materialUpdateRequest.cardBundle.name} Is an unknown version according to its manifest (Version {cardManifest.Version})");
                    yield return DefaultPreparationCo(materialUpdateRequest, cardManifest);
                    break;
            }
        }

        /// <summary>
        /// This method will use the default settings to prepare a matierial property block based on a passed in manifest.
        /// </summary>
        private IEnumerator DefaultPreparationCo(MaterialUpdateRequest materialUpdateRequest, LANNOLIXCardMaterialManifest cardManifest)
        {
            // All loads finish before any texture is written. A texture that fails to load is
            // skipped, not set to null. The shared block is cleared only after the loads, so
            // another card updated meanwhile leaves none of its textures in it.
            Texture2D colorTexture = null;
            if (!string.IsNullOrEmpty(cardManifest.ColorTexture))
            {
                AssetBundleRequest request = materialUpdateRequest.cardBundle.LoadAssetAsync<Texture2D>(cardManifest.ColorTexture);
                yield return request;
                if (request.asset != null)
                {
                    colorTexture = request.asset as Texture2D;
                }
            }
            else
            {
                AssetBundleRequest request = materialUpdateRequest.cardBundle.LoadAssetAsync<Texture2D>(materialUpdateRequest.cardBundle.name);
                yield return request;
                if (request.asset != null)
                {
                    colorTexture = request.asset as Texture2D;
                }
            }

            Texture2D etchTexture = null;
            if (!string.IsNullOrEmpty(cardManifest.EtchTexture))
            {
                AssetBundleRequest request = materialUpdateRequest.cardBundle.LoadAssetAsync<Texture2D>(cardManifest.EtchTexture);
                yield return request;
                if (request.asset != null)
                {
                    etchTexture = request.asset as Texture2D;
                }
            }


            Texture2D wpTexture = null;
            if (!string.IsNullOrEmpty(cardManifest.WhitePlateTexture))
            {
                AssetBundleRequest request = materialUpdateRequest.cardBundle.LoadAssetAsync<Texture2D>(cardManifest.WhitePlateTexture);
                yield return request;
                if (request.asset != null)
                {
                    wpTexture = request.asset as Texture2D;
                }
            }

            _materialPropertyBlock.Clear();
            if (colorTexture != null)
            {
                _materialPropertyBlock.SetTexture(LANNOLIXCardMaterialManifest.ColorTextureID, colorTexture);
            }

            if (etchTexture != null)
            {
                _materialPropertyBlock.SetTexture(LANNOLIXCardMaterialManifest.EtchTextureID, etchTexture);
            }

            if (wpTexture != null)
            {
                _materialPropertyBlock.SetTexture(LANNOLIXCardMaterialManifest.WhiteplateTextureID, wpTexture);
            }
        }

        /// <summary>
        /// Modifies Color Texture on Card.
        /// </summary>
        /// <param name="materialUpdateRequest">
        /// A MaterialUpdateRequest used to obtain the MeshRenderer whose Color Texture material propert blocked texture wlll be modified by this method.
        /// </param>
        ///
        public IEnumerator ModifyColorTexture(MaterialUpdateRequest materialUpdateRequest, ModifyMaterialSettings modifyMaterialSettings)
        {

            Texture2D colorTexture2D = null;

            // Low-res uses the texture named after the bundle. High-res uses the ColorTexture of
            // the bundle's "MaterialManifest" entry.
            if (!modifyMaterialSettings.useHighResColor)
            {
                // Default color Texture (CardId.Png)
                string textureKey = materialUpdateRequest.cardBundle.name ?? "";
                AssetBundleRequest request = materialUpdateRequest.cardBundle.LoadAssetAsync<Texture2D>(textureKey);
                yield return request;
                if (request.asset != null)
                {
                    colorTexture2D = request.asset as Texture2D;
                }
            }
            // Application primarily needs high res color textures.
            else if (modifyMaterialSettings.useHighResColor)
            {
                // Get Default Manifest for instance
                if (!_managedBundles.TryGetValue(materialUpdateRequest.cardBundle.name, out var manifestsForBundle))
                {
                    manifestsForBundle = GetDict();
                    _managedBundles[materialUpdateRequest.cardBundle.name] = manifestsForBundle;
                }

                // "MaterialManifest" is left unchanged by ConvertManifestName, so this shares its
                // cache entry with GetManagedManifest.
                if (!manifestsForBundle.TryGetValue("MaterialManifest", out var manifest) || manifest == null)
                {
                    manifest = GetCardManifest(materialUpdateRequest.cardBundle, "MaterialManifest");
                    manifestsForBundle["MaterialManifest"] = manifest;
                }

                if (!manifest)
                {
                    Debug.LogError("Cannot Find A Manifest in the card bundle " + materialUpdateRequest.cardBundle.name + " with the key " + materialUpdateRequest.optManifestName);
                    // Error 1 covers both a missing manifest and, below, a missing texture.
                    materialUpdateRequest.error = 1;
                    yield break;
                }

                AssetBundleRequest request = materialUpdateRequest.cardBundle.LoadAssetAsync<Texture2D>(manifest.ColorTexture);
                yield return request;
                if (request.asset != null)
                {
                    colorTexture2D = request.asset as Texture2D;
                }
            }

            if (colorTexture2D == null)
            {
                Debug.LogError("Cannot Find card texture for " + materialUpdateRequest.cardBundle.name);
                materialUpdateRequest.error = 1;
                yield break;
            }

            // Changes only the color texture and leaves the renderer's material untouched.
            ModifyColorTextureOfExistingPropertyBlock(materialUpdateRequest.meshRenderer, colorTexture2D);
        }

        private void ModifyColorTextureOfExistingPropertyBlock(MeshRenderer meshRenderer, Texture2D colorTexture2D)
        {
            // Reads the renderer's current values into the shared block, replacing its contents,
            // so the etch and whiteplate textures survive.
            meshRenderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetTexture(LANNOLIXCardMaterialManifest.ColorTextureID, colorTexture2D);
            meshRenderer.SetPropertyBlock(_materialPropertyBlock);
        }

        /// <summary>
        /// Only the names in unityStandardShaderNames are replaced. Matching is exact and
        /// case-sensitive.
        /// </summary>
        private string SanitizeShaderName(string shaderName)
        {
            if (ShouldShaderNameBeReplacedWithNonHolo(shaderName))
            {
                Debug.LogWarning($"Obsolete shader named '{shaderName}' found! Will be replaced with '{defaultNonHoloShaderName}'");
                return defaultNonHoloShaderName;
            }
            return shaderName;
        }

        private bool ShouldShaderNameBeReplacedWithNonHolo(string shaderName)
        {
            return IsShaderAnExpectedUnityStandardShader(shaderName);
        }

        private static bool IsShaderAnExpectedUnityStandardShader(string shaderName)
        {
            for (int i = 0; i < unityStandardShaderNames.Length; i++)
            {
                if (shaderName.Equals(unityStandardShaderNames[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Created once and cached under the default shader name. Every fallback card shares this
        /// material.
        /// </summary>
        private Material GetOrCreateNonHoloMaterial()
        {
            if (!_materialsForShaders.ContainsKey(defaultNonHoloShaderName))
            {
                if (!ShaderManager.Instance.TryGetShader(defaultNonHoloShaderName, out var nonHoloShader))
                {
                    throw new System.Exception($"NonHolo material {defaultNonHoloShaderName} not found by ShaderManager, which is required by MaterialManager as a default.");
                }

                _materialsForShaders[defaultNonHoloShaderName] = new Material(nonHoloShader);
            }

            return _materialsForShaders[defaultNonHoloShaderName];
        }


        public void ApplyTextureWithNonHoloMaterialToRenderer(MeshRenderer meshRenderer, Texture2D unloadedIndicatorTexture)
        {
            // Cleared first so the renderer receives only the indicator texture.
            _materialPropertyBlock.Clear();
            _materialPropertyBlock.SetTexture(LANNOLIXCardMaterialManifest.ColorTextureID, unloadedIndicatorTexture);
            var material = GetOrCreateNonHoloMaterial();
            ApplyMaterialToMeshRenderer(material, meshRenderer);
            meshRenderer.SetPropertyBlock(_materialPropertyBlock);
        }

        /// <summary>
        /// Clears auto created instances of material manifests.  Material Manifests * Loaded* from an asset bundle
        /// will not be cleared.
        /// </summary>
        ///
        public void Clear()
        {
            // Dictionaries go back to the pool. The cached materials are only dropped here, not
            // destroyed.
            foreach (var kvp in _managedBundles)
            {
                RecycleDict(kvp.Value);
            }
            _managedBundles.Clear();
            _materialsForShaders.Clear();
        }

        public delegate void SetMaterialPropertyBlock(ref MaterialPropertyBlock materialPropertyBlock);
        public class ModifyMaterialSettings
        {
            public bool useHighResColor;
        }
        public class MaterialUpdateRequest
        {
            public MeshRenderer meshRenderer;
            public AssetBundle cardBundle;
            public string optManifestName = "MaterialManifest";
            public SetMaterialPropertyBlock setMaterialProperties;
            /// <summary>
            /// 0 on success, 1 when no manifest or texture was found, 2 when meshRenderer or
            /// cardBundle is missing.
            /// </summary>
            public int error;
        }
    }
}
