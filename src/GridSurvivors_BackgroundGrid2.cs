/*
 * Builds one straight line of a background grid as a dynamic strip mesh in the XZ plane, and keeps
 * per-point data so the line can be bent later. Create places a pair of vertices at each spacing
 * step and records each pair's centre and vertex indices in GridPoints. It then joins neighbouring
 * pairs into quads, assigns the mesh, and copies the vertex list into vertices_Copy. Update
 * uploads vertices_Copy to the mesh every frame, so changes made to it show on the next frame.
 */
using System;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class GridSurvivors_BackgroundGrid2 : SingletonMonoBehaviour<GridSurvivors_BackgroundGrid2>
{
    [NonSerialized]
    public List<Vector3> vertices_Copy = new List<Vector3>();
    [NonSerialized]
    public List<Vector3> vertices = new List<Vector3>();
    private List<int> triangles                            = new List<int>();
    private List<Vector3> normals                          = new List<Vector3>();
    private List<Vector2> uvs                              = new List<Vector2>();
    private List<Color> colors                             = new List<Color>();
    private List<bool> colorState                          = new List<bool>();
    
    public MeshFilter MeshFilterRef;
    public MeshRenderer MeshRendererRef;

    
    
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The mesh made in Create belongs to this line alone.
        Destroy(MeshFilterRef.mesh);
    }

    public enum SpaceLineId
    {
        Vertical,
        Horizontal
    }
    
    [NonSerialized]
    public List<GridPointData> GridPoints = new List<GridPointData>();
    public void Create(float distanceBetweenVertices, float worldSize, float lineThickness, SpaceLineId LineDirection, float alpha)
    {
        
        Mesh mesh = new Mesh();
        mesh.MarkDynamic();
        mesh.subMeshCount = 1;
        
        // This truncates, so a world size that is not a multiple of the spacing is cut short.
        // Spacing 2 and size 9 give 4 segments, 5 vertex pairs (10 vertices) and a strip that ends
        // at 8, not 9.
        int segmentCount = (int)(worldSize / distanceBetweenVertices);
        int count = 0;
        
        // The bound is inclusive, giving one more pair than segments so each segment has a pair at
        // both ends.
        for (int i = 0; i <= segmentCount; i++)
        {
            if (LineDirection == SpaceLineId.Vertical)
            {
                // The two vertices of a pair sit half the thickness either side of the line's
                // axis, across its direction. The first of each pair gets the even index 2i.
                vertices.Add(RoundVector(new Vector3((-lineThickness/2.0f), 0, distanceBetweenVertices * i)));
            }
            else
            {
                vertices.Add(RoundVector(new Vector3(distanceBetweenVertices * i, 0, -lineThickness/2.0f)));
            }
            
            uvs.Add(new Vector2(0, 0));
            normals.Add(Vector3.up);
            colors.Add(new Color(1, 1, 1, alpha));
            count++;
            
            
            if (LineDirection == SpaceLineId.Vertical)
            {
                vertices.Add(RoundVector(new Vector3((lineThickness/2.0f), 0, distanceBetweenVertices * i)));
            }
            else
            {
                vertices.Add(RoundVector(new Vector3(distanceBetweenVertices * i, 0, lineThickness/2.0f)));
            }
            
            uvs.Add(new Vector2(0, 0));
            normals.Add(Vector3.up);
            colors.Add(new Color(1, 1, 1, alpha));
            count++;

            // Each point records the centre of its pair and the indices of the two vertices just
            // added, so code that moves the point can find the vertices to move.
            GridPointData gridPoint   = new GridPointData();

            if (LineDirection == SpaceLineId.Vertical)
            {
                gridPoint.Position         = RoundVector(new Vector3(0, 0, distanceBetweenVertices * i));
            }
            else
            {
                gridPoint.Position         = RoundVector(new Vector3(distanceBetweenVertices * i, 0, 0));
            }
            
            // The point starts out unmoved.
            gridPoint.ModifiedPosition = gridPoint.Position;
            
            gridPoint.VertexIndices.Add(vertices.Count-2);
            gridPoint.VertexIndices.Add(vertices.Count-1);
            
            GridPoints.Add(gridPoint);
        }


        // Joins pair i (indices 2i and 2i+1) to pair i+1 with two triangles. For i = 0 on a
        // vertical line these are 0,2,3 and 0,3,1.
        for (int i = 0; i < segmentCount; i++)
        {
            int Line1         = i*2;
            int Line2        = (i+1)*2;
            
            if (LineDirection == SpaceLineId.Vertical)
            {
                triangles.Add(Line1);
                triangles.Add(Line2);
                triangles.Add(Line2+1);
                triangles.Add(Line1);
                triangles.Add(Line2+1);
                triangles.Add(Line1+1);
            }
            else
            {
                // The run axis and offset axis are swapped here, so the winding is mirrored to
                // keep both strips facing the same side.
                triangles.Add(Line1);
                triangles.Add(Line2+1);
                triangles.Add(Line2);
                triangles.Add(Line1);
                triangles.Add(Line1+1);
                triangles.Add(Line2+1);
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

        // The copy is taken after the mesh is built, so it starts identical to the uploaded
        // positions.
        vertices_Copy.AddRange(vertices);
    }


    public class GridPointData
    {
        public Vector3 Position;
        public Vector3 ModifiedPosition;
        
        public float VelocityX;
        public float VelocityY;
        public float VelocityZ;
        
        public List<int> VertexIndices = new List<int>();
    }


    private void Update()
    {
        // Re-uploads every frame, even when nothing moved. Create marked the mesh dynamic for this
        // frequent update.
        MeshFilterRef.mesh.SetVertices(vertices_Copy);
    }

    public static Vector3 RoundVector(Vector3 v, int decimals = 1)
    {
        return v;
    }
    public static float RoundF(float v, int decimals = 1)
    {
        // Rounds to the given number of decimal places, with ties going to the even digit. With 0
        // decimals, 2.5 gives 2 and 3.5 gives 4.
        return (float)Math.Round(v,decimals,MidpointRounding.ToEven);
    }
}
