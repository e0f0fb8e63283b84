/*
 * Splits a projectile once the base class's DistanceTravel reaches SplitDistance. Each minion is
 * turned SplitAngle to one side of the current velocity around the vertical axis, given the same
 * speed, moved under the player's projectile holder and activated.
 */
using System.Collections;
using UnityEngine;

public class SplittingProjectile : Projectile
{
    [SerializeField] private Rigidbody _rb = null;
    public float SplitDistance;
    public float SplitAngle;
    [SerializeField] private Transform[] _minions = null;

    protected override void Start()
    {
        base.Start();
        StartCoroutine(TrackingDistance());
    }

    private IEnumerator TrackingDistance()
    {
        yield return new WaitUntil(() => DistanceTravel >= SplitDistance);
        Split();
    }

    private void Split()
    {
        for (int i = 0; i < _minions.Length; i++)
        {
            var dir = Vector3.right;
            // Even indices turn by +SplitAngle and odd ones by -SplitAngle; with an angle of 30
            // and four minions, 0 and 2 go at +30° and 1 and 3 go at -30°.
            if (i % 2 == 0)
            {
                dir = Quaternion.AngleAxis(SplitAngle, Vector3.up) * _rb.velocity.normalized;
            }
            else
            {
                dir = Quaternion.AngleAxis(-SplitAngle, Vector3.up) * _rb.velocity.normalized;
            }
            _minions[i].rotation = Quaternion.LookRotation(dir);
            _minions[i].GetComponent<Rigidbody>().velocity = dir * _rb.velocity.magnitude;
            _minions[i].SetParent(PlayerShip.Instance.ProjectileHolder);
            _minions[i].gameObject.SetActive(true);
        }
    }
}
