// Stand-in for the Unity engine: RenderSettings (fog and ambient values of the scene) and FogMode. Written from how the game's scripts call it.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FogMode
    {
        ExponentialSquared = 3
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color ambientLight { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static float ambientIntensity { get; set; }
        public static float reflectionIntensity { get; set; }
        public static Light sun { get; set; }

        static RenderSettings()
        {
            ResetState();
        }

        /// <summary>Back to the values of a new scene.</summary>
        internal static void ResetState()
        {
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
            fogMode = FogMode.ExponentialSquared;
            ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientMode = AmbientMode.Skybox;
            ambientIntensity = 1f;
            reflectionIntensity = 1f;
            sun = null;
        }
    }
}
