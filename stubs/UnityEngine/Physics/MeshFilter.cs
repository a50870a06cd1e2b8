// Stand-in for the Unity engine: MeshFilter. Written from how the game's scripts call it.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
