/*
 * Maps integer keys, used as list indexes, to shader names and shader asset names held in two
 * serialized parallel lists. It also maps a shader name back to its asset name. The two index
 * lookups report failure through their bool result while still placing a message in the out value.
 * The name lookup caches hits in a dictionary that is not serialized, so the cache starts empty on
 * each load. LANNOLIXShaderInfo is a serializable record of an id with a packed name and a
 * material string.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.CardShaders {
	[System.Serializable]
	public class LANNOLIXShaderKey : ScriptableObject {
		
		/// <summary>
		/// Parallel to _shaderAssetNames: entry i in each list belongs to the same shader.
		/// </summary>
		[SerializeField] private List<string> _shaderNames;
		[SerializeField] private List<string> _shaderAssetNames;
		
		/// <summary>
		/// Filled lazily by TryGetAssetFromShaderName. Misses are not cached, so an unknown name
		/// repeats the linear scan on every call.
		/// </summary>
		Dictionary<string,string> _shaderAssetsByShaderName = new Dictionary<string,string> ();


		/// <summary>
		/// On failure, value holds a readable message rather than null, so callers must check the
		/// result before using value. For example, key 5 with three entries gives "INVALID KEY
		/// (5)".
		/// </summary>
		public bool TryGetShaderAssetPath (int key,out string value) {
			value = null;
			bool success = false;
			if (_shaderNames != null) {
				if (key < _shaderAssetNames.Count && key >= 0) {
					value = _shaderAssetNames[key];
					success = true;
				}
				else {
					value = string.Format ("INVALID KEY ({0})",key);
				}
			}
			else {
				value = "ShaderKey Not Initialized";
			}
			return success;
		}

		public bool TryGetShaderName (int key,out string value) {
			value = null;
			bool success = false;
			if (_shaderNames != null) {
				if (key < _shaderNames.Count && key >= 0) {
					value = _shaderNames[key];
					success = true;
				}
				else {
					value = string.Format ("INVALID KEY ({0})",key);
				}
			}
			else {
				value = "ShaderKey Not Initialized";
			}
			return success;
		}

		/// <summary>
		/// Null or empty names fail without touching the cache. When a name appears twice, the
		/// first match in list order wins and is cached.
		/// </summary>
		public bool TryGetAssetFromShaderName (string key,out string value) {
			if (string.IsNullOrEmpty (key)) {				
				value = null;
				return false;
			}
			if (_shaderAssetsByShaderName.TryGetValue (key, out value)) {
				return true;
			}
			else {
				for (int i = 0; i < _shaderNames.Count; ++i) {
					if (_shaderNames[i] == key) {
						value = _shaderAssetNames[i];
						_shaderAssetsByShaderName[key] = value;
						return true;
					}
				}
			}
			value = null;
			return false;
		}
				
		/// <summary>
		/// Counts only _shaderNames, and returns zero when that list is absent.
		/// </summary>
		public int Count {
			get { return (_shaderNames != null) ? _shaderNames.Count : 0; }
		}
		
		/// <summary>
		/// Lists each index with its shader name between two dashed lines, under a header that
		/// gives the count.
		/// </summary>
		public string Report () {
			var builder = new StringBuilder ().AppendLine ("LANNOLIXShaderKey")
							.Append (" Count : ").AppendLine (Count.ToString ()).AppendLine ("-------------");
			for (int i = 0; i < Count; ++i) {
				builder.Append (i.ToString ()).Append ("\t").Append (" : ").AppendLine ( _shaderNames[i]);
			}
			builder.AppendLine ("-------------");
			return builder.ToString ();
		}

	}

	[System.Serializable]
	public struct LANNOLIXShaderInfo {
		public int id;
		public string packedName;
		public string mat;
	}
}
