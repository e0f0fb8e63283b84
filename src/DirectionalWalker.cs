/*
 * Moves a ship along a fixed direction set by SetSpecs, faces it, and applies "KillSelf" damage
 * once it leaves the arena. A ship spawned outside the arena is spared until it first enters, but
 * only for LIFESPAN_OUTSIDE_ARENA seconds.
 */
using UnityEngine;

//Walks towards Specified direction forever, Set by a spawning operation
public class DirectionalWalker : Movement_Base
{
    [SerializeField] private LayerMask _selfKillingLayers;
    [SerializeField] private Vector3 _direction = Vector3.zero;

    private readonly float LIFESPAN_OUTSIDE_ARENA = 10f; 
    private bool _hasEnterArenaOnce = true;

    private bool _startedOutsideArena;
    private float _timePassedOutsideArena;

    /// <summary>
    /// _direction is used as given, so its length scales the speed, and a zero vector leaves the
    /// ship standing still.
    /// </summary>
    public void SetSpecs(Vector3 dir, float standingStillDuration)
    {
        _direction = dir;
        ShipOwnerRef.StandStillOnSpawnDuration = standingStillDuration;
    }

    protected override void Start()
    {
        base.Start();
        _startedOutsideArena = Helpers.IsOutsideArena(transform.position);
        if (_startedOutsideArena)
        {
            _hasEnterArenaOnce = false;
        }
        else
        {
            _hasEnterArenaOnce = true;
        }
    }

    public override void ApplyFixedUpdateMovement()
    {
        ShipOwnerRef.RigidBodyRef.velocity = _direction * MovementSpeed * CursedSpeedMultiplier;

        if (!_hasEnterArenaOnce)
        {
            _timePassedOutsideArena += Time.fixedDeltaTime;
            // After 10 s outside without entering, damage is applied again on every later physics
            // step.
            if (_timePassedOutsideArena > LIFESPAN_OUTSIDE_ARENA)
            {
                ShipOwnerRef.TakeDamage(new DamageInfo(1, false, "KillSelf"));
            }
        }

        if (_startedOutsideArena && !Helpers.IsOutsideArena(transform.position))
        {
            _hasEnterArenaOnce = true;
            _startedOutsideArena = false;
        }

        // For ships that started inside, or after first entry, any step spent outside the arena
        // applies damage.
        if (Helpers.IsOutsideArena(transform.position) && _hasEnterArenaOnce)
        {
            ShipOwnerRef.TakeDamage(new DamageInfo(1, false, "KillSelf"));
        }
    }

    protected override void CustomLookAt()
    {
        transform.rotation = Quaternion.LookRotation(_direction);
    }
}
