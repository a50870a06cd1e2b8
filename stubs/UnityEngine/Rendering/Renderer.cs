// Stand-in for the Unity engine: Renderer and MeshRenderer (materials and shadow settings; nothing is drawn). Written from how the game's scripts call it.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materialsStore = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => materialsStore.Length > 0 ? materialsStore[0] : null;
            set
            {
                if (materialsStore.Length == 0) materialsStore = new Material[1];
                materialsStore[0] = value;
            }
        }

        /// <summary>A copy of the array: changing it changes nothing until it is assigned back.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])materialsStore.Clone();
            set => materialsStore = value != null ? (Material[])value.Clone() : new Material[0];
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
