// Stand-in for the Unity engine: Rect. Written from how the game's scripts call it.
namespace UnityEngine
{
    // Only made and handed on: nothing here reads its values.
    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }
}
