// Stand-in for the Unity engine: Material, a store of named shader values. Written from how the game's scripts call it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // Unity keeps ints as floats and colors as vectors; so does this store.
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();

        public Material(Shader shader)
        {
            this.shader = shader;
            renderQueue = shader != null ? shader.renderQueue : 2000;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            floats = new Dictionary<int, float>(source.floats);
            vectors = new Dictionary<int, Vector4>(source.vectors);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }

        /// <summary>The stand-in's shaders take every property name.</summary>
        public bool HasProperty(int nameID) => true;
        public bool HasProperty(string name) => true;

        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetInt(string name, int value) => SetFloat(name, value);

        public void SetVector(int nameID, Vector4 value) => vectors[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int nameID) => vectors.TryGetValue(nameID, out Vector4 v) ? v : Vector4.zero;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetColor(int nameID, Color value) => SetVector(nameID, ToVector(value));
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => ToColor(GetVector(nameID));
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        // Textures, keywords and tags only change how a material draws, and nothing is drawn.
        public void SetTexture(string name, Texture value)
        {
        }

        public void EnableKeyword(string keyword)
        {
        }

        public void SetOverrideTag(string tag, string val)
        {
        }

        internal static Vector4 ToVector(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        internal static Color ToColor(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
    }
}
