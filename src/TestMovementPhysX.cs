using UnityEngine;

/// <summary>
/// Drives the rigidbody straight toward the world origin each physics step.
/// </summary>
public class TestMovementPhysX : MonoBehaviour
{
    public Rigidbody RigidBodyRef;
    public float MovementSpeed;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void FixedUpdate()
    {
        Vector3 dir = (Vector3.zero - transform.position);

        // The speed is also multiplied by fixedDeltaTime, so MovementSpeed is scaled by the
        // physics step.
        RigidBodyRef.velocity = dir.normalized * MovementSpeed * Time.fixedDeltaTime;
    }
}
