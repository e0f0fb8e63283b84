/*
 * On Start, builds one mesh of Amount white square quads facing +Y, each at a random spot inside
 * the Min–Max box with a random size between MinScale and MaxScale. The mesh goes to MeshFilterRef
 * and is destroyed with the component.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridSurvivors_Starfield : SingletonMonoBehaviour<GridSurvivors_Starfield> {
	private void Start() {
		Create();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		// The mesh made in Create belongs to this starfield alone.
		Destroy(MeshFilterRef.mesh);
	}

	private List<Vector3> vertices = new List<Vector3>();
	private List<int> triangles = new List<int>();
	private List<Vector3> normals = new List<Vector3>();
	private List<Vector2> uvs = new List<Vector2>();
	private List<Color> colors = new List<Color>();

	public Vector3 Min;
	public Vector3 Max;
	/// <summary>
	/// Each star adds four vertices, so a mesh's default 16-bit index format allows at most 16383
	/// stars.
	/// </summary>
	public int Amount;

	public GameObject Prefab;

	public float MinScale;
	public float MaxScale;

	public MeshFilter MeshFilterRef;

	/// <summary>
	/// Appends to the lists without clearing them, so a second call builds a mesh that holds the
	/// earlier quads as well.
	/// </summary>
	public void Create() {
		Mesh mesh = new Mesh();
		mesh.MarkDynamic();
		mesh.subMeshCount = 1;

		for (int i = 0; i < Amount; i++) {
			Vector3 pos = new Vector3(
				UnityEngine.Random.Range(Min.x, Max.x),
				UnityEngine.Random.Range(Min.y, Max.y),
				UnityEngine.Random.Range(Min.z, Max.z));

			// One size is used for both sides, so every star is square.
			float Scale = UnityEngine.Random.Range(MinScale, MaxScale);
			AddQuad(pos, Scale, Scale);
		}

		mesh.SetVertices(vertices);
		mesh.SetUVs(0, uvs);
		mesh.SetNormals(normals);
		mesh.SetTriangles(triangles, 0);
		mesh.SetColors(colors);
		mesh.RecalculateBounds();
		MeshFilterRef.mesh = mesh;
	}

	/// <summary>
	/// index is read before appending so the triangles address this quad's corners, which run in
	/// order around it and are wound to face +Y.
	/// </summary>
	private void AddQuad(Vector3 position, float width, float height) {
		int index = vertices.Count;
		vertices.Add(position + new Vector3(-width / 2, 0, -height / 2));
		vertices.Add(position + new Vector3(-width / 2, 0, height / 2));
		vertices.Add(position + new Vector3(width / 2, 0, height / 2));
		vertices.Add(position + new Vector3(width / 2, 0, -height / 2));

		uvs.Add(new Vector2(0, 0));
		uvs.Add(new Vector2(0, 1));
		uvs.Add(new Vector2(1, 1));
		uvs.Add(new Vector2(1, 0));

		normals.Add(Vector3.up);
		normals.Add(Vector3.up);
		normals.Add(Vector3.up);
		normals.Add(Vector3.up);

		colors.Add(Color.white);
		colors.Add(Color.white);
		colors.Add(Color.white);
		colors.Add(Color.white);

		triangles.Add(index + 0);
		triangles.Add(index + 1);
		triangles.Add(index + 2);
		triangles.Add(index + 0);
		triangles.Add(index + 2);
		triangles.Add(index + 3);
	}
}
