// Stand-in for UnityEngine (Unity rendering): Shader, Material, MaterialPropertyBlock, textures, Font, TextAsset. Values are kept, nothing is drawn.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
            return id;
        }
    }

    // Property values keyed by Shader.PropertyToID; colors and vectors convert into each other as in Unity.
    internal class PropertySheet
    {
        internal Dictionary<int, object> m_Values = new Dictionary<int, object>();

        internal void Set(int id, object value) => m_Values[id] = value;
        internal bool Has(int id) => m_Values.ContainsKey(id);

        internal Vector4 GetVector(int id)
        {
            if (!m_Values.TryGetValue(id, out object v)) return Vector4.zero;
            return v switch
            {
                Vector4 x => x,
                Color c => new Vector4(c.r, c.g, c.b, c.a),
                float f => new Vector4(f, f, f, f),
                _ => Vector4.zero
            };
        }

        internal Color GetColor(int id)
        {
            Vector4 v = GetVector(id);
            return new Color(v.x, v.y, v.z, v.w);
        }

        internal Texture GetTexture(int id) => m_Values.TryGetValue(id, out object v) ? v as Texture : null;

        internal void CopyFrom(PropertySheet other) => m_Values = new Dictionary<int, object>(other.m_Values);
    }

    public class Material : Object
    {
        internal PropertySheet m_Props = new PropertySheet();
        internal Renderer m_Owner;

        public Shader shader { get; set; }

        public Material()
        {
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Props.CopyFrom(source.m_Props);
        }

        static int Id(string name) => Shader.PropertyToID(name);

        public Color color { get => HasProperty("_Color") ? GetColor("_Color") : Color.white; set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        public bool HasProperty(string name) => m_Props.Has(Id(name));
        public void SetFloat(string name, float value) => m_Props.Set(Id(name), value);
        public void SetColor(string name, Color value) => m_Props.Set(Id(name), value);
        public Color GetColor(string name) => m_Props.GetColor(Id(name));
        public void SetVector(int nameID, Vector4 value) => m_Props.Set(nameID, value);
        public Vector4 GetVector(int nameID) => m_Props.GetVector(nameID);
        public void SetTexture(string name, Texture value) => m_Props.Set(Id(name), value);
        public Texture GetTexture(string name) => m_Props.GetTexture(Id(name));

        // Tiling and offset live in "<name>_ST" as (scale.x, scale.y, offset.x, offset.y), as in Unity shaders.
        Vector4 ST(string name) => ST(Id(name));
        Vector4 ST(int nameID)
        {
            // The tiling key is the text of the numeric id followed by _ST, so id 3 gives "3_ST".
            // It is therefore not the "_MainTex_ST" property that Unity's GetVector by that name
            // returns, and only these texture methods read it back.
            int st = Id(nameID + "_ST");
            return m_Props.Has(st) ? m_Props.GetVector(st) : new Vector4(1f, 1f, 0f, 0f);
        }

        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Id(name), value);
        public void SetTextureOffset(int nameID, Vector2 value)
        {
            Vector4 st = ST(nameID);
            m_Props.Set(Id(nameID + "_ST"), new Vector4(st.x, st.y, value.x, value.y));
        }

        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Id(name), value);
        public void SetTextureScale(int nameID, Vector2 value)
        {
            Vector4 st = ST(nameID);
            m_Props.Set(Id(nameID + "_ST"), new Vector4(value.x, value.y, st.z, st.w));
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector4 st = ST(name);
            return new Vector2(st.z, st.w);
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector4 st = ST(name);
            return new Vector2(st.x, st.y);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal PropertySheet m_Props = new PropertySheet();

        public void SetFloat(string name, float value) => m_Props.Set(Shader.PropertyToID(name), value);
        public void SetColor(string name, Color value) => m_Props.Set(Shader.PropertyToID(name), value);
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public class Font : Object
    {
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes = new byte[0];

        public TextAsset()
        {
        }

        public TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? new byte[0];
        }

        public byte[] bytes => (byte[])m_Bytes.Clone();
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
