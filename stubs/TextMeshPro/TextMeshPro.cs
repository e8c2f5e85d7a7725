// Stand-in for TextMesh Pro (text rendering plug-in, namespace TMPro): a text component with its own font material.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        private Material _fontMaterial;

        /// <summary>This text's own instance of the font material.</summary>
        public Material fontMaterial
        {
            get
            {
                // Built from the shader alone; TextMesh Pro copies the font asset's material.
                if (_fontMaterial == null)
                    _fontMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
                return _fontMaterial;
            }
        }
    }

    public static class ShaderUtilities
    {
        public static readonly int ID_EnvMatrix = Shader.PropertyToID("_EnvMatrix");
        public static readonly int ID_EnvMatrixRotation = Shader.PropertyToID("_EnvMatrixRotation");
    }
}
