/*
 * Builds a Width by Height grid of point objects on the local XZ plane, steers a player ship from
 * the keyboard with a camera held above it, and on Space pulls nearby points toward the ship
 * before they ease back to rest. DropEffect records each caught point's start and target in a
 * DisplacementEffectData and raises the point's Counter. Update advances every effect, and when an
 * effect finishes it lowers those Counters and is removed. A point whose Counter falls to zero
 * then eases over 0.4 s from where it is to its rest Position, shaped by CurveTest. Overlapping
 * pulses therefore keep a point displaced until the last one ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridSurvivors_BackgroundGrid3 : SingletonMonoBehaviour<GridSurvivors_BackgroundGrid3> {
	/// <summary>
	/// Per-point state. Position is the rest spot in grid-local XZ, with the Vector2 y holding
	/// local z. Counter counts the effects holding the point, and LastCounter is the previous
	/// frame's value, so Update can catch the moment it falls to zero.
	/// </summary>
	private class GridPointData {
		public int X;
		public int Y;
		public GameObject GameobjectRef;
		public Vector2 Position;
		public bool IsInterpolating;

		public Vector2 AnimationPointStart;
		public Vector2 AnimationPointEnd;
		public float AnimationTimeStarted;
		public float AnimationTimeLength;
		public InterpolationTypeId InterpolationId;

		public int Counter;
		public int LastCounter;
	}

	/// <summary>
	/// Start fills this with x outer and y inner, so point (x, y) sits at index x * Height + y;
	/// with Height 10, point (2, 3) is index 23.
	/// </summary>
	List<GridPointData> Points = new List<GridPointData>();

	private void Start() {
		for (int x = 0; x < Width; x++) {
			for (int y = 0; y < Height; y++) {
				GameObject gridPoint = Instantiate(GridPointPrefab);
				gridPoint.transform.SetParent(transform);
				// Points sit at height 0; a spacing of (1.5, 2) puts point (2, 3) at (3, 0, 6).
				gridPoint.transform.localPosition = new Vector3(x * DistanceBetweenGridPoints.x, 0, y * DistanceBetweenGridPoints.y);

				var newGirdPointData = new GridPointData();
				newGirdPointData.X = x;
				newGirdPointData.Y = y;
				newGirdPointData.GameobjectRef = gridPoint;
				newGirdPointData.Position = new Vector2(gridPoint.transform.localPosition.x, gridPoint.transform.localPosition.z);

				Points.Add(newGirdPointData);
			}
		}
	}

	/// <summary>
	/// Sums the held keys into CurrentDirection without normalising, so opposite keys cancel and a
	/// diagonal has length about 1.41. The camera is then put 30 units above the ship.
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
		// MovementSpeed 500 with a 0.02 s fixed step gives 10 units per second.
		PlayerShip.GetComponent<Rigidbody>().velocity = CurrentDirection * MovementSpeed * Time.fixedDeltaTime;
	}

	public float SnapBackMovementSpeed = 1.0f;

	/// <summary>
	/// A new effect raises Counter and a finishing one lowers it before the point loop runs, so the
	/// return starts in the same frame the last effect ends.
	/// </summary>
	private void Update() {
		UpdateShip();

		if (Input.GetKeyDown(KeyCode.Space)) {
			DropEffect(PlayerShip.transform.position.x, PlayerShip.transform.position.z);
		}

		for (int i = 0; i < ActiveEffects.Count; i++) {
			ActiveEffects[i].Update();

			if (ActiveEffects[i].IsFinished) {
				// Stepping i back keeps the element that slides into this slot from being skipped.
				ActiveEffects.RemoveAt(i);
				i--;
			}
		}

		for (int i = 0; i < Points.Count; i++) {
			Vector2 currentPos = new Vector2(Points[i].GameobjectRef.transform.localPosition.x, Points[i].GameobjectRef.transform.localPosition.z);

			// Only the frame where Counter drops from positive to zero starts the return, so
			// overlapping effects hold the point until the last one ends.
			if (Points[i].Counter == 0 && Points[i].LastCounter > 0) {
				Points[i].IsInterpolating = true;
				Points[i].AnimationTimeLength = 0.4f;
				Points[i].AnimationTimeStarted = Time.time;
				Points[i].AnimationPointStart = new Vector2(Points[i].GameobjectRef.transform.localPosition.x, Points[i].GameobjectRef.transform.localPosition.z);
				Points[i].AnimationPointEnd = Points[i].Position;
			}

			if (Points[i].IsInterpolating) {
				// Started at 1.0 s and now 1.2 s gives timeT 0.5, which CurveTest maps to the
				// blend weight.
				float timeT = (Time.time - Points[i].AnimationTimeStarted) / Points[i].AnimationTimeLength;

				float timeTResult = CurveTest.Evaluate(timeT);

				Vector2 result = Points[i].AnimationPointStart + (Points[i].AnimationPointEnd - Points[i].AnimationPointStart) * timeTResult;
				Points[i].GameobjectRef.transform.localPosition = new Vector3(result.x, 0, result.y);
				// The frame that reaches timeT 1 still writes its position before interpolation
				// stops.
				if (timeT >= 1) {
					Points[i].IsInterpolating = false;
				}
			}
			Points[i].LastCounter = Points[i].Counter;
		}
	}

	/// <summary>
	/// Clamps time to 0..1 and bends it into an overshooting spring: time 0 gives from, time 1
	/// gives to, and time 0.5 lands about 1.05 of the way, past to.
	/// </summary>
	public static float Spring(float from, float to, float time) {
		time = Mathf.Clamp01(time);
		time = (Mathf.Sin(time * Mathf.PI * (0.2f + 2.5f * time * time * time)) * Mathf.Pow(1f - time, 2.2f) + time) * (1f + (1.2f * (1f - time)));
		return from + (to - from) * time;
	}

	/// <summary>
	/// One Space press. The three lists run in parallel, so entry i of each belongs to the same
	/// point.
	/// </summary>
	private class DisplacementEffectData {
		public float AnimationInLength = 0.4f;
		public float AnimationLengthOut = 0.4f;

		public InterpolationTypeId InterpolationStyleIn;
		public InterpolationTypeId InterpolationStyleOut;

		public List<GridPointData> GridPointsAffected = new List<GridPointData>();
		public List<Vector2> GridAnimateFrom = new List<Vector2>();
		public List<Vector2> GridAnimateTo = new List<Vector2>();
		public float Radius;

		public float TimeStarted;
		public bool IsFinished { get; private set; } = false;

		public void Update() {
			// Unscaled time matches TimeStarted, so the pulse ignores Time.timeScale, while the
			// return in Update runs on scaled Time.time.
			float time = (Time.unscaledTime) - TimeStarted;

			IsFinished = time >= AnimationInLength;

			for (int i = 0; i < GridPointsAffected.Count; i++) {
				Vector2 Value = Vector2.zero;

				Value = Interpolations.GetValue(GridAnimateFrom[i], GridAnimateTo[i], InterpolationStyleIn, TimeStarted,
				AnimationInLength, 0f);

				// The position comes from From, To and the effect's timing, not from where the
				// point is. Where effects overlap on a point, the one later in ActiveEffects
				// writes last.
				GridPointsAffected[i].GameobjectRef.transform.localPosition = new Vector3(Value.x, 0, Value.y);

				if (IsFinished) {
					// This runs once per point, since Update removes the effect in the same frame
					// it finishes.
					GridPointsAffected[i].Counter--;
				}
			}
		}
	}

	List<DisplacementEffectData> ActiveEffects = new List<DisplacementEffectData>();

	private void DropEffect(float x, float z) {
		// The ship's world position is taken into the grid's space, where Position and the
		// animations live.
		Vector2 pos = new Vector2(x - transform.position.x, z - transform.position.z);
		var displacementEffectData = new DisplacementEffectData();
		displacementEffectData.Radius = EffectRadiusDistance;
		displacementEffectData.AnimationInLength = AnimationLength;
		displacementEffectData.InterpolationStyleIn = InterpolationStyle;
		displacementEffectData.AnimationLengthOut = AnimationLengthOut;
		displacementEffectData.InterpolationStyleOut = InterpolationStyleOut;
		displacementEffectData.TimeStarted = Time.unscaledTime;
		ActiveEffects.Add(displacementEffectData);

		for (int i = 0; i < Points.Count; i++) {
			Vector2 currentPos = new Vector2(
				Points[i].GameobjectRef.transform.localPosition.x,
				Points[i].GameobjectRef.transform.localPosition.z);

			// Distance is taken from the rest Position, so a point that is already displaced is
			// chosen by where it belongs.
			float dist = Vector2.Distance(Points[i].Position, pos);
			// No need to do anything if we're too far away
			if (dist > EffectRadiusDistance) continue;

			displacementEffectData.GridPointsAffected.Add(Points[i]);
			Points[i].Counter++;
			// A return still easing back would overwrite this pulse every frame, so it stops here.
			Points[i].IsInterpolating = false;

			// value is 0 at the centre and 1 at the radius, and the target lies that fraction of
			// the way from pos to rest. Radius 5 and distance 2 give 0.4, pulling the point 60% of
			// the way toward pos.
			float value = dist / EffectRadiusDistance;
			value = Mathf.Clamp(value, 0, 1);

			Vector2 target = Vector2.Lerp(pos, Points[i].Position, (value));
			// Starting from the current position lets a pulse begin mid-return without a jump.
			displacementEffectData.GridAnimateFrom.Add(currentPos);
			displacementEffectData.GridAnimateTo.Add(target);
		}
	}

	public GameObject GridPointPrefab;

	public int Width;
	public int Height;
	public Vector2 DistanceBetweenGridPoints;

	/// <summary>
	/// This is copied into each effect when it drops, so a change affects only later effects.
	/// </summary>
	public float AnimationLength = 0.4f;
	public float AnimationLengthOut = 0.4f;

	public AnimationCurve CurveTest;

	public InterpolationTypeId InterpolationStyle;
	public InterpolationTypeId InterpolationStyleOut;
	public float EffectRadiusDistance;

	public GameObject CameraRef;
	public GameObject PlayerShip;
	/// <summary>
	/// UpdateShip writes this every frame and FixedUpdate reads it.
	/// </summary>
	public Vector3 CurrentDirection;
	public float MovementSpeed;
}
