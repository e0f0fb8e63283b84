/*
 * Every FireRate seconds, throws one projectile in a random direction on the XZ plane. It spawns
 * LaunchRadius units out from this object and is turned to face outward.
 */
using UnityEngine;

public class NinjaStarsWeapon : ShipUpgrades
{
    public GameObject ProjectilePrefab;
    public float Speed;
    public float FireRate;
    public float LaunchRadius;
    private float Timer;
    
    void Start()
    {
      
    }

    // Update is called once per frame
    void Update()
    {
        Timer -= Time.deltaTime;
        if (Timer<=0)
        {
            Timer = FireRate;
            // X and Z are drawn from −1 to 1 and then normalized, so the spawn distance and speed
            // don't depend on the draw.
            float x = UnityEngine.Random.Range(-1f, 1f);
            float z = UnityEngine.Random.Range(-1f, 1f);
            Vector3 dir = new Vector3(x, 0f, z);
            Vector3 launchDir = LaunchRadius * (dir.normalized);
            GameObject projectile = Instantiate(ProjectilePrefab, transform.position+ launchDir, Quaternion.identity);
            projectile.GetComponent<Rigidbody>().velocity = (dir.normalized) * Speed;
            projectile.GetComponent<Projectile>().RootCenter.transform.LookAt( transform.position + (launchDir));
            float angle = Vector3.SignedAngle(Vector3.forward, launchDir, Vector3.up);
            projectile.GetComponent<Projectile>().RootCenter.transform.localRotation = Quaternion.Euler(0f, angle, 0f);
        }

    }
}
