// Stand-in for UnityEngine (Unity rendering): Mesh, MeshFilter, CombineInstance, renderers, Camera, Light. Values are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        readonly Vector2[][] m_UVs = new Vector2[8][];
        int[][] m_SubMeshes = { new int[0] };

        public Bounds bounds { get; set; }
        public int vertexCount => m_Vertices.Length;
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])(m_UVs[0] ?? new Vector2[0]).Clone(); set => m_UVs[0] = (Vector2[])value.Clone(); }

        public int subMeshCount
        {
            get => m_SubMeshes.Length;
            set
            {
                var sub = new int[Math.Max(1, value)][];
                for (int i = 0; i < sub.Length; i++) sub[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new int[0];
                m_SubMeshes = sub;
            }
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            Array.Clear(m_UVs, 0, m_UVs.Length);
            m_SubMeshes = new[] { new int[0] };
            bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => m_UVs[channel] = uvs.ToArray();
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        /// <summary>
        /// Bounds are left as they were in this stub, unlike Unity, whose SetTriangles recalculates
        /// them by default, so call RecalculateBounds after setting triangles.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh >= m_SubMeshes.Length) throw new IndexOutOfRangeException("Mesh.SetTriangles: submesh index out of bounds");
            m_SubMeshes = (int[][])m_SubMeshes.Clone();
            m_SubMeshes[submesh] = (int[])triangles.Clone();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a);
                    n[tris[i]] += face;
                    n[tris[i + 1]] += face;
                    n[tris[i + 2]] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal void CopyFrom(Mesh m)
        {
            m_Vertices = m.m_Vertices;
            m_Normals = m.m_Normals;
            Array.Copy(m.m_UVs, m_UVs, m_UVs.Length);
            m_SubMeshes = m.m_SubMeshes;
            bounds = m.bounds;
        }
    }

    /// <summary>
    /// This stub's struct has no fields, unlike Unity's CombineInstance, which carries mesh,
    /// subMeshIndex and transform.
    /// </summary>
    public struct CombineInstance
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        static readonly Material[] s_None = new Material[0];
        // Replaced, never changed in place, so that a cloned renderer does not share changes.
        Material[] m_Materials = s_None;
        PropertySheet m_Block;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                var mats = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                mats[0] = value;
                m_Materials = mats;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? s_None : (Material[])value.Clone();
        }

        // As Unity: the first access makes this renderer's own copies of the shared materials.
        public Material material
        {
            get => m_Materials.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Own(i);
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }

        Material Own(int i)
        {
            Material m = m_Materials[i];
            if (m == null || m.m_Owner == this) return m;
            var copy = new Material(m) { name = m.name + " (Instance)", m_Owner = this };
            var mats = (Material[])m_Materials.Clone();
            mats[i] = copy;
            m_Materials = mats;
            return copy;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = new PropertySheet();
            m_Block.CopyFrom(properties.m_Props);
        }

        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;

        // World-space box around the mesh's local bounds, as Unity's Renderer.bounds.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Vector3 e = local.extents;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    world.Encapsulate(transform.TransformPoint(local.center + corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        internal override Mesh BoundsMesh => sharedMesh;

        // No skinning here: the baked mesh is the shared mesh in its bind pose.
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh);
            else mesh.Clear();
        }
    }

    public class Camera : Behaviour
    {
        float m_Aspect = -1f;

        public float fieldOfView { get; set; } = 60f;

        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f;
            set => m_Aspect = value;
        }

        public static Camera main
        {
            get
            {
                Camera[] all = FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                // When no enabled camera is tagged MainCamera, this stub falls back to the first
                // enabled camera of any tag, unlike Unity, which then returns null.
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        // Perspective projection: x, y in 0..1 across the view, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = local.x / (local.z * tanHalf * aspect);
            float y = local.y / (local.z * tanHalf);
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
        }

        // Screen pixels: the viewport point scaled by the screen's size; z stays the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (position.x / Screen.width * 2f - 1f) * position.z * tanHalf * aspect;
            float y = (position.y / Screen.height * 2f - 1f) * position.z * tanHalf;
            return transform.position + transform.rotation * new Vector3(x, y, position.z);
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }
}
