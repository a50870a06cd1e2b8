// Stand-in for the Unity engine: MeshFilter. Written from how the game's scripts call it.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Unity hands out a private copy here; no script edits a shared mesh through it, so it is the same mesh.
        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }
}
