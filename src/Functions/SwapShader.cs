/*
 * Walks every renderer under a game object, inactive ones included, and rebinds each material
 * whose shader is named Custom/Piece to the shader of that name found at runtime.
 */
using UnityEngine;

namespace GuckCollector.Functions
{
    public static class SwapShader
    {
        public static void Init(GameObject gameObject)
        {
            foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer == null) continue;
                foreach (var sharedMaterial in renderer.sharedMaterials)
                {
                    if (sharedMaterial == null) continue;
                    if (sharedMaterial.shader.name == "Custom/Piece")
                    {
                        // Shader.Find looks the name up among the shaders the game has loaded, so
                        // the material uses that instance instead of the one it came with from the
                        // bundle.
                        sharedMaterial.shader = Shader.Find("Custom/Piece");
                    }
                }
            }
        }
    }
}
