// Stand-in for the Unity engine: AnimationCurve and Keyframe. Written from how the game's scripts call it.
namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    // Only handed to particle systems, which draw nothing, so nothing reads the keys.
    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys)
        {
        }
    }
}
