// Stand-in for the Unity engine: Renderer and MeshRenderer (materials, bounds, shadow settings; nothing is drawn). Written from how the game's scripts call it.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materialsStore = new Material[0];
        // The copies that `material`/`materials` made for this renderer alone.
        private Material[] ownCopies = new Material[0];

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

        /// <summary>The first material, copied for this renderer alone on first use, as Unity does.</summary>
        public Material material
        {
            get => OwnCopy(0);
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < materialsStore.Length; i++) OwnCopy(i);
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        /// <summary>World bounds of the MeshFilter's mesh, or a unit box at the position without one.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.one);
                Bounds local = mesh.bounds;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        (i & 1) != 0 ? max.x : min.x,
                        (i & 2) != 0 ? max.y : min.y,
                        (i & 4) != 0 ? max.z : min.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        private Material OwnCopy(int index)
        {
            if (index >= materialsStore.Length || materialsStore[index] == null) return null;
            if (ownCopies.Length != materialsStore.Length) System.Array.Resize(ref ownCopies, materialsStore.Length);
            if (!ReferenceEquals(ownCopies[index], materialsStore[index]))
            {
                Material copy = new Material(materialsStore[index]) { name = materialsStore[index].name + " (Instance)" };
                materialsStore[index] = copy;
                ownCopies[index] = copy;
            }
            return materialsStore[index];
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
