using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Tints a port model with the input or output material.
    /// </summary>
    public class ConnectionPort : MonoBehaviour
    {
        [Header("Materials")]
        [SerializeField] private int materialIndex = 0; // Which material slot to modify
        [SerializeField] private Material inputPortMaterial;
        [SerializeField] private Material outputPortMaterial;

        private Renderer rend; // We just need a single reference, not an array

        private void Awake()
        {
            // Just get the first renderer found in children
            rend = GetComponentInChildren<Renderer>();
        }

        public void SetPortVisual(bool isOutput)
        {
            if (rend == null) return;

            // Create a copy of the materials array
            Material[] newMaterials = rend.materials;

            // Safety check to ensure the provided index is valid
            if (newMaterials.Length <= materialIndex) return;

            // Set the material at the specific index
            newMaterials[materialIndex] = isOutput ? outputPortMaterial : inputPortMaterial;
            
            // Reassign the modified array back to the renderer
            rend.materials = newMaterials;
        }
    }
}
