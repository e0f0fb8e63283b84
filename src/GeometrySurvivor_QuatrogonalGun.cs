/*
 * Every FireRate[UpgradeLevel] seconds, fires four projectiles along the diagonals of the XZ
 * plane. Each one spawns LaunchRadius units out and moves at the level's speed times the global
 * game speed.
 */
using System.Collections.Generic;
using UnityEngine;


public class GeometrySurvivor_QuatrogonalGun : ShipUpgrades
{
    public GameObject ProjectilePrefab;
    public float[] Speed;
    public float[] FireRate;
    public float LaunchRadius;
    private float Timer;

    // Update is called once per frame
    void Update()
    {
        Timer -= Time.deltaTime;
        if (Timer <= 0)
        {
            // The interval is read again at each shot, so an upgrade takes effect from the next
            // reload.
            Timer = FireRate[UpgradeLevel];

            List<Vector3> directions = new List<Vector3>();
            directions.Add((Vector3.forward + Vector3.right).normalized);
            directions.Add((Vector3.right + Vector3.back).normalized);
            directions.Add((Vector3.back + Vector3.left).normalized);
            directions.Add((Vector3.left + Vector3.forward).normalized);

            for (int i = 0; i < directions.Count; i++)
            {
                Vector3 launchDir = LaunchRadius * (directions[i]);
                GameObject projectile = Instantiate(ProjectilePrefab, transform.position + launchDir, Quaternion.identity);
                projectile.GetComponent<Rigidbody>().velocity = (directions[i]) * Speed[UpgradeLevel] * SingletonMonoBehaviour<GameSpeed>.Instance.GlobalGameSpeedMultiplier;
                projectile.GetComponent<Projectile>().RootCenter.transform.LookAt(transform.position + (launchDir));
                // The four directions give yaws of 45°, 135°, −135° and −45° about Y, which
                // RootCenter takes as its local rotation.
                float angle = Vector3.SignedAngle(Vector3.forward, launchDir, Vector3.up);
                projectile.GetComponent<Projectile>().RootCenter.transform.localRotation = Quaternion.Euler(0f, angle, 0f);
            }
        }
    }
}
