/*
 * Fires two projectiles every FireRate[UpgradeLevel] seconds, along the forward diagonals when
 * IsFront is set and along the backward diagonals otherwise. Each one spawns LaunchRadius units
 * out along its direction, moves at the level's speed times the global game speed, and has its
 * RootCenter turned toward that direction.
 */
using System.Collections.Generic;
using UnityEngine;


public class GeometrySurvivor_LazerBeam : ShipUpgrades
{

    public GameObject ProjectilePrefab;
    public Vector3 Direction;
    public float[] Speed;
    public float[] FireRate;
    public float LaunchRadius;
    private float Timer;
    public bool IsFront;

    // Update is called once per frame
    void Update()
    {
        Timer -= Time.deltaTime;
        // Timer starts at 0, so the first pair fires on the first frame.
        if (Timer <= 0)
        {
            Timer = FireRate[UpgradeLevel];

            List<Vector3> directions = new List<Vector3>();

            if(IsFront)
            {
                directions.Add((Vector3.forward + Vector3.right).normalized);
                directions.Add((Vector3.left + Vector3.forward).normalized);
            }
            else
            {
                directions.Add((Vector3.right + Vector3.back).normalized);
                directions.Add((Vector3.back + Vector3.left).normalized);
            }

            for (int i = 0; i < directions.Count; i++)
            {
                Vector3 norDir = directions[i];
                Vector3 launchDir = LaunchRadius * (norDir);
                GameObject projectile = Instantiate(ProjectilePrefab, transform.position + launchDir, Quaternion.identity);
                projectile.GetComponent<Rigidbody>().velocity = (norDir) * Speed[UpgradeLevel] * SingletonMonoBehaviour<GameSpeed>.Instance.GlobalGameSpeedMultiplier;
                projectile.GetComponent<Projectile>().RootCenter.transform.LookAt(transform.position + (launchDir));
                // This is the yaw about Y measured from +Z: the forward-right diagonal (0.707, 0,
                // 0.707) gives 45°, and forward-left gives −45°.
                float angle = Vector3.SignedAngle(Vector3.forward, launchDir, Vector3.up);
                projectile.GetComponent<Projectile>().RootCenter.transform.localRotation = Quaternion.Euler(0f, angle, 0f);
            }
        }
    }
}
