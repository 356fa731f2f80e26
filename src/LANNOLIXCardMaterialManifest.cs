/*
 * Stores, as a Unity asset, where a card material's parts come from: its shader name, the texture
 * names in three card texture slots, the path of its .mat file, and whether the material itself is
 * kept for bundle packing. SetValueFromMaterial fills these fields from a live material.
 * SetValuesManual sets only the color texture and a fixed shader. Read-only properties expose the
 * stored values, and the label attributes carry display text for the serialized fields.
 */
using System;
using UnityEngine;

namespace LANNOLIX.CardShaders {
	[Serializable]
	public class LANNOLIXCardMaterialManifest : ScriptableObject {
		[Serializable]
		public enum Options {
			PackTexturesOnly = 0,
			PackMaterial = 1
		}

		/// <summary>
		/// Carries a display label for a serialized field; the string is stored exactly as given.
		/// </summary>
		public class LabelAttr : PropertyAttribute {
			public string label;
			public LabelAttr (string l) { this.label = l; }
		}

		/// <summary>
		/// A distinct subtype of LabelAttr, used on the version field; it adds no data of its own.
		/// </summary>
		public class ROLabelAttr : LabelAttr {
			public ROLabelAttr (string l) : base (l) {}
		}

		/// <summary>
		/// Stored as the version whenever SetValueFromMaterial is given a negative version,
		/// including the default of -1.
		/// </summary>
		static readonly int CODE_VERSION = 0;

		public static readonly string ColorTextureID = "_CardColorDiffuse";
		public static readonly string EtchTextureID = "_CardEtch";
		public static readonly string WhiteplateTextureID = "_CardWhitePlateMask";

		[SerializeField,ROLabelAttr("Version")]
		private int _v;

		[SerializeField,LabelAttr("Source Material")]
		private Material _m;

		[SerializeField,LabelAttr("Color Texture")]
		private string _c;

		[SerializeField,LabelAttr("Etch Texture")]
		private string _e;

		[SerializeField,LabelAttr("Whiteplate Texture")]
		private string _w;

		[SerializeField,LabelAttr("Shader Name")]
		private string _s;

		[SerializeField,LabelAttr("Material Path")]
		private string _p;

		[SerializeField,LabelAttr("Material Filename")]
		private string _f;

		[SerializeField,LabelAttr("Bundle Packing Options")]
		private Options _options;

		public Options options { get { return _options; }}
		public string ShaderAsset { get { return _s; } }
		public string MaterialAssetName { get { return _f; } }
		public string ColorTexture { get { return _c; } }
		public string EtchTexture { get { return _e; } }
		public string WhitePlateTexture { get { return _w; } }
		public int Version { get { return _v; } }
		public Material material { get { return _m; } }

		/// <summary>
		/// Does nothing when pMaterial is null. A texture slot that the material lacks leaves its
		/// field holding whatever value it had before.
		/// </summary>
		public void SetValueFromMaterial (Material pMaterial, string materialAssetPath, Options opt = Options.PackTexturesOnly, int version = -1) {
			if (pMaterial) {
				if (pMaterial.shader) {
					_s = pMaterial.shader.name;					
				}
				Texture t;
				if (pMaterial.HasProperty (ColorTextureID)) {					
					t = pMaterial.GetTexture (ColorTextureID);
					// An empty string, not null, marks a slot that exists but holds no texture.
					_c = t ? t.name : "";
				}
				if (pMaterial.HasProperty (EtchTextureID)) {					
					t = pMaterial.GetTexture (EtchTextureID);
					_e = t ? t.name : "";
				}
				if (pMaterial.HasProperty (WhiteplateTextureID)) {					
					t = pMaterial.GetTexture (WhiteplateTextureID);
					_w = t ? t.name : "";
				}		
				//adding CardEditor Asset without any etch or whiteplate multitextures passes pmaterial.maintex
				if (string.IsNullOrEmpty (_c) && string.IsNullOrEmpty (_e) && string.IsNullOrEmpty (_w)) {
					t = pMaterial.GetTexture ("_MainTex");
					_c = t ? t.name : "";
				}
				// Without PackMaterial the material reference is cleared, so only the names and
				// the path describe the material.
				if (opt == Options.PackMaterial) {
					_m = pMaterial;
				} else {
					_m = null;
				}
				// No separator is inserted, so the path argument must end with its own. For
				// example, "Cards/" and a material named "Foo" give "Cards/Foo.mat".
				_p = materialAssetPath + pMaterial.name + ".mat";
				// These two built-in shader names are replaced with the standard card shader
				// before the filename is derived.
				if (_s == "Unlit/Texture" || _s == "Standard") {
					_s = "Cards/Standard/Standard_NonFoil_J";
				}

				// The filename is the last '/' segment of the shader name, so
				// "Cards/Standard/Standard_NonFoil_J" yields "Standard_NonFoil_J".
				string []temp = _s.Split (new []{'/'});
				_f = temp [temp.Length - 1];

				if (version < 0) {
					version = CODE_VERSION;
				}
				_v = version;
				_options = opt;
			}
		}

		/// <summary>
		/// Leaves the material, path, version, options, etch and whiteplate fields untouched.
		/// </summary>
		public void SetValuesManual (string textureName) {
			_c = textureName;
			_s = "Cards/Standard/Standard_NonFoil_J";
			_f = "Standard_NonFoil_J";
		}
	}
}
