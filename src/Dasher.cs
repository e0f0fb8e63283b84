/*
 * Chases the player at normal speed until it is within _activationRange and _mainCooldown seconds
 * have passed, then runs MultiDash. MultiDash repeats a cycle: shake in place, dash toward the
 * player's position at that moment, pause. _isMultiDashing hands control of the rigidbody velocity
 * from ApplyFixedUpdateMovement to the coroutines and back. It also holds _timePassed at zero, so
 * the cooldown counts from the end of a multidash.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

//Stands still -> MultiDash Towards last knwon player position -> Stands Still -> etc
public class Dasher : Movement_Base
{
    [Header("Basic Dash Specs")]
    [SerializeField] private float _dashingSpeedMultiplier = 3f;
    [SerializeField] private float _activationRange = 4; //targeting state is always on if varible is out of arena
    [SerializeField] private float _dashingDuration = 6;
    [SerializeField] private float _mainCooldown = 3;
    [SerializeField] float _shakeDuration = 0.75f;

    [Header("Multidash Specs")]
    [SerializeField] private int _numberOfDashes = 2;
    [SerializeField] private float _betweenDashesCooldown = 1;

    private float _timePassed;
    private bool _isMultiDashing;

    public override void ApplyFixedUpdateMovement()
    {        
        Vector3 playerPos = WaveSpawner.Instance.PlayerShip.transform.position;
        bool close = Vector3.Distance(playerPos, transform.position) <= _activationRange;

        if (_isMultiDashing)
        {
            _timePassed = 0;
        }
        else
        {
            _timePassed += Time.fixedDeltaTime;
        }


        // The !_isMultiDashing check means a new MultiDash starts only when none is running.
        if (close && _timePassed >= _mainCooldown && !_isMultiDashing)
        {
            StartCoroutine(MultiDash());
        }

        if (!_isMultiDashing)
        {
            Vector3 directionTowardsLastPlayerPos = (playerPos - transform.position).normalized;
            ShipOwnerRef.RigidBodyRef.velocity = directionTowardsLastPlayerPos * MovementSpeed * CursedSpeedMultiplier;
        }
    }

    IEnumerator MultiDash()
    {
        _isMultiDashing = true;

        for (int i = 0; i < _numberOfDashes; i++)
        {       
            // The shake only offsets the transform; the loop below keeps velocity at zero for the
            // same duration.
            transform.DOShakePosition(_shakeDuration, .3f, 20, 45f, false, false);

            float timePassed = 0;
            while (timePassed < _shakeDuration)
            {
                ShipOwnerRef.RigidBodyRef.velocity = Vector3.zero;
                yield return new WaitForFixedUpdate();
                timePassed += Time.fixedDeltaTime;
            }

            // The direction is read once after the shake and held for the whole dash, so the
            // player can sidestep it.
            Vector3 directionTowardsLastPlayerPos = (WaveSpawner.Instance.PlayerShip.transform.position - transform.position).normalized;
            yield return StartCoroutine(Dashing(directionTowardsLastPlayerPos));

            timePassed = 0;
            // The pause is shortened by the shake time. With defaults, 1 - 0.75 = 0.25 s of
            // standing still plus the next 0.75 s shake gives 1 s between dash starts. This pause
            // also runs after the last dash.
            while (timePassed < _betweenDashesCooldown - _shakeDuration)
            {
                ShipOwnerRef.RigidBodyRef.velocity = Vector3.zero;
                yield return new WaitForFixedUpdate();
                timePassed += Time.fixedDeltaTime;
            }            
        }

        _isMultiDashing = false;
    }

    IEnumerator Dashing(Vector3 directionTowardsLastPlayerPos)
    {
        float timePassed = 0;
        while (timePassed < _dashingDuration)
        {
            ShipOwnerRef.RigidBodyRef.velocity = directionTowardsLastPlayerPos * MovementSpeed * _dashingSpeedMultiplier * CursedSpeedMultiplier;
            timePassed += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
    }

    private void OnDestroy()
    {
        // Stops the dash coroutines and the shake tween on this transform so neither keeps driving
        // it once the object is destroyed.
        StopAllCoroutines();
        DOTween.Kill(transform);
    }
}
