// Stand-in for Unity Standard Assets (UnityStandardAssets.ImageEffects.PostEffectsBase): checks the shader and makes the material; renders nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
        protected bool isSupported = true;

        public virtual bool CheckResources()
        {
            return isSupported;
        }

        /// <summary>Every effect is supported here: there is no graphics device to refuse it.</summary>
        protected bool CheckSupport(bool needDepth)
        {
            isSupported = true;
            return true;
        }

        /// <summary>Returns the material if it already uses the shader, else a new one; a missing shader disables support.</summary>
        protected Material CheckShaderAndCreateMaterial(Shader shader, Material material)
        {
            if (shader == null)
            {
                Debug.LogError(name + ": no shader for the image effect");
                isSupported = false;
                return null;
            }
            if (material != null && material.shader == shader)
            {
                return material;
            }
            return new Material(shader);
        }

        protected void ReportAutoDisable()
        {
            Debug.LogWarning(name + ": image effect not supported, turned off");
            enabled = false;
        }
    }
}
