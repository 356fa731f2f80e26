/*
 * Loads card shaders from one asset bundle through a key asset that maps shader names to asset
 * names, and caches each resolved shader by name. Initialize must run first. It replaces and
 * unloads any previous bundle, then preloads each shader name the key yields through TryGetShader.
 * TryGetShader returns cached entries, and otherwise loads the shader by the key's asset name or,
 * when FallbackToShaderFind is set, through Shader.Find. One lazily created instance is shared by
 * all callers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.CardShaders
{
    public class ShaderManager
    {
        public static ShaderManager Instance
        {
            get
            {
                if(_shaderManager == null)
                {
                    _shaderManager = new ShaderManager();
                }

                return _shaderManager;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                return _shadersBundle;
            }
        }

        public LANNOLIXShaderKey shaderKey
        {
            get
            {
                return _shaderKey;
            }
        }

        public bool FallbackToShaderFind
        {
            get
            {
                return _fallbackToShaderFind;
            }

            set
            {
                _fallbackToShaderFind = value;
            }
        }

        public bool Initialize(AssetBundle shadersBundle, out int resultCode)
        {
            if(_shadersBundle)
            {
                // Unload(true) also destroys objects already loaded from the old bundle, so the
                // cache is cleared along with it to stop handing out destroyed shaders.
                _shadersBundle.Unload(true);
                _shadersForKeyNames.Clear();
            }

            _shadersBundle = shadersBundle;

            if(!_shadersBundle)
            {
                _shaderKey = null;
                resultCode = (int)ErrorCodes.ErrorCode.MissingBundle;
                return false;
            }

            // If this key asset is missing, the new bundle stays assigned but IsInitialized
            // reports false.
            _shaderKey = _shadersBundle.LoadAsset<LANNOLIXShaderKey>("tpcishaderkey");

            if (!_shaderKey)
            {
                resultCode = (int)ErrorCodes.ErrorCode.MissingKeyObject;
                return false;
            }

            int numberOfShaders = _shaderKey.Count;
            for (int i = 0; i < numberOfShaders; i++)
            {
                if (_shaderKey.TryGetShaderName(i, out var shaderName))
                {
                    // A preload failure is only logged, and Initialize still reports Success.
                    if(!TryGetShader(shaderName, out _))
                    {
                        Debug.LogError("Failed To pre load Shader :  " + shaderName);
                    }
                }
            }

            resultCode = (int)ErrorCodes.ErrorCode.Success;
            return true;
        }

        public bool IsInitialized
        {
            get
            {
                return _shadersBundle && _shaderKey;
            }
        }

        public bool TryGetShader(string key, out Shader value)
        {
            value = null;

            // Until both the bundle and the key are set, every lookup fails and logs a warning.
            if (_shadersBundle && _shaderKey)
            {
                // Shader is already in Dictionary
                if (_shadersForKeyNames.TryGetValue(key, out var shader))
                {
                    value = shader;
                }
                // Load it from bundle, if possible
                else if (_shaderKey.TryGetAssetFromShaderName(key, out var shaderAsset))
                {
                    // The fallback applies only to names the key asset knows, so Shader.Find is
                    // never tried for unknown names.
                    if (FallbackToShaderFind)
                    {
                        value = Shader.Find(key);
                    }
                    else
                    {
                        value = _shadersBundle.LoadAsset<Shader>(shaderAsset);
                    }

                    // A null result is cached too, so later lookups of that key fail from the
                    // cache without retrying the load.
                    _shadersForKeyNames[key] = value;
                }
            }

            if(!value)
            {
                Debug.LogWarning("No shader for key : " + key);
            }

            return value != null;
        }

        public void UnloadShaders()
        {
            _shadersForKeyNames.Clear();
            _shadersBundle.Unload(true);
            _shaderKey = null;
            _shadersBundle = null;
        }

        //----------------------- Private ----------------------------

        private static ShaderManager _shaderManager = null;
        private Dictionary<string, Shader> _shadersForKeyNames = new Dictionary<string, Shader>();
        private AssetBundle _shadersBundle;
        private LANNOLIXShaderKey _shaderKey;
        private bool _fallbackToShaderFind;
    }
}
