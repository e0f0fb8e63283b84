/*
 * Builds a flat grid of line meshes from a prefab, steers the player ship with the keyboard and
 * bends the grid around the ship. Update reads input, runs UpdateGrid and keeps the camera 30
 * units above the ship. FixedUpdate turns the stored direction into rigidbody velocity. Pressing
 * Space adds a short-lived force that pushes nearby grid points away from the ship. Springs then
 * pull each point back toward its rest position, and points still displaced have their offset
 * written into each line's vertex copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GridLineManager : SingletonMonoBehaviour<GridLineManager>
{
    public GridSurvivors_BackgroundGrid2[] GridLines;

    public GameObject PlayerShip;
    public Camera CameraRef;

    public float LineThickness = 0.1f;
    public float TestOffsetForVertices = 0.1f;
    public float GridLinesDistance = 1;
    public Vector2 WorldSize = new Vector2(100, 100);
    [Range(0, 1)] public float GridAlpha = 1;

    public float DistanceBetweenVertices;

    public GameObject GridLinePrefab;

    List<GridSurvivors_BackgroundGrid2> AllLines = new List<GridSurvivors_BackgroundGrid2>();

    public Vector3 CurrentDirection;    

    public float MovementSpeed;

    public float Frequence;
    public float DampingRatio;
    /// <summary>
    /// A grid point displaced less than this is skipped in ApplyModifiedPositions.
    /// </summary>
    private const float Epsilon = 0.01f;

    public float ForceStrength = 5;
    public float ForceTimer = 0.1f;
    public float ForceRadius = 2;

    public VertexDisplacementEffect TestEffect;

    /// <summary>
    /// One Space press. Its origin is the ship position at the moment of the press; it lasts while
    /// Timer stays at or above zero and reaches Radius units.
    /// </summary>
    class GridForceData
    {
        public Vector3 Position;
        public float Force;
        public float Timer;
        public float AccumulatedForce;
        public float Radius;
    }
    List<GridForceData> Forces = new List<GridForceData>();

    [System.Serializable] public class VertexDisplacementEffect
    {
        public InterpolationTypeId InterpolationStyleIn;
        public InterpolationTypeId InterpolationStyleOut;

        public float TimeLengthIn = 0.4f;
        public float TimeLengthOut = 0.4f;

        /// <summary>
        /// Runs in two phases on unscaled time, so a zero timeScale does not stall it. It first
        /// picks the points within 6 units of the player. Over TimeLengthIn it moves their vertices
        /// outward, and over TimeLengthOut it moves them back, writing into modifiedVertices every
        /// frame.
        /// </summary>
        public IEnumerator Start(List<GridSurvivors_BackgroundGrid2.GridPointData> GridPoints, List<Vector3> originalVertices, List<Vector3> modifiedVertices, Vector3 worldPosition, Vector3 player)
        {
            float timeStarted = Time.unscaledTime;

            float maxRadius = 6;

            for(int i = 0; i < GridPoints.Count; i++)
            {
                if (Unity.Mathematics.math.distance(GridPoints[i].Position + worldPosition, player) <= maxRadius)
                {
                    // The index and distance lists are filled in step, so both phases read entry p
                    // of each for the same point.
                    GridPointIndexList.Add(i);
                    GridPointDistanceList.Add(Unity.Mathematics.math.distance(GridPoints[i].Position + worldPosition, player));
                }
            }

            while (Time.unscaledTime < timeStarted + TimeLengthIn)
            {
                for (int p = 0; p < GridPointIndexList.Count; p++)
                {
                    int gpIndex = GridPointIndexList[p];
                    float distance = GridPointDistanceList[p];
                    
                    Vector3 NewPoint = GridPoints[gpIndex].Position + worldPosition;

                    GridSurvivors_BackgroundGrid2.GridPointData gridPointRef = GridPoints[gpIndex];

                    // Pushes the point in XZ from the player toward it, by 6 minus its distance.
                    // So a point 2 units away moves 4 units, and a point at 6 units does not move.
                    Unity.Mathematics.float2 LocalPointRelativeToPointPosition = Unity.Mathematics.math.normalize(new Unity.Mathematics.float2(NewPoint.x, NewPoint.z) - new Unity.Mathematics.float2(player.x, player.z)) * (maxRadius - distance);

                    for (int vertEffectIndex = 0; vertEffectIndex < gridPointRef.VertexIndices.Count; vertEffectIndex++)
                    {
                        Vector3 originalVertex = originalVertices[gridPointRef.VertexIndices[vertEffectIndex]];
                        Vector3 targetVertex = originalVertex + new Vector3(LocalPointRelativeToPointPosition.x, 0, LocalPointRelativeToPointPosition.y);

                        Vector3 newVertexPosition = Interpolations.GetValue(
                            originalVertex,
                            targetVertex,
                            InterpolationStyleIn,
                            timeStarted,
                            TimeLengthIn,
                            0);

                        modifiedVertices[gridPointRef.VertexIndices[vertEffectIndex]] = newVertexPosition;
                    }
                    
                }

                yield return null;
            }

            timeStarted = Time.unscaledTime;

            while (Time.unscaledTime < timeStarted + TimeLengthOut)
            {
                for (int p = 0; p < GridPointIndexList.Count; p++)
                {
                    int gpIndex = GridPointIndexList[p];

                    Vector3 NewPoint = GridPoints[gpIndex].Position + worldPosition;

                    GridSurvivors_BackgroundGrid2.GridPointData gridPointRef = GridPoints[gpIndex];

                    float distance = GridPointDistanceList[p];

                    Unity.Mathematics.float2 LocalPointRelativeToPointPosition = Unity.Mathematics.math.normalize(new Unity.Mathematics.float2(NewPoint.x, NewPoint.z) - new Unity.Mathematics.float2(player.x, player.z)) * (maxRadius - distance);

                    for (int vertEffectIndex = 0; vertEffectIndex < gridPointRef.VertexIndices.Count; vertEffectIndex++)
                    {
                        Vector3 originalVertex = originalVertices[gridPointRef.VertexIndices[vertEffectIndex]];
                        Vector3 targetVertex = originalVertex;

                        // The out phase swaps the endpoints and runs from the pushed position back
                        // to the original vertex.
                        Vector3 newVertexPosition = Interpolations.GetValue(
                            originalVertex + new Vector3(LocalPointRelativeToPointPosition.x, 0, LocalPointRelativeToPointPosition.y),
                            targetVertex,
                            InterpolationStyleOut, 
                            timeStarted,
                            TimeLengthOut,
                            0);

                        modifiedVertices[gridPointRef.VertexIndices[vertEffectIndex]] = newVertexPosition;
                    }

                }

                yield return null;
            }
        }

        List<int> GridPointIndexList = new List<int>();
        List<float> GridPointDistanceList = new List<float>();
    }

    List<VertexDisplacementEffect> Effects = new List<VertexDisplacementEffect>();
    void Start()
    {
        // With a WorldSize of 100 x 100 and a spacing of 1, this makes 100 lines each way. The
        // vertical lines sit at x = -50 + i, from -50 to 49, and each spans the whole Z size
        // starting at z = -50.
        int lengthX = (int)(WorldSize.x / GridLinesDistance);
        int lengthZ = (int)(WorldSize.y / GridLinesDistance);

        for (int i = 0; i < lengthX; i++)
        {
            GameObject obj = Instantiate(GridLinePrefab);
            obj.transform.SetParent(transform);

            GridSurvivors_BackgroundGrid2 line = obj.GetComponent<GridSurvivors_BackgroundGrid2>();
            line.Create(DistanceBetweenVertices, WorldSize.y, LineThickness, GridSurvivors_BackgroundGrid2.SpaceLineId.Vertical, GridAlpha);

            obj.name = "Vertical " + i;
            obj.transform.position = new Vector3(-WorldSize.x / 2 + GridLinesDistance * i, 0, -WorldSize.y / 2);

            AllLines.Add(line);
        }

        // Horizontal lines span the X size and step along Z in the same way.
        for (int i = 0; i < lengthZ; i++)
        {
            GameObject obj = Instantiate(GridLinePrefab);
            obj.transform.SetParent(transform);

            GridSurvivors_BackgroundGrid2 line = obj.GetComponent<GridSurvivors_BackgroundGrid2>();
            line.Create(DistanceBetweenVertices, WorldSize.x, LineThickness, GridSurvivors_BackgroundGrid2.SpaceLineId.Horizontal, GridAlpha);

            obj.name = "Horizontal " + i;
            obj.transform.position = new Vector3(-WorldSize.x / 2 , 0, -WorldSize.y / 2 + GridLinesDistance * i);

            AllLines.Add(line);
        }
    }

    private void Update()
    {
        Vector3 direction = Vector3.zero;

        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            direction += Vector3.left;
        }

        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            direction += Vector3.right;
        }

        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            direction += Vector3.forward;
        }

        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
        {
            direction += Vector3.back;
        }

        UpdateGrid();

        // Stored after UpdateGrid and read by FixedUpdate. Two held keys add up to a vector of
        // length √2, so diagonal moves are faster.
        CurrentDirection = direction;

        CameraRef.transform.position = this.PlayerShip.transform.position + new Vector3(0, 30, 0);
    }

    private void FixedUpdate()
    {
        // The fixedDeltaTime factor makes the velocity MovementSpeed × fixedDeltaTime units per
        // second.
        PlayerShip.GetComponent<Rigidbody>().velocity = CurrentDirection * MovementSpeed * Time.fixedDeltaTime;
    }

    private void UpdateGrid()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // The force stays put at the ship's position at press time, while the ship moves on.
            Forces.Add(new GridForceData() { Force = ForceStrength, Position = PlayerShip.transform.position, Timer = ForceTimer, Radius = ForceRadius});
        }

        for (int f = 0; f < Forces.Count; f++)
        {            
            float force = Forces[f].Force * Time.deltaTime;
            // This running sum is kept on the force but is not read by this method.
            Forces[f].AccumulatedForce += Forces[f].Force * Time.deltaTime;

            for (int i = 0; i < AllLines.Count; i++)
            {
                for (int p = 0; p < AllLines[i].GridPoints.Count; p++)
                {
                    GridSurvivors_BackgroundGrid2.GridPointData point = AllLines[i].GridPoints[p];

                    // Point positions are line-local, so the line's world position is added before
                    // measuring, as in the radius check below.
                    float distance = Vector3.Distance(point.Position + AllLines[i].transform.position, Forces[f].Position);

                    // Dividing by the radius gives 0 at the force origin and 1 at its edge. So
                    // points farther from the origin are pushed harder.
                    distance /= Forces[f].Radius;

                    if (Vector3.Distance(point.Position + AllLines[i].transform.position, Forces[f].Position) > Forces[f].Radius)
                    {
                        continue;
                    }

                    // The push direction is measured from the ship's current position, not from
                    // the force origin, and uses the point's already displaced position.
                    Vector3 direction = (point.ModifiedPosition + AllLines[i].transform.position - PlayerShip.transform.position).normalized;

                    // deltaTime is applied twice, once here and once in force. For example, Force
                    // 5, dt 0.02 and d/R 0.5 give a step of 5 × 0.02 × 0.5 × 0.02 = 0.001 units.
                    point.ModifiedPosition += direction * force * distance * Time.deltaTime;
                }
            }

            Forces[f].Timer -= Time.deltaTime;

            if (Forces[f].Timer < 0)
            {
                // The force is removed once its timer drops below zero. The f-- keeps the next
                // force from being skipped after the list shifts down.
                Forces.RemoveAt(f);
                f--;
                continue;
            }
        }
        

        // Order matters: forces displace the points, springs pull them back, and only then are
        // vertices written.
        UpdateSpringsOnGrid();        
        ApplyModifiedPositions();
    }

    void UpdateSpringsOnGrid()
    {
        SpringUtils.tDampedSpringMotionParams motionParams = new SpringUtils.tDampedSpringMotionParams();

        // Spring coefficients are worked out once per frame from deltaTime, Frequence and
        // DampingRatio, then shared by every point.
        SpringUtils.CalcDampedSpringMotionParams(ref motionParams, Time.deltaTime, Frequence, DampingRatio);

        for (int i = 0; i < AllLines.Count; i++)
        {
            for (int p = 0; p < AllLines[i].GridPoints.Count; p++)
            {
                GridSurvivors_BackgroundGrid2.GridPointData point = AllLines[i].GridPoints[p];

                float newPositionX = point.ModifiedPosition.x;
                float newPositionZ = point.ModifiedPosition.z;

                // X and Z spring toward the rest coordinates on their own, each keeping its own
                // velocity. Y is always set back to 0.
                SpringUtils.UpdateDampedSpringMotion(ref newPositionX, ref point.VelocityX, point.Position.x, in motionParams);
                SpringUtils.UpdateDampedSpringMotion(ref newPositionZ, ref point.VelocityZ, point.Position.z, in motionParams);

                point.ModifiedPosition = new Vector3(newPositionX, 0, newPositionZ);
            }
        }
    }

    public float MinRadius = 4;
    public float maxRadius = 6;

    void ApplyModifiedPositions()
    {
        for (int i = 0; i < AllLines.Count; i++)
        {
            for (int p = 0; p < AllLines[i].GridPoints.Count; p++)
            {
                GridSurvivors_BackgroundGrid2.GridPointData point = AllLines[i].GridPoints[p];

                List<Vector3> vertices = AllLines[i].vertices;
                List<Vector3> vertices_Copy = AllLines[i].vertices_Copy;

                float distance = Vector3.Distance(point.ModifiedPosition, point.Position);

                // Below Epsilon the vertex copy is left as it is this frame.
                if (distance >= Epsilon)
                {
                    // The normalized direction times distance equals the raw offset. Each vertex
                    // of the point gets its vertices position plus that offset in vertices_Copy,
                    // and vertices is only read.
                    Vector3 NewOffset = (point.ModifiedPosition - point.Position).normalized;
                    for (int v = 0; v < point.VertexIndices.Count; v++)
                    {
                        Vector3 vertex_position = vertices[point.VertexIndices[v]] + NewOffset * distance;
                        
                        vertices_Copy[point.VertexIndices[v]] = vertex_position;
                    }
                }
            }
        }
    }

}
