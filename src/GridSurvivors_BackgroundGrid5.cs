/*
 * Builds one dynamic mesh of flat quads that draws a grid of lines. Each cell gets two thick
 * centre lines at Alpha and four thin edge lines at alpha 0.2. AddQuadInDirection appends four
 * vertices and two triangles per line, and records a GridPointData for each end holding that end's
 * vertex indices. Awake builds the mesh and copies its vertices into vertices_Copy. Update uploads
 * vertices_Copy every frame, so edits to it change the drawn grid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridSurvivors_BackgroundGrid5 : SingletonMonoBehaviour<GridSurvivors_BackgroundGrid5> {
	/// <summary>
	/// Vertical lines run along local +Z and Horizontal ones along +X.
	/// </summary>
	public enum SpaceLineId {
		Vertical,
		Horizontal,
	}

	/// <summary>
	/// Update uploads vertices_Copy each frame, while vertices is the list filled during building;
	/// Unity saves neither.
	/// </summary>
	[NonSerialized]
	public List<Vector3> vertices_Copy = new List<Vector3>();
	[NonSerialized]
	public List<Vector3> vertices = new List<Vector3>();
	private List<int> triangles = new List<int>();
	private List<Vector3> normals = new List<Vector3>();
	private List<Vector2> uvs = new List<Vector2>();
	private List<Color> colors = new List<Color>();

	private List<bool> colorState = new List<bool>();

	/// <summary>
	/// One exists per line end. VertexIndices are the two vertices across the line's width at that
	/// end, and Position equals the second of them.
	/// </summary>
	public class GridPointData {
		public List<int> VertexIndices = new List<int>();
		public Vector3 Position;
	}
	[NonSerialized]
	public List<GridPointData> GridPoints = new List<GridPointData>();

	public float LineThickness = 1.0f;

	public float LineThicknessSmall = 1.0f;

	[Range(0.0f, 1.0f)]
	public float Alpha = 1.0f;

	public float GridSquare = 8.0f;

	/// <summary>
	/// These are compared as floats, so GridX 2.5 still makes three columns (x = 0, 1, 2).
	/// </summary>
	public float GridX = 1;
	public float GridY = 1;

	public Color[] DeathColorWheel;

	protected override void Awake() {
		base.Awake();

		Mesh mesh = new Mesh();
		mesh.MarkDynamic();
		mesh.subMeshCount = 1;

		int vertexCount = 0;
		// Each cell adds six quads, giving 24 vertices and 12 GridPoints, so a 2 by 2 grid has 96
		// vertices.
		for (int x = 0; x < GridX; x++) {
			for (int y = 0; y < GridY; y++) {
				Vector3 offset = new Vector3(x * GridSquare, 0, y * GridSquare);

				AddQuadInDirection(new Vector3(GridSquare / 2, 0, 0) + offset, LineThickness, Alpha, SpaceLineId.Vertical, GridSquare, ref vertexCount);
				AddQuadInDirection(new Vector3(0, 0, GridSquare / 2) + offset, LineThickness, Alpha, SpaceLineId.Horizontal, GridSquare, ref vertexCount);

				// The far edge line is inset by its thickness, so it just touches the next cell's
				// near line with no gap or overlap.
				AddQuadInDirection(new Vector3(0, 0, 0) + offset, LineThicknessSmall, 0.2f, SpaceLineId.Vertical, GridSquare, ref vertexCount);
				AddQuadInDirection(new Vector3(GridSquare - LineThicknessSmall, 0, 0) + offset, LineThicknessSmall, 0.2f, SpaceLineId.Vertical, GridSquare, ref vertexCount);

				AddQuadInDirection(new Vector3(0, 0, 0) + offset, LineThicknessSmall, 0.2f, SpaceLineId.Horizontal, GridSquare, ref vertexCount);
				AddQuadInDirection(new Vector3(0, 0, GridSquare - LineThicknessSmall) + offset, LineThicknessSmall, 0.2f, SpaceLineId.Horizontal, GridSquare, ref vertexCount);
			}
		}

		mesh.SetVertices(vertices);
		mesh.SetUVs(0, uvs);
		mesh.SetNormals(normals);
		mesh.SetTriangles(triangles, 0);
		mesh.SetColors(colors);
		mesh.RecalculateBounds();
		mesh.RecalculateTangents();
		MeshFilterRef.mesh = mesh;

		// The copy is made after building, so it keeps the same order and GridPoints' indices
		// address it.
		vertices_Copy.AddRange(vertices);
	}

	public MeshFilter MeshFilterRef;
	public MeshRenderer MeshRendererRef;

	protected override void OnDestroy() {
		base.OnDestroy();
		// The mesh made in Awake belongs to this grid alone.
		Destroy(MeshFilterRef.mesh);
	}

	private void Update() {
		MeshFilterRef.mesh.SetVertices(vertices_Copy);
	}

	/// <summary>
	/// Adds one line as a quad. Pass i = 0 adds the vertex pair at the start and i = 1 the pair
	/// lineLength further on. A Vertical line from (4, 0, 0) with thickness 1 and length 8 gives
	/// (3.5, 0, 0), (4.5, 0, 0), (3.5, 0, 8) and (4.5, 0, 8).
	/// </summary>
	private void AddQuadInDirection(Vector3 startPosition, float lineThickness, float alpha,
		SpaceLineId LineDirection, float lineLength,
		ref int vertexCount) {
		for (int i = 0; i < 2; i++) {
			Color color = Color.white;
			color.a = alpha;
			if (LineDirection == SpaceLineId.Vertical) {
				vertices.Add(new Vector3(-lineThickness / 2, 0, (lineLength) * (i)) + startPosition);
			} else {
				vertices.Add(new Vector3((lineLength) * (i), 0, -lineThickness / 2) + startPosition);
			}
			uvs.Add(new Vector2(0, 0));
			normals.Add(Vector3.up);
			colors.Add(color);
			vertexCount++;

			if (LineDirection == SpaceLineId.Vertical) {
				vertices.Add(new Vector3(lineThickness / 2, 0, (lineLength) * (i)) + startPosition);
			} else {
				vertices.Add(new Vector3((lineLength) * (i), 0, lineThickness / 2) + startPosition);
			}
			uvs.Add(new Vector2(0, 0));
			normals.Add(Vector3.up);
			colors.Add(color);
			vertexCount++;

			// Save position
			{
				var gridPointData = new GridPointData();
				if (LineDirection == SpaceLineId.Vertical) {
					gridPointData.Position = new Vector3(lineThickness / 2, 0, (lineLength) * (i)) + startPosition;
				} else {
					gridPointData.Position = new Vector3((lineLength) * (i), 0, lineThickness / 2) + startPosition;
				}

				gridPointData.VertexIndices.Add(vertices.Count - 2);
				gridPointData.VertexIndices.Add(vertices.Count - 1);
				GridPoints.Add(gridPointData);
			}
		}

		// index is the first of the four vertices just added and farIndex the first of the far pair.
		// vertexCount must equal vertices.Count.
		int index = vertexCount - 4;
		int farIndex = index + 2;

		// The two directions lay out their pairs mirrored, so the index order differs to keep both
		// quads facing +Y like their normals.
		if (LineDirection == SpaceLineId.Vertical) {
			triangles.Add(index + 0);
			triangles.Add(farIndex + 0);
			triangles.Add(farIndex + 1);

			triangles.Add(index + 0);
			triangles.Add(farIndex + 1);
			triangles.Add(index + 1);
		} else {
			triangles.Add(index + 0);
			triangles.Add(farIndex + 1);
			triangles.Add(farIndex + 0);

			triangles.Add(index + 0);
			triangles.Add(index + 1);
			triangles.Add(farIndex + 1);
		}
	}
}
