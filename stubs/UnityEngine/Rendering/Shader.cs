// Stand-in for the Unity engine: Shader (Find, property ids, global shader floats). Written from how the game's scripts call it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        // Ids stay stable for the whole run: scripts keep them in static readonly fields.
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, float> globalFloats = new Dictionary<int, float>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        public int renderQueue => 2000;

        /// <summary>Any name gives a shader; the same name gives the same one.</summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader shader) || shader == null)
            {
                shader = new Shader(name);
                found[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(int nameID, float value) => globalFloats[nameID] = value;
        public static float GetGlobalFloat(int nameID) => globalFloats.TryGetValue(nameID, out float v) ? v : 0f;

        // Global vectors and colours feed only the shaders, and nothing is drawn.
        public static void SetGlobalVector(int nameID, Vector4 value)
        {
        }

        public static void SetGlobalColor(int nameID, Color value)
        {
        }

        internal static void ResetState()
        {
            globalFloats.Clear();
            found.Clear();
        }
    }
}
