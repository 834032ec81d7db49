using System.Collections.Generic;
using UnityEngine;

// Builds a Water mesh from grids of vertices: each GenerateTriangles call covers the vertex rows added last
public class WaterMesh
{
	private readonly List<Vector3> vertices = new List<Vector3>();
	private readonly List<Vector2> uvs = new List<Vector2>();
	private readonly List<int> triangles = new List<int>();

	public void AddVertex(Vector3 position, Vector2 uv)
	{
		vertices.Add(position);
		uvs.Add(uv);
	}

	// Two triangles per cell of the last (ySegments + 1) rows of xVerts vertices; clockwise (front facing) unless told otherwise
	public void GenerateTriangles(int xSegments, int ySegments, int xVerts, bool clockwise = true)
	{
		int firstVertex = vertices.Count - (ySegments + 1) * xVerts;
		for (int y = 0; y < ySegments; y++)
		{
			for (int x = 0; x < xSegments; x++)
			{
				int bottomLeft = firstVertex + y * xVerts + x;
				int bottomRight = bottomLeft + 1;
				int topLeft = bottomLeft + xVerts;
				int topRight = topLeft + 1;

				if (clockwise)
					triangles.AddRange(new[] { bottomLeft, topLeft, topRight, bottomLeft, topRight, bottomRight });
				else
					triangles.AddRange(new[] { bottomLeft, topRight, topLeft, bottomLeft, bottomRight, topRight });
			}
		}
	}

	// The triangle indices generated from the given index in the list on
	public int[] GetCurrentTriangleList(int offset)
	{
		return triangles.GetRange(offset, triangles.Count - offset).ToArray();
	}

	public void Build(ref Mesh mesh)
	{
		if (mesh == null)
			mesh = new Mesh();

		mesh.Clear();
		mesh.SetVertices(vertices);
		mesh.SetUVs(0, uvs);
		mesh.SetTriangles(triangles, 0);
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}
}
