/*
 * Builds a grid of points joined by stretched cubes, steers a ship from the keyboard, and on Space
 * adds a radial force at the ship that pushes nearby points outward and lifts them. Each frame
 * Update first applies and decays every force. It then pulls each point back toward its rest
 * position with a damped spring per axis, and finally re-aims the link cubes between neighbouring
 * points. Spring velocities live in each point's data, so they carry over between frames.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridSurvivors_BackgroundGrid4 : SingletonMonoBehaviour<GridSurvivors_BackgroundGrid4> {
	/// <summary>
	/// Position is the rest spot in grid-local space that the spring pulls back to. The velocity
	/// fields carry each axis's spring velocity from frame to frame.
	/// </summary>
	private class GridPointData {
		public int X;
		public int Y;
		public GameObject GameobjectRef;
		public Vector3 Position;
		public float VelocityX;
		public float VelocityY;
		public float VelocityZ;
	}

	List<GridPointData> Points = new List<GridPointData>();

	public GameObject GridPointPrefab;

	public int Width = 10;
	public int Height = 10;
	public Vector2 DistanceBetweenGridPoints = new Vector2(1, 1);

	Vector3 alwaysPosition;

	Vector3 SprintDirection;
	public float SpringSpeed;

	private void Start() {
		SprintDirection = Vector3.back;

		// The arrays are sized from Width and Height at Start, so later changes to either are not
		// reflected in them.
		CubeArray = new GameObject[Width, Height];
		CubeArray2 = new GameObject[Width, Height];
		SphereArray = new GameObject[Width, Height];

		for (int x = 0; x < Width; x++) {
			for (int y = 0; y < Height; y++) {
				GameObject gridPoint = Instantiate(GridPointPrefab);
				gridPoint.transform.SetParent(transform);
				gridPoint.transform.localPosition = new Vector3(x * DistanceBetweenGridPoints.x, 0, y * DistanceBetweenGridPoints.y);

				var newGirdPointData = new GridPointData();
				newGirdPointData.X = x;
				newGirdPointData.Y = y;
				newGirdPointData.GameobjectRef = gridPoint;
				newGirdPointData.Position = new Vector3(gridPoint.transform.localPosition.x, gridPoint.transform.localPosition.y, gridPoint.transform.localPosition.z);

				Points.Add(newGirdPointData);

				// SphereArray[x, y] is the same object as Points[x * Height + y].
				SphereArray[x, y] = gridPoint;

				// CubeArray holds the link from (x, y) toward (x, y + 1), and CubeArray2 holds the
				// link toward (x + 1, y). Both start on the point with length 2 until
				// UpdateCubeLines reshapes them.
				GameObject CubeGo = GameObject.CreatePrimitive(PrimitiveType.Cube);
				CubeGo.transform.SetParent(transform);
				CubeGo.transform.localPosition = gridPoint.transform.localPosition;
				CubeGo.transform.localScale = new Vector3(0.2f, 0.2f, 2.0f);
				CubeArray[x, y] = CubeGo;

				GameObject CubeGo2 = GameObject.CreatePrimitive(PrimitiveType.Cube);
				CubeGo2.transform.SetParent(transform);
				CubeGo2.transform.localPosition = gridPoint.transform.localPosition;
				CubeGo2.transform.localScale = new Vector3(0.2f, 0.2f, 2.0f);
				CubeArray2[x, y] = CubeGo2;
			}
		}
	}

	GameObject[,] CubeArray;
	GameObject[,] CubeArray2;
	GameObject[,] SphereArray;

	/// <summary>
	/// Each link cube is placed on its point, its local z scale is set to the distance to its
	/// neighbour, and LookAt turns that z axis toward the neighbour.
	/// </summary>
	void UpdateCubeLines() {
		// Each link is skipped only where its neighbour is missing, so the x + 1 and y + 1 lookups
		// stay in range while the last column and row keep their other link.
		for (int x = 0; x < Width; x++) {
			for (int y = 0; y < Height; y++) {
				if (y < Height - 1) {
					float Dist = Vector3.Distance(SphereArray[x, y].transform.localPosition, SphereArray[x, y + 1].transform.localPosition);

					GameObject Cube = CubeArray[x, y];
					Cube.transform.localPosition = SphereArray[x, y].transform.localPosition;

					Cube.transform.localScale = new Vector3(0.2f, 0.2f, Dist);
					Cube.transform.LookAt(SphereArray[x, y + 1].transform);
				}

				if (x < Width - 1) {
					float Dist = Vector3.Distance(SphereArray[x, y].transform.localPosition, SphereArray[x + 1, y].transform.localPosition);

					GameObject Cube = CubeArray2[x, y];
					Cube.transform.localPosition = SphereArray[x, y].transform.localPosition;

					Cube.transform.localScale = new Vector3(0.2f, 0.2f, Dist);
					Cube.transform.LookAt(SphereArray[x + 1, y].transform);
				}
			}
		}
	}

	public float SprintgDistance = 1;
	public float smoothTime = 0.3F;

	Vector3 velocity = Vector3.zero;

	/// <summary>
	/// Active pushes, one per Space press, each removed once its Force reaches zero.
	/// </summary>
	List<GridForceData> Forces = new List<GridForceData>();
	public float ForceStrength = 5.0f;
	public float ForceTimer = 0.1f;
	public float ForceRadius = 10.0f;

	public float VerticalForce = 200.0f;

	private class GridForceData {
		public Vector3 Position;
		public float Force;
		public float Timer;
		public float AccumulatedForce;
		public float Radius;
	}

	/// <summary>
	/// This is the Force lost per second. ForceStrength 5 with decay 50 gives a push lasting about
	/// 0.1 s, around six frames at 60 fps.
	/// </summary>
	public float ForceDecayStrength = 50.0f;

	private void Update() {
		UpdateShip();

		// Height is set to 0 so that distance to the grid is measured in the plane.
		Vector3 PlayerShipPos = new Vector3(PlayerShip.transform.position.x, 0.0f, PlayerShip.transform.position.z);

		if (Input.GetKeyDown(KeyCode.Space)) {
			Forces.Add(new GridForceData() { Force = ForceStrength, Position = PlayerShipPos, Timer = ForceTimer, Radius = ForceRadius });
		}

		for (int i = 0; i < Forces.Count; i++) {
			float Force = Forces[i].Force * Time.deltaTime;
			float Ratio = Forces[i].Timer / Forces[i].Timer;

			for (int j = 0; j < Points.Count; j++) {
				// dist becomes a closeness from 0 to 1, with 1 at the force centre and 0 at or
				// beyond Radius; radius 10 and distance 4 give 0.6.
				float dist = Vector3.Distance(Points[j].GameobjectRef.transform.position, Forces[i].Position);
				dist /= Forces[i].Radius;
				dist = 1.0f - Mathf.Clamp(dist, 0, 1.0f);

				// This is the unit direction away from the force; a point exactly at the centre
				// gets a zero vector and is only lifted.
				Vector3 dir = (Points[j].GameobjectRef.transform.position - Forces[i].Position).normalized;

				// One weight from the curve scales both the outward push and the lift.
				float ratio = VerticalRatioCurve.Evaluate(dist);
				Points[j].GameobjectRef.transform.localPosition += dir * Force * ratio;
				Points[j].GameobjectRef.transform.localPosition += Vector3.up * VerticalForce * Time.deltaTime * ratio;
			}

			// Decay comes after the push, so every force acts for at least one frame.
			Forces[i].Force -= Time.deltaTime * ForceDecayStrength;
			if (Forces[i].Force <= 0) {
				Forces.RemoveAt(i);
				i--;
			}
		}

		// One parameter set is built per frame from this frame's deltaTime and shared by every
		// point and axis.
		var springParams = new SpringUtils.tDampedSpringMotionParams();
		SpringUtils.CalcDampedSpringMotionParams(ref springParams, Time.deltaTime, Frequence, DampingRatio);

		for (int i = 0; i < Points.Count; i++) {
			float valueX = Points[i].GameobjectRef.transform.localPosition.x;
			float valueY = Points[i].GameobjectRef.transform.localPosition.y;
			float valueZ = Points[i].GameobjectRef.transform.localPosition.z;

			// Each axis moves toward its rest coordinate using its own stored velocity, which the
			// ref argument updates in place.
			SpringUtils.UpdateDampedSpringMotion(ref valueX, ref Points[i].VelocityX, Points[i].Position.x, springParams);
			SpringUtils.UpdateDampedSpringMotion(ref valueY, ref Points[i].VelocityY, Points[i].Position.y, springParams);
			SpringUtils.UpdateDampedSpringMotion(ref valueZ, ref Points[i].VelocityZ, Points[i].Position.z, springParams);

			Points[i].GameobjectRef.transform.localPosition = new Vector3(valueX, valueY, valueZ);
		}

		// This runs last so the cubes follow this frame's final positions.
		UpdateCubeLines();
	}

	/// <summary>
	/// Sums the held keys into CurrentDirection without normalising and keeps the camera 30 units
	/// above the ship.
	/// </summary>
	void UpdateShip() {
		Vector3 result = Vector3.zero;
		if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) {
			result = result + Vector3.left;
		}
		if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) {
			result = result + Vector3.right;
		}
		if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) {
			result = result + Vector3.forward;
		}
		if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) {
			result = result + Vector3.back;
		}

		CurrentDirection = result;

		CameraRef.transform.position = PlayerShip.transform.position + new Vector3(0, 30.0f, 0);
	}

	private void FixedUpdate() {
		PlayerShip.GetComponent<Rigidbody>().velocity = CurrentDirection * MovementSpeed * Time.fixedDeltaTime;
	}

	public GameObject CameraRef;
	public GameObject PlayerShip;
	public Vector3 CurrentDirection;
	public float MovementSpeed;

	/// <summary>
	/// The spring frequency and damping ratio passed to SpringUtils each frame.
	/// </summary>
	public float Frequence;
	public float DampingRatio;

	private Vector3 TargetPoint;
	private float TargetPosition;

	/// <summary>
	/// Sampled with the 0 to 1 closeness from the force loop.
	/// </summary>
	public AnimationCurve VerticalRatioCurve;
}
