/*
 * Spins the object about its local axes: Start picks one random multiplier per axis between the
 * Min and Max vectors. Each frame Update adds speed times multiplier times frame time to the
 * accumulated Euler angles, which then replace the local rotation outright.
 */
using UnityEngine;

public class ScaleAnimation : MonoBehaviour
{
    public Vector3 AnglesSpeed;
    public Vector3 RandomMultiplerPerAngleMin = new Vector3(1f,1f,1f);
    public Vector3 RandomMultiplerPerAngleMax = new Vector3(1f,1f,1f);
    /// <summary>
    /// Accumulated in degrees and never wrapped, since Quaternion.Euler accepts angles of any size.
    /// </summary>
    Vector3 FinalAngles;
    Vector3 FinalMultipliers;
    // Start is called before the first frame update
    void Start()
    {        
        FinalMultipliers.x = Random.Range(RandomMultiplerPerAngleMin.x, RandomMultiplerPerAngleMax.x);
        FinalMultipliers.y = Random.Range(RandomMultiplerPerAngleMin.y, RandomMultiplerPerAngleMax.y);
        FinalMultipliers.z = Random.Range(RandomMultiplerPerAngleMin.z, RandomMultiplerPerAngleMax.z);
    }

    // Update is called once per frame
    void Update()
    {        
        FinalAngles.x += AnglesSpeed.x * FinalMultipliers.x * Time.deltaTime;   
        FinalAngles.y += AnglesSpeed.y * FinalMultipliers.y * Time.deltaTime;   
        FinalAngles.z += AnglesSpeed.z * FinalMultipliers.z * Time.deltaTime;   
        
        transform.localRotation = Quaternion.Euler(FinalAngles);
    }
}
