using UnityEngine;

/// <summary>
/// Follows Target on X and Z only, with exponential smoothing.
/// </summary>
public class VampireCamera : MonoBehaviour
{
    public Transform Target;
    public float DeltaSpeed;
    public Vector3 Offset;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 cachedPos = transform.position;
        // The lerp factor scales with frame time, and values at 1 or above snap to the target.
        transform.position = Vector3.Lerp(transform.position, Target.transform.position + Offset, DeltaSpeed * Time.deltaTime);
        // Restores the original height, so Offset.y is ignored.
        transform.position = new Vector3(transform.position.x, cachedPos.y, transform.position.z);
    }
}
