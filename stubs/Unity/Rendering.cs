// Stand-in for the engine's textures, sprites, materials, renderers, skybox and cursor (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; }
        public int height { get; }

        internal Texture(int width, int height) => (name, this.width, this.height) = ("", width, height);
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height)
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : base(width, height)
        {
        }

        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = "", texture = texture };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values;

        public Material()
        {
            name = "";
            values = new Dictionary<string, object>();
        }

        internal Material(Material source)
        {
            name = source.name;
            values = new Dictionary<string, object>(source.values);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => Get<Texture>("_MainTex");
            set => values["_MainTex"] = value;
        }

        private T Get<T>(string property) => values.TryGetValue(property, out var value) ? (T)value : default;

        public void SetColor(string property, Color value) => values[property] = value;
        public Color GetColor(string property) => Get<Color>(property);
        public void SetFloat(string property, float value) => values[property] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.NameOf(id), value);
        public float GetFloat(string property) => Get<float>(property);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
    }

    public static class Shader
    {
        private static readonly List<string> names = new List<string>();

        public static int PropertyToID(string property)
        {
            if (!names.Contains(property))
                names.Add(property);
            return names.IndexOf(property);
        }

        internal static string NameOf(int id) => names[id];
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        [System.NonSerialized] private bool instanced;

        /// <summary>
        /// The renderer's own copies of its materials, made on first use, as the engine does.
        /// </summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    m_Materials = System.Array.ConvertAll(m_Materials, m => new Material(m));
                    instanced = true;
                }
                return m_Materials;
            }
            set => m_Materials = value;
        }

        public Material material => materials.Length > 0 ? materials[0] : null;
    }

    public class MeshRenderer : Renderer
    {
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; } = new Material();
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static Texture2D current { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) => current = texture;
    }
}
