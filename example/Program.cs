using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LANNOLIX.CardShaders;
using UnityEngine;

// Does the game's part: loads a shaders bundle and dresses two cards, on the Unity stand-in.
class Program
{
    const string NonFoil = "Cards/Standard/Standard_NonFoil_J";
    const string Holo = "Cards/Holo/HoloFoil_J";

    static void Main()
    {
        // The shaders bundle: both shaders, and the key that maps their names to their asset names.
        var key = ScriptableObject.CreateInstance<LANNOLIXShaderKey>();
        key.name = "tpcishaderkey";
        // Unity's serializer fills the key's lists when the asset loads; here reflection does.
        typeof(LANNOLIXShaderKey).GetField("_shaderNames", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(key, new List<string> { NonFoil, Holo });
        typeof(LANNOLIXShaderKey).GetField("_shaderAssetNames", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(key, new List<string> { "standard_nonfoil_j", "holofoil_j" });
        var holo = new Shader { name = Holo };
        var shaders = new AssetBundle("shaders", key);
        shaders.Add("standard_nonfoil_j", new Shader { name = NonFoil });
        shaders.Add("holofoil_j", holo);
        ShaderManager.Instance.Initialize(shaders, out int code);
        Console.WriteLine("Initialize: " + (ErrorCodes.ErrorCode)code);
        Console.Write(ShaderManager.Instance.shaderKey.Report());

        // A holo card, described by a manifest made from its material.
        var colour = new Texture2D(1, 1) { name = "holocard_color" };
        var etch = new Texture2D(1, 1) { name = "holocard_etch" };
        var material = new Material(holo) { name = "holocard" };
        material.SetTexture(LANNOLIXCardMaterialManifest.ColorTextureID, colour);
        material.SetTexture(LANNOLIXCardMaterialManifest.EtchTextureID, etch);
        var manifest = ScriptableObject.CreateInstance<LANNOLIXCardMaterialManifest>();
        manifest.name = "MaterialManifest";
        manifest.SetValueFromMaterial(material, "Assets/Cards/");
        var holoCard = new AssetBundle("holocard", manifest, colour, etch);
        // A plain card holding only a texture named after its bundle.
        var plainCard = new AssetBundle("plaincard", new Texture2D(1, 1) { name = "plaincard" });

        var first = new MeshRenderer { sharedMaterials = new Material[1] };
        MaterialManager.Instance.UpdateMaterial(first, holoCard);
        var second = new MeshRenderer { sharedMaterials = new Material[1] };
        Run(MaterialManager.Instance.UpdateMaterialCo(new MaterialManager.MaterialUpdateRequest { meshRenderer = second, cardBundle = plainCard }));

        Print(holoCard.name, first);
        Print(plainCard.name, second);
    }

    // As Unity's StartCoroutine: a yielded IEnumerator runs to its end before the outer one goes on.
    static void Run(IEnumerator routine)
    {
        while (routine.MoveNext())
        {
            if (routine.Current is IEnumerator inner)
            {
                Run(inner);
            }
        }
    }

    static void Print(string card, MeshRenderer renderer)
    {
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        Console.WriteLine(card + ": shader " + renderer.sharedMaterials[0].shader.name);
        foreach (var id in new[] { LANNOLIXCardMaterialManifest.ColorTextureID, LANNOLIXCardMaterialManifest.EtchTextureID, LANNOLIXCardMaterialManifest.WhiteplateTextureID })
        {
            var texture = block.GetTexture(id);
            if (texture)
            {
                Console.WriteLine("  " + id + " = " + texture.name);
            }
        }
    }
}
