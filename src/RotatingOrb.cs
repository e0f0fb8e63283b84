using DG.Tweening;
using System.Collections;
using UnityEngine;

/*
 * The Attacks should not be evaded but to kill the enemy
 * They should not follow the player ship but try to hit some junction
 * or just out of sight of the player. 
 */
public class RotatingOrb : MonoBehaviour
{
    [SerializeField] private float _movementSpeed;
    [SerializeField] private float _lifeSpan = 60;
    [SerializeField] private float _radius = 9;

    [SerializeField] private float _fluctuationAmplitude = 1;
    [SerializeField] private float _fluctuationFrequency = 0.5f;
[ColorUsage(true, true)]
    public Color EmmissiveColor = Color.white;
    public Color PrimaryColor = Color.white;

    private float currentRadius;
    private float _timePassed = 0;
    private float _rotationSpeed = 0;
    private Vector3 _spawnPos;
    private DamageInfo defaultDamageToPlayer = new DamageInfo(1, false, "Orbiting Orb");
    private Rigidbody _rb;

    private IEnumerator Start()
    {
        ApplyColorOnMeshes();

        _rb = GetComponent<Rigidbody>();
        _spawnPos = this.transform.position;
        GetComponent<TrailRenderer>().enabled = false;
        // Angular speed in degrees per second is linear speed over radius.
        _rotationSpeed = _movementSpeed / _radius;

        // The object goes out of view so start the movement from where it will actually be
        currentRadius = _fluctuationAmplitude * Mathf.Sin(_fluctuationFrequency * _timePassed) + _radius;
        Vector3 position = new Vector3(currentRadius * Mathf.Cos(_timePassed * _rotationSpeed * Mathf.Deg2Rad), 0, currentRadius * Mathf.Sin(_timePassed * _rotationSpeed * Mathf.Deg2Rad));
        // The point is turned again by the same angle, so the orb goes round at twice
        // _rotationSpeed.
        position = Quaternion.AngleAxis(_timePassed * _rotationSpeed * Mathf.Deg2Rad, Vector3.up) * position;
        position += _spawnPos;
        this.transform.position = position;

        float offset = Time.fixedDeltaTime * 2;
        // Two fixed steps ahead, so the first Move aims slightly ahead of where the orb is.
        _timePassed += offset;
        GetComponent<TrailRenderer>().enabled = true;

        _rb.AddTorque(UnityEngine.Random.onUnitSphere, ForceMode.Impulse);
        yield return new WaitForSeconds(_lifeSpan);
        // Frozen and hidden, but kept alive for the trail's lifetime so the trail fades out.
        _rb.constraints = RigidbodyConstraints.FreezeAll;
        GetComponent<Collider>().enabled = false;
        GetComponentInChildren<MeshRenderer>().enabled = false;
        yield return new WaitForSeconds(GetComponent<TrailRenderer>().time);
        Destroy(this.gameObject);
    }

    private void FixedUpdate()
    {
        Move();
    }

    // X and Z are on the ground
    // Feels like the orb goes into a spiral.
    // Insted of a cylinder we set a sine simulation of the radius.
    // The x and z coordinates are still calculated w a sin and cos.
    // Ps. More radius more fast rotation speed needs to be.
    private void Move()
    {
        Vector3 position;
        float gameSpeed = SingletonMonoBehaviour<GameSpeed>.Instance.GlobalGameSpeedMultiplier;

        _timePassed += Time.fixedDeltaTime;
        currentRadius = _fluctuationAmplitude * Mathf.Sin(_fluctuationFrequency * _timePassed) + _radius;
        // Radius oscillates by _fluctuationAmplitude around _radius, e.g. 9 plus or minus 1,
        // giving the spiral.
        position = new Vector3(currentRadius * Mathf.Cos(_timePassed * _rotationSpeed * Mathf.Deg2Rad * gameSpeed), 0, currentRadius * Mathf.Sin(_timePassed * _rotationSpeed * Mathf.Deg2Rad * gameSpeed));
        position = Quaternion.AngleAxis(_timePassed * _rotationSpeed * Mathf.Deg2Rad * gameSpeed, Vector3.up) * position;
        position += _spawnPos;
        Vector3 dir = position - this.transform.position;
        // Velocity is proportional to how far behind the target point the orb is, so it trails the
        // target instead of jumping to it.
        _rb.velocity = dir * _movementSpeed * gameSpeed;
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerHealth ph = other.GetComponent<PlayerHealth>();
        if (ph != null)
        {
           ph.TakeDamage(defaultDamageToPlayer);
        }
    }

    public void ApplyColorOnMeshes()
    {
        // A property block sets the colors for this renderer without making a new material
        // instance.
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetColor("_BaseColor", PrimaryColor);
        block.SetColor("_EmissionColor", EmmissiveColor);
        GetComponentInChildren<MeshRenderer>().SetPropertyBlock(block);
    }
}
