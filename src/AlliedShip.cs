/*
 * A helper ship that deploys beside the player, flies to a random arena spot near the player, then
 * repeatedly sweeps a sonar and fires one missile at each enemy entity it picks within the aiming
 * radius, up to a target cap. MainOperation is the coroutine that runs this cycle while the
 * player's health is above zero. Update moves the model on its own to keep it between the minimum
 * and maximum distance from the player, and does nothing while _isGettingToInitialPosition or
 * _isTeleporting is set. Upgrading restarts the cycle with a new cap, and mutation changes the
 * model's colors and the missile explosions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;

// Goal: Destroy a number of enemies (max amount) with a salvo of missiles
public class AlliedShip : ShipUpgrades
{
    /// <summary>
    /// Starting target cap; Initialize copies it into _currentNumberOfEnemiesToShoot, and it is the
    /// base of the per-level formula in OnUpgradedToLevel.
    /// </summary>
    [Header("Allied Ship Specs")]
    [SerializeField] private int _baseNumberOfEnemiesToShoot;

    
    /// <summary>
    /// Added to the cap once for each level above 1, and also returned as the only number for the
    /// details description.
    /// </summary>
    [Header("Upgrading Percentages")]
    [SerializeField] private int _increaseNumberOfEnemiesToShoot = 10;

    /// <summary>
    /// Applied only when OnUpgradedToLevel receives MaxUpgrades; they replace the cooldown, aim
    /// time and cap outright.
    /// </summary>
    [Header("Evo Specs")]
    [SerializeField] private float _evoCooldown;
    [SerializeField] private float _evoAimDuration;
    [SerializeField] private int _evoEnemiesToShoot = 60;
    /// <summary>
    /// Multiplies the current _radiusAiming instead of setting a fixed value.
    /// </summary>
    [SerializeField] private float _evoRadiusMultiplier = 1.2f;

    
    /// <summary>
    /// Used as the missile explosion radius in place of _explosionRadius when IsMutated, with the
    /// explosion VFX forced on.
    /// </summary>
    [Header("Mutated Specs")]
    [SerializeField] private float _explosionRadiusMutated;
    
    [Header("Basic Functionality Specs")]
    [SerializeField] private GameObject _missilePrefab;
    [SerializeField] private GameObject _enemyMarker;
    /// <summary>
    /// Kept at zero scale except while aiming, when its X scale grows to _radiusAiming and it turns
    /// half a circle.
    /// </summary>
    [SerializeField] private Transform _sonar;
    /// <summary>
    /// The visible ship and the only transform that moves; MainOperation parents it under the
    /// player's projectile holder.
    /// </summary>
    [SerializeField] private Transform _model;
    [SerializeField] private float _cooldown;
    [SerializeField] private float _radiusAiming;
    /// <summary>
    /// Together with _maxDistanceFromPlayer this sets the band Update keeps the model in, and their
    /// average sets how far away the first position is.
    /// </summary>
    [SerializeField] private float _minDistanceFromPlayer;
    [SerializeField] private float _maxDistanceFromPlayer;
    [SerializeField] private float _movingToDesignatedPosDuration;
    [SerializeField] private float _deploymentDuration;
    /// <summary>
    /// Split evenly between shrinking before the jump and growing after it.
    /// </summary>
    [SerializeField] private float _teleportDeploymentDuration;
    [SerializeField] private float _movementSpeed;
    [SerializeField] private float _acceleration;
    /// <summary>
    /// Multiplies _originalSpeed while the sonar sweeps. Accelerate and Decelerate clamp to
    /// _movementSpeed, so the ship slows down during aiming.
    /// </summary>
    [SerializeField] private float _speedModifierWhileAiming;
    [SerializeField] private float _rotatingSpeed;
    /// <summary>
    /// Split as 10% sonar growth, 80% rotation and 10% shrink; zero or less skips aiming entirely.
    /// </summary>
    [SerializeField] private float _aimingDuration;
    [SerializeField] private LayerMask _aimingDetectableLayers;
    /// <summary>
    /// Wait after each missile below max level; the max level uses a random 0.1 to 0.3 seconds
    /// instead.
    /// </summary>
    [SerializeField] private float _firerate;
    [SerializeField] private float _explosionRadius;
    [SerializeField] private bool _hasExplosionVfx;
        
    [Header("Audio")]
    [SerializeField] private AudioClip _appearing;
    [SerializeField] private SoundFXEngineAudioClipData _aimingFX;
    [SerializeField] private AudioClip _shoot;
    public SoundFXEngineAudioClipData Shoot2Sfx;

    [Header("For Debugging")]
    [SerializeField] private int _currentNumberOfEnemiesToShoot;
    [SerializeField] private float _currentSpeed;
    /// <summary>
    /// After this many cycles the ship shrinks and destroys itself; int.MaxValue keeps that from
    /// happening in practice.
    /// </summary>
    [SerializeField] private int _numberOfTimesToDoMainOperation = int.MaxValue;
    /// <summary>
    /// Targets for the current salvo; Shooting clears it after firing, and so does an upgrade
    /// restart.
    /// </summary>
    [SerializeField] private List<Entity> _targetedEnemies = new List<Entity>();

    /// <summary>
    /// Starts true so Update leaves the model alone until the deploy and first move have finished.
    /// </summary>
    private bool _isGettingToInitialPosition = true;
    private bool _isTeleporting;
    private Vector3 _movementDirection = Vector3.forward;
    
    /// <summary>
    /// Speed captured in Initialize and restored after aiming and on reaching max level.
    /// </summary>
    private float _originalSpeed;
    
    public override void Initialize()
    {
        base.Initialize();

        // The sonar starts hidden and the cap starts from its base before the first cycle begins.
        _sonar.localScale = Vector3.zero;
        _currentNumberOfEnemiesToShoot = _baseNumberOfEnemiesToShoot;
        _originalSpeed = _movementSpeed;
    
        StartCoroutine(MainOperation());
    }
    
    public override void Mutate()
    {
        base.Mutate();

        // Every MeshRenderer under the model gets the player's mutated colors, with the emissive
        // color cut to a tenth.
        Renderer[] renderers = _model.GetComponentsInChildren<MeshRenderer>();
        Helpers.SetColor(renderers, PlayerShipRef.PrimaryMutatedColor, PlayerShipRef.EmmissiveMutatedColor *0.1f);
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);

        // Stops the running loop and tweens before restarting, so two MainOperation loops never
        // run at once; the model's move, scale and teleport tweens stop too.
        StopAllCoroutines();
        DOTween.Kill(transform);
        DOTween.Kill(_sonar);
        DOTween.Kill(_model);
        // A killed teleport sequence never reaches its OnComplete, so the flag is cleared here;
        // otherwise Update would stay idle.
        _isTeleporting = false;

        _sonar.localScale = Vector3.zero;

        if (newLevel == MaxUpgrades)
        {
            _cooldown = _evoCooldown;
            _aimingDuration = _evoAimDuration;
            _currentNumberOfEnemiesToShoot = _evoEnemiesToShoot;
            _radiusAiming *= _evoRadiusMultiplier;
            _movementSpeed = _originalSpeed;
        }
        else
        {
            // Level 1 gives the base cap. For example, base 5 and increase 10 at level 3 give 5 +
            // 2 * 10 = 25.
            _currentNumberOfEnemiesToShoot = _baseNumberOfEnemiesToShoot + ((newLevel - 1) * _increaseNumberOfEnemiesToShoot);
        }

        // Drops targets left from an interrupted salvo so the new cycle starts with an empty list.
        _targetedEnemies.Clear();
        
        StartCoroutine(MainOperation());
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        return new[] { (float) _increaseNumberOfEnemiesToShoot };
    }
    
    /// <summary>
    /// Stops the cycle, then shrinks the model over one second and disables the component when
    /// done, which also stops Update from moving it.
    /// </summary>
    public override void Disable()
    {
        StopAllCoroutines();
        _model.DOScale(0f, 1f).OnComplete(() => { enabled = false; });
    }

    private IEnumerator MainOperation()
    {
        Vector3 playerPos = PlayerShipRef.transform.position;
        // For example, a band of 4 to 8 gives distanceAvg 6 and distanceMod 3 for the
        // random-position helper.
        float distanceAvg = (_minDistanceFromPlayer + _maxDistanceFromPlayer) / 2f;
        float distanceMod = distanceAvg / 2f;
        Vector3 designatedPos = Helpers.GetRandomPosInsideArenaAroundPos(playerPos, distanceAvg, distanceMod);

        _isGettingToInitialPosition = true;
        Vector3 dir =  designatedPos - playerPos;
        // The model spawns 2 units from the player toward its destination, faces it, and starts at
        // zero scale.
        _model.SetParent(PlayerShipRef.ProjectileHolder);
        _model.position = playerPos + dir.normalized * 2;
        _model.LookAt(designatedPos);
        _model.localScale = Vector3.zero;
        // X grows over the first half, Z over the second half through its delay, and Y over the
        // first 30%, so all axes reach 1 at _deploymentDuration, which the wait below matches.
        _model.DOScaleX(1f, _deploymentDuration / 2f).SetEase(Ease.Linear);
        _model.DOScaleZ(1f, _deploymentDuration / 2f).SetEase(Ease.Linear).SetDelay(_deploymentDuration / 2f);
        _model.DOScaleY(1f, _deploymentDuration * 0.3f).SetEase(Ease.Linear);

        yield return new WaitForSeconds(_deploymentDuration);
        _model.DOMove(designatedPos, _movingToDesignatedPosDuration).SetEase(Ease.Linear);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(_appearing);

        // This wait matches the DOMove duration, so Update takes over movement only after the
        // model has arrived.
        yield return new WaitForSeconds(_movingToDesignatedPosDuration);
        _isGettingToInitialPosition = false;
        
        int mainOpCounter = 0;
        
        PlayerHealth playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();
        // When the player's health reaches zero the loop ends and the coroutine finishes, leaving
        // the ship in place.
        while (playerHealth.CurrentHealth > 0) 
        {
            if (_aimingDuration > 0)
            {
                _movementSpeed = _originalSpeed * _speedModifierWhileAiming;
                yield return AimingAnimation();
                _movementSpeed = _originalSpeed;
            }
            
            List<Entity> allEnemies = ECSManagerRef.GetAllEnemyShipsInRadius(_model.position, _radiusAiming + 0.7f); // Adding 0.7 since the origin of the player is at the middle of player ship and the the missile moving forward need to change direction soon
            for (int i = 0; i < allEnemies.Count; i++) 
            {
                // Targets are taken in the order the query returns them. For example, 40 enemies
                // found with a cap of 25 keeps the first 25.
                if (_targetedEnemies.Count >= _currentNumberOfEnemiesToShoot)
                {
                    break; 
                }
            
                _targetedEnemies.Add(allEnemies[i]);
            }
            
            // With nothing in range the cycle skips straight to the cooldown.
            if (_targetedEnemies.Count > 0)
            {
                MarkTargetedEnemies();
        
                yield return Shooting();
            }
            
            mainOpCounter++;
            // With no cooldown the loop still waits one physics step, so it never repeats within a
            // single frame.
            if (_cooldown > 0)
            {
                yield return new WaitForSeconds(_cooldown);
            }
            else
            {
                yield return new WaitForFixedUpdate();
            }

            if (mainOpCounter >= _numberOfTimesToDoMainOperation)
            {
                yield return new WaitForSeconds(0.3f);

                _model.DOScale(0, 0.5f);
                yield return new WaitForSeconds(0.5f);
                StopAllCoroutines();
                // The model sits under the projectile holder, so it goes with its own Destroy.
                Destroy(_model.gameObject);
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// For each target that still exists, a mark entity is added to its LinkedEntityGroup and
    /// parented to it, so the mark goes away with the enemy. Targets with CanBeTargeted false are
    /// removed from the list, and stepping i back keeps the next entry from being skipped. Targets
    /// that no longer exist stay in the list and are passed over by Shooting.
    /// </summary>
    private void MarkTargetedEnemies()
    {
        for (int i = 0; i < _targetedEnemies.Count; i++)
        {
            if (ECSManagerRef.EnemyShipExists(_targetedEnemies[i]))
            {
                LocalTransform lt = ECSManagerRef.EntityManager.GetComponentData<LocalTransform>(_targetedEnemies[i]);
                if (ECSManagerRef.EntityManager.GetComponentData<ECSEnemyShip_ComponentData>(_targetedEnemies[i]).CanBeTargeted)
                {
                    Entity alliedShipMark = ECSManagerRef.Spawn(ECSManagerRef.PrefabLibrarySingletonData.AlliedShipMark, Vector3.zero, Quaternion.Euler(90, 0, 0));
                    // The buffer is read after the spawn, whose structural change would invalidate
                    // a buffer read before it.
                    DynamicBuffer<LinkedEntityGroup> linkedEntityGroups = ECSManagerRef.EntityManager.GetBuffer<LinkedEntityGroup>(_targetedEnemies[i]);
            
                    linkedEntityGroups.Add(new LinkedEntityGroup() { Value = alliedShipMark });
                    ECSManagerRef.EntityManager.AddComponentData(alliedShipMark, new Parent(){Value = _targetedEnemies[i]});
                }
                else
                {
                    _targetedEnemies.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Fires one missile per listed target that still exists, waiting only after a shot is fired,
    /// so dead targets cost no time. The same WaitForSeconds object is reused for each shot below
    /// max level.
    /// </summary>
    private IEnumerator Shooting()
    {
        YieldInstruction firerate = new WaitForSeconds(_firerate);
        for (int i = 0; i < _targetedEnemies.Count; i++) 
        {
            if (ECSManagerRef.EnemyShipExists(_targetedEnemies[i]))
            {
                Missile missile = Instantiate(_missilePrefab, _model.position, Quaternion.identity).GetComponent<Missile>();
                // Specs start from the base explosion values, and mutation overrides the VFX flag
                // and the radius before they are handed to the missile.
                var specs = new Missile.TargetData(_targetedEnemies[i], _hasExplosionVfx, _explosionRadius);
                if (IsMutated)
                {
                    missile.IsMutated = true;
                    specs.HasExplosionVFX = true;
                    specs.ExplosionRadius = _explosionRadiusMutated;
                }
                missile.Specs = specs;
                missile.transform.SetParent(PlayerShipRef.ProjectileHolder);
                Shoot2Sfx.Play();

                if (UpgradeLevel == MaxUpgrades)
                {
                    yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
                }
                else
                {
                    yield return firerate;
                }
            }
        }
        _targetedEnemies.Clear();
    }

    /// <summary>
    /// For example, an aim duration of 2 gives 0.2 seconds of growth and 1.6 seconds of turning.
    /// The final 0.2-second shrink is started but not awaited, so MainOperation continues while the
    /// sonar closes.
    /// </summary>
    private IEnumerator AimingAnimation()
    {
        float timePassed = 0f;
        float scalingTime = _aimingDuration * 0.1f;
        _sonar.localScale = Vector3.one;
        _sonar.DOScaleX(_radiusAiming, scalingTime).SetEase(Ease.Linear);
        yield return new WaitForSeconds(scalingTime);

        float rotatingDuration = _aimingDuration * 0.8f;
        float startingAngle = _sonar.rotation.eulerAngles.y;
        
        _aimingFX.Play();
        
        while (timePassed < rotatingDuration) 
        {
            // Time is added after the yield, so the first frame sits at startingAngle and the last
            // reaches close to startingAngle + 180.
            float angle = Mathf.Lerp(startingAngle, startingAngle + 180f, timePassed / rotatingDuration);
            _sonar.eulerAngles = new Vector3(0f, angle, 0f);
            yield return null;
            timePassed += Time.deltaTime;
        }

        _sonar.DOScale(0f, scalingTime).SetEase(Ease.Linear);
    }

    private void Update()
    {
        if (_isGettingToInitialPosition || _isTeleporting)
        {
            return;
        }
        
        // Vector from the model to the player; its length is compared against the distance band.
        Vector3 distanceToPlayer = PlayerShipRef.transform.position - _model.position;
        bool closeToPlayer = distanceToPlayer.magnitude < _minDistanceFromPlayer;
        bool farFromPlayer = _maxDistanceFromPlayer < distanceToPlayer.magnitude;
        // Outside the band the ship speeds up toward _movementSpeed, and inside it slows toward
        // zero, so it comes to rest between the two distances.
        if (closeToPlayer || farFromPlayer)
        {
            Accelerate();
        }
        else if (_currentSpeed > _movementSpeed || (!closeToPlayer && !farFromPlayer))
        {
            Decelerate();
        }

        // When too close the ship moves straight away from the player. If it is also within 3
        // units of the arena border, it stops and teleports to the mirror point on the player's
        // other side. For example, player (0,0,0) and model (2,0,0) send it to (-2,0,0).
        if (closeToPlayer)
        {
            _movementDirection = -distanceToPlayer.normalized;
            if (Helpers.IsCloseToBoarder(_model.position, 3f))
            {
                _currentSpeed = 0;
                Teleport(PlayerShipRef.transform.position + distanceToPlayer);
            }
        }

        // When too far the ship heads straight for the player.
        if (farFromPlayer)
        {
            _movementDirection = distanceToPlayer.normalized;
        }
        
        // Turns the model's forward toward the direction pointing from the player to the model,
        // limited to _rotatingSpeed radians per second.
        Rotate(distanceToPlayer, _movementDirection);

        // The height component is zeroed so translation stays on the horizontal plane.
        _movementDirection.y = 0;
        _model.Translate(_movementDirection * (_currentSpeed * Time.deltaTime), Space.World);
    }

    private void Rotate(Vector3 playerPosLocal, Vector3 direction)
    {
        Vector3 newDirection = Vector3.RotateTowards(_model.forward, -playerPosLocal, this._rotatingSpeed*Time.deltaTime, 0.0f);
        
        _model.rotation = Quaternion.LookRotation(newDirection);
    }
    
    /// <summary>
    /// The model shrinks, jumps to targetPos facing away from the player, then grows back.
    /// Targeting the sequence at _model lets DOTween.Kill(_model) in OnUpgradedToLevel stop it.
    /// </summary>
    private void Teleport(Vector3 targetPos)
    {
        _isTeleporting = true;
        Sequence s = DOTween.Sequence();
        s.Append(_model.DOScale(0f, _teleportDeploymentDuration / 2f).SetEase(Ease.Linear));
        s.AppendCallback(() =>
        {
            _model.position = targetPos;
            _model.rotation = Quaternion.LookRotation(targetPos - PlayerShipRef.transform.position);
        } );
        s.Append(_model.DOScale(1f, _teleportDeploymentDuration / 2f).SetEase(Ease.Linear));
        s.OnComplete(() => { _isTeleporting = false; } );
        s.SetTarget(_model);
    }

    /// <summary>
    /// The result is clamped to between 0 and _movementSpeed, so lowering _movementSpeed for aiming
    /// lowers the current speed on the next call.
    /// </summary>
    private void Accelerate()
    {
        _currentSpeed += (_acceleration * Time.deltaTime);
        _currentSpeed = Mathf.Clamp(_currentSpeed, 0, _movementSpeed);
    }

    /// <summary>
    /// Clamped at 0, so repeated calls inside the band bring the ship to a stop without reversing
    /// it.
    /// </summary>
    private void Decelerate()
    {
        _currentSpeed -= (_acceleration * Time.deltaTime);
        _currentSpeed = Mathf.Clamp(_currentSpeed, 0, _movementSpeed);
    }
}
