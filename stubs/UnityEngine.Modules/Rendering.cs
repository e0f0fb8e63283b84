// Stand-in for UnityEngine (rendering module): renderers, materials, property blocks, meshes, textures, sprites.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Find never gives null here, unlike Unity, where a name that matches no available shader
    /// gives null.
    /// </summary>
    public class Shader : Object
    {
        /// <summary>A named shader; the stand-in knows no shader files, so every name is found.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Named property values; shared by Material and MaterialPropertyBlock.</summary>
    internal sealed class PropertyValues
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        // URP's main colour is "_BaseColor"; built-in shaders call it "_Color". Both name one value.
        static string Key(string name) => name == "_Color" ? "_BaseColor" : name;
        internal void Set(string name, object v) => Values[Key(name)] = v;
        internal T Get<T>(string name, T fallback) => Values.TryGetValue(Key(name), out var v) && v is T t ? t : fallback;
        internal bool Has(string name) => Values.ContainsKey(Key(name));
        internal void CopyFrom(PropertyValues o) { Values.Clear(); foreach (var kv in o.Values) Values[kv.Key] = kv.Value is Array a ? a.Clone() : kv.Value; }
    }

    public class Material : Object
    {
        [NonSerialized] internal PropertyValues Props = new PropertyValues();
        [NonSerialized] internal HashSet<string> Keywords = new HashSet<string>();
        [NonSerialized] internal Object Owner; // the renderer that made this per-renderer instance
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : "Material"; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            Props.CopyFrom(source.Props);
            Keywords.UnionWith(source.Keywords);
        }
        internal override void OnCloned(Object original)
        {
            var m = (Material)original; Owner = null;
            Props = new PropertyValues(); Props.CopyFrom(m.Props); Keywords = new HashSet<string>(m.Keywords);
        }

        public Color color { get => GetColor("_BaseColor"); set => SetColor("_BaseColor", value); }
        public bool HasProperty(string name) => Props.Has(name);
        public void SetColor(string name, Color value) => Props.Set(name, value);
        /// <summary>Unset colours read as URP Lit's defaults: white for the main colour, else black.</summary>
        public Color GetColor(string name) => Props.Get(name, name == "_BaseColor" || name == "_Color" ? Color.white : Color.black);
        public void SetFloat(string name, float value) => Props.Set(name, value);
        public float GetFloat(string name) => Props.Get(name, 0f);
        public void SetVector(string name, Vector4 value) => Props.Set(name, value);
        public Vector4 GetVector(string name) => Props.Get(name, default(Vector4));
        public void SetTextureScale(string name, Vector2 value) => Props.Set(name + "_ST.scale", value);
        public Vector2 GetTextureScale(string name) => Props.Get(name + "_ST.scale", Vector2.one);
        public void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyValues Props = new PropertyValues();
        public bool isEmpty => Props.Values.Count == 0;
        public void Clear() => Props.Values.Clear();
        public void SetColor(string name, Color value) => Props.Set(name, value);
        public Color GetColor(string name) => Props.Get(name, default(Color));
        public void SetFloat(string name, float value) => Props.Set(name, value);
        public float GetFloat(string name) => Props.Get(name, 0f);
        public void SetVector(string name, Vector4 value) => Props.Set(name, value);
        public Vector4 GetVector(string name) => Props.Get(name, default(Vector4));
        public void SetVectorArray(string name, Vector4[] values) => Props.Set(name, (Vector4[])values.Clone());
        public Vector4[] GetVectorArray(string name) => Props.Get<Vector4[]>(name, null);
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private bool m_Enabled = true;
        [NonSerialized] private PropertyValues m_Block;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

        /// <summary>This renderer's own copy of its first material, made on first use (a blank one if none is set).</summary>
        public Material material { get => OwnMaterial(0); set => sharedMaterial = value; }
        public Material[] materials
        {
            get { if (m_Materials.Length == 0) OwnMaterial(0); for (int i = 0; i < m_Materials.Length; i++) OwnMaterial(i); return (Material[])m_Materials.Clone(); }
            set => m_Materials = (Material[])value.Clone();
        }

        Material OwnMaterial(int i)
        {
            if (m_Materials.Length <= i) Array.Resize(ref m_Materials, i + 1);
            var m = m_Materials[i];
            if (m != null && m.Owner == this) return m;
            var inst = m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material((Shader)null) { name = "Default-Material (Instance)" };
            inst.Owner = this;
            return m_Materials[i] = inst;
        }

        public bool HasPropertyBlock() => m_Block != null;
        /// <summary>Keeps a copy of the block's values (null clears).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new PropertyValues(); m_Block.CopyFrom(properties.Props);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Props.Values.Clear(); if (m_Block != null) dest.Props.CopyFrom(m_Block); }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Mesh : Object
    {
        [NonSerialized] internal Object Owner; // the MeshFilter whose own copy this is
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Color[] m_Colors = new Color[0];
        Vector2[] m_UV = new Vector2[0];
        List<int[]> m_Triangles = new List<int[]> { new int[0] };

        public Mesh() { name = ""; }
        internal Mesh(Mesh o)
        {
            name = o.name; m_Vertices = o.m_Vertices; m_Normals = o.m_Normals; m_Colors = o.m_Colors; m_UV = o.m_UV;
            m_Triangles = new List<int[]>(o.m_Triangles); isDynamic = o.isDynamic;
        }
        internal override void OnCloned(Object original) { Owner = null; m_Triangles = new List<int[]>(((Mesh)original).m_Triangles); }

        public bool isDynamic { get; private set; }
        public Rendering.IndexFormat indexFormat { get; set; }
        public int vertexCount => m_Vertices.Length;
        public int subMeshCount
        {
            get => m_Triangles.Count;
            set { while (m_Triangles.Count < value) m_Triangles.Add(new int[0]); if (value >= 0 && m_Triangles.Count > value) m_Triangles.RemoveRange(value, m_Triangles.Count - value); }
        }
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])value.Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])value.Clone(); }
        public int[] triangles { get => GetTriangles(0); set => SetTriangles(value, 0); }

        public void MarkDynamic() => isDynamic = true;
        public void SetVertices(List<Vector3> v) => m_Vertices = v.ToArray();
        public void SetVertices(Vector3[] v) => m_Vertices = (Vector3[])v.Clone();
        public void SetVertices(NativeArray<Vector3> v) => m_Vertices = Copy(v);
        public void SetNormals(List<Vector3> v) => m_Normals = v.ToArray();
        public void SetNormals(NativeArray<Vector3> v) => m_Normals = Copy(v);
        public void SetColors(List<Color> v) => m_Colors = v.ToArray();
        public void SetColors(NativeArray<Color> v) => m_Colors = Copy(v);
        /// <summary>Only channel 0 is kept (the game uses no other).</summary>
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) m_UV = v.ToArray(); }
        public void SetTriangles(List<int> t, int submesh) => SetTriangles(t.ToArray(), submesh);
        /// <summary>
        /// Any submesh index is accepted here, and the submesh count grows to fit it, and indices
        /// are stored without checks. Unity's SetTriangles instead logs an error for a submesh
        /// index at or past subMeshCount, or for indices that point past the vertex count, and sets
        /// nothing.
        /// </summary>
        public void SetTriangles(int[] t, int submesh) { subMeshCount = Math.Max(subMeshCount, submesh + 1); m_Triangles[submesh] = (int[])t.Clone(); }
        public int[] GetTriangles(int submesh) => (int[])m_Triangles[submesh].Clone();
        /// <summary>
        /// Neither method does anything here, unlike Unity, which recomputes the mesh bounds and
        /// the tangents from the vertex data.
        /// </summary>
        public void RecalculateBounds() { }
        public void RecalculateTangents() { }

        static T[] Copy<T>(NativeArray<T> a) where T : struct { var r = new T[a.Length]; for (int i = 0; i < r.Length; i++) r[i] = a[i]; return r; }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>This filter's own mesh: a mesh assigned through <c>mesh</c> is kept as is; a shared one is copied on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && m_Mesh.Owner == this) return m_Mesh;
                var m = m_Mesh != null ? new Mesh(m_Mesh) { name = m_Mesh.name + " Instance" } : new Mesh();
                m.Owner = this;
                return m_Mesh = m;
            }
            set { m_Mesh = value; if (value != null && value.Owner == null) value.Owner = this; }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; name = ""; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        Sprite() { }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
    }

    public struct RenderParams
    {
        public Material material;
        public MaterialPropertyBlock matProps;
        public RenderParams(Material mat) { material = mat; matProps = null; }
    }

    public static class Graphics
    {
        /// <summary>Draws nothing: the stand-in has no screen.</summary>
        public static void RenderMeshInstanced(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4[] instanceData, int instanceCount = -1, int startInstance = 0) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
