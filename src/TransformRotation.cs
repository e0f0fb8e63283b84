/*
 * Spins the object continuously: each axis's speed is scaled by a random multiplier drawn once in
 * Start, and the accumulated Euler angles become the local rotation every frame.
 */
using UnityEngine;

public class TransformRotation : MonoBehaviour {
  public Vector3 AnglesSpeed;
  public Vector3 RandomMultiplerPerAngleMin = new Vector3(1, 1, 1);
  public Vector3 RandomMultiplerPerAngleMax = new Vector3(1, 1, 1);

  private Vector3 FinalAngles;
  private Vector3 FinalMultipliers;

  private void Start() {
    // The float overload can return either bound, and the default 1..1 range leaves speeds
    // unscaled.
    FinalMultipliers.x = Random.Range(RandomMultiplerPerAngleMin.x, RandomMultiplerPerAngleMax.x);
    FinalMultipliers.y = Random.Range(RandomMultiplerPerAngleMin.y, RandomMultiplerPerAngleMax.y);
    FinalMultipliers.z = Random.Range(RandomMultiplerPerAngleMin.z, RandomMultiplerPerAngleMax.z);
  }

  // Update is called once per frame
  void Update() {
    FinalAngles.x += AnglesSpeed.x * FinalMultipliers.x * Time.deltaTime;
    FinalAngles.y += AnglesSpeed.y * FinalMultipliers.y * Time.deltaTime;
    FinalAngles.z += AnglesSpeed.z * FinalMultipliers.z * Time.deltaTime;
    // Angles accumulate from zero, so any rotation set in the editor is replaced on the first
    // frame.
    transform.localRotation = Quaternion.Euler(FinalAngles);
  }
}
