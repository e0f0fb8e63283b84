/*
 * Drives an orb around an ellipse centered on the world origin, with semi-axis a along X and b
 * along Z, damaging any PlayerHealth it overlaps. It removes itself after _lifeSpan seconds plus
 * its trail's fade time.
 */
using System.Collections;
using UnityEngine;

public class EllipticalOrb : MonoBehaviour
{
    public float _lifeSpan;
    public float a = 2f;
    public float b = 1f;
    public float speed = 2f;
    public GameObject model;

    private Rigidbody _rb;
    private float _angle;

    private DamageInfo defaultDamageToPlayer = new DamageInfo(1, false, "Elliptical Orb");

    IEnumerator Start()
    {
        _rb = GetComponent<Rigidbody>();
        model.SetActive(false);
        GetComponent<Collider>().enabled = false;
        GetComponent<TrailRenderer>().enabled = false;
        // The first step carries the orb from its spawn point onto the ellipse at (a, 0, 0), so
        // the model, collider and trail stay off until that step has run.
        _rb.velocity = CalculateVelocity();
        _rb.AddTorque(UnityEngine.Random.onUnitSphere, ForceMode.VelocityChange);

        yield return new WaitForFixedUpdate();
        GetComponent<Collider>().enabled = true;
        model.SetActive(true);
        GetComponent<TrailRenderer>().enabled = true;

        yield return new WaitForSeconds(_lifeSpan);
        _rb.constraints = RigidbodyConstraints.FreezeAll;
        GetComponent<Collider>().enabled = false;
        model.SetActive(false);

        yield return new WaitForSeconds(GetComponent<TrailRenderer>().time);
        Destroy(gameObject);
    }

    private void FixedUpdate()
    {
        // _angle is in radians; with speed 2 one full loop takes about 3.14 s.
        _angle += speed * Time.fixedDeltaTime;
        _rb.velocity = CalculateVelocity();
    }

    Vector3 CalculateVelocity()
    {
        float x = a * Mathf.Cos(_angle);
        float z = b * Mathf.Sin(_angle);
        var direction = new Vector3(x, 0, z) - transform.position;
        // Dividing the offset to the next ellipse point by the step length makes the rigidbody
        // land on that point in exactly one physics step.
        return direction / Time.fixedDeltaTime;
    }

    void OnTriggerStay(Collider other)
    {
        PlayerHealth player = other.GetComponent<PlayerHealth>();
        if (player != null)
        {
            player.TakeDamage(defaultDamageToPlayer);
        }
    }
}
