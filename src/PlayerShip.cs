/*
 * Moves the player: keyboard or gamepad input becomes a direction each frame, an acceleration
 * value ramps between 0 and 1, and the resulting velocity is written to an ECS entity that does
 * the physics. LateUpdate then copies that entity's transform back onto this GameObject. Awake
 * swaps the Unity Rigidbody and collider for that entity, spawns the selected sub-ship model, and
 * applies the speed and boost-on-damage upgrade levels. A temporary speed boost is applied
 * whenever the damaged event fires and is undone after the invulnerability duration read from
 * PlayerHealth.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerShip : SingletonMonoBehaviour<PlayerShip>
{
    [HideInInspector]
    public Renderer[] ModelRenderers;
    [HideInInspector]
    public GameObject SubShipRef;


    public float MovementSpeed;
    public float AccelerationSpeed;
    public bool CanDrift;
    public float DriftRotSpeed;

    public Rigidbody RigidBodyRef;
    public SphereCollider ColliderRef;

    /// <summary>
    /// Not set in this class; Update uses it only when no key is held and then clears it, and
    /// LateUpdate clears it again.
    /// </summary>
    public Vector3 GamepadDirection;
    public Vector3 KeyboardDirection;

    [HideInInspector]
    public bool AcceptInput = true;
    /// <summary>
    /// Ramp from 0 to 1 that scales velocity; with AccelerationSpeed 2 it takes half a second to
    /// reach full speed from rest.
    /// </summary>
    private float CurrentAcceleration;
    private Vector3 _currentDirection;

    public float MaxAngleOnXAxis = 20;
    public float MaxAngleOnZAxis = 20;
    public Transform OrientationTransform;
    public Transform ProjectileHolder;
    public float OrientationSpeed = 5;

    public Vector3 DirectionMoving { get; private set; }

    public Color PrimaryMutatedColor = Color.white;
    [ColorUsage(true, true)]
    public Color EmmissiveMutatedColor = Color.white;

    private float[] _movementSpeedMultipliers;
    private float[] _boostSpeedOnDamageMultipliers;
    /// <summary>
    /// Multiplier applied to MovementSpeed for each active boost; _activeSpeedBoosts counts the
    /// boosts not yet undone.
    /// </summary>
    private float _currentSpeedBoostOnDamage;
    private int _activeSpeedBoosts;
    public ECSManualEntity ManualEntityRef;
    protected override void Awake()
    {
        base.Awake();

        // Physics and collisions go through the ECS entity created at the end of Awake, so the
        // GameObject's own Rigidbody and collider are removed.
        Destroy(GetComponent<Rigidbody>());
        Destroy(GetComponent<SphereCollider>());

        GameObject playerSubShip = Instantiate(SingletonMonoBehaviour<PlayerProfile>.Instance.GetSubShip(
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.CurrentPlayerShipID), OrientationTransform);
        playerSubShip.transform.localPosition = Vector3.zero;
        ModelRenderers = playerSubShip.GetComponent<PlayerSubShip>().Models;
        SubShipRef = playerSubShip;

        _movementSpeedMultipliers = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(ShopUpgradeType.PlayerSpeedModifier).Values;

        var speedUpgradeData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.
            GetShopUpgradeData(ShopUpgradeType.PlayerSpeedModifier);
        if (speedUpgradeData != null)
        {
            // Index 0 holds the default multiplier, used when the profile has no record of the
            // upgrade.
            MovementSpeed *= _movementSpeedMultipliers[speedUpgradeData.CurrentLevel];
        }
        else
        {
            MovementSpeed *= _movementSpeedMultipliers[0];
        }

        _boostSpeedOnDamageMultipliers = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(ShopUpgradeType.BoostSpeedOnDamage).Values;

        var speedBoostOnDmgData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetShopUpgradeData(ShopUpgradeType.BoostSpeedOnDamage);

        if (speedBoostOnDmgData != null)
        {
            _currentSpeedBoostOnDamage = _boostSpeedOnDamageMultipliers[speedBoostOnDmgData.CurrentLevel];
        }
        else
        {
            _currentSpeedBoostOnDamage = _boostSpeedOnDamageMultipliers[0];
        }
        // Must exist before PlayerHealth.Start binds its collision handler to it and before the
        // first Update writes velocity.
        ManualEntityRef = new ECSManualEntity(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.PlayerShip);
        ManualEntityRef.SetCollisionFilter(SingletonMonoBehaviour<ECSManager>.Instance.PlayerShip_CollisionFilter);
    }

    private void Start()
    {
        DirectionMoving = Vector3.left;
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnPlayerWasDamaged.Add(BoostSpeedForTime);
    }

    public void BoostSpeedForTime()
    {
        // Skipped when inactive because Unity cannot start a coroutine on an inactive object.
        if (gameObject.activeSelf)
        {
            StartCoroutine(BoostingSpeedForTime());
        }
    }

    /// <summary>
    /// Boosts stack by multiplication. With speed 10 and a 1.5 multiplier, one boost gives 15 and
    /// two overlapping boosts give 22.5; each divides its factor back out when its wait ends.
    /// </summary>
    IEnumerator BoostingSpeedForTime()
    {
        MovementSpeed *= _currentSpeedBoostOnDamage;
        _activeSpeedBoosts++;

        float time = GetComponent<PlayerHealth>().GetCurrentInvulnerabilityDuration();

        yield return new WaitForSeconds(time);

        MovementSpeed /= _currentSpeedBoostOnDamage;
        _activeSpeedBoosts--;
    }

    private void OnDisable()
    {
        // Coroutines stop with the object, so the boosts still waiting are undone here.
        for (; _activeSpeedBoosts > 0; _activeSpeedBoosts--)
        {
            MovementSpeed /= _currentSpeedBoostOnDamage;
        }
    }

    private void Update()
    {
        if (!AcceptInput)
        {
            return;
        }

        bool shouldMove = false;
        Vector3 travelDirection = Vector3.zero;

        HandleKeyboard();
        // The keyboard wins over the gamepad; the two directions are never added together.
        if (KeyboardDirection != Vector3.zero)
        {
            travelDirection += KeyboardDirection;
            shouldMove = true;
        }
        else if (GamepadDirection != Vector3.zero)
        {
            travelDirection += GamepadDirection;
            shouldMove = true;
        }

        // With no input the last direction is kept, so the ship coasts that way while acceleration
        // falls to zero.
        if (travelDirection != Vector3.zero)
        {
            _currentDirection = travelDirection;
            DirectionMoving = _currentDirection;
        }

        if (shouldMove)
        {
            CurrentAcceleration += AccelerationSpeed * Time.deltaTime;

            if (CurrentAcceleration > 1)
            {
                CurrentAcceleration = 1;
            }
        }
        else
        {
            CurrentAcceleration -= AccelerationSpeed * Time.deltaTime;

            if (CurrentAcceleration <= 0)
            {
                CurrentAcceleration = 0;
            }
        }
        UpdateOrientation(travelDirection);

        KeyboardDirection = Vector3.zero;
        GamepadDirection = Vector3.zero;

        UpdateECS();
    }

    private void HandleKeyboard()
    {
        var kbd = Keyboard.current;
        // With no keyboard connected (pad-only play) KeyboardDirection stays zero, so the pad's is used.
        if (kbd == null) return;
        // Opposite keys cancel, and a diagonal is normalized so it is not faster: A plus W gives
        // about (-0.71, 0, 0.71) instead of (-1, 0, 1).
        Vector3 finalDirection = Vector2.zero;

        if (kbd.aKey.isPressed || kbd.leftArrowKey.isPressed)
        {
            finalDirection += Vector3.left;
        }

        if (kbd.dKey.isPressed || kbd.rightArrowKey.isPressed)
        {
            finalDirection += Vector3.right;
        }

        if (kbd.wKey.isPressed || kbd.upArrowKey.isPressed)
        {
            finalDirection += Vector3.forward;
        }

        if (kbd.sKey.isPressed || kbd.downArrowKey.isPressed)
        {
            finalDirection += Vector3.back;
        }

        finalDirection.Normalize();
        KeyboardDirection = finalDirection;
    }
    private void UpdateECS()
    {
        // Velocity is direction times speed times the 0 to 1 acceleration times the global game
        // speed.
        Vector3 vel = _currentDirection * MovementSpeed * CurrentAcceleration * SingletonMonoBehaviour<GameSpeed>.Instance.GlobalGameSpeedMultiplier;


        if (CanDrift)
        {
            Vector3 currentVel = ManualEntityRef.GetVelocity();

            // From rest the target velocity is used directly; only a ship that is already moving
            // is turned gradually, by at most DriftRotSpeed per frame.
            if (currentVel != Vector3.zero)
            {
                Vector3 desiredVel = _currentDirection * MovementSpeed * CurrentAcceleration * SingletonMonoBehaviour<GameSpeed>.Instance.GlobalGameSpeedMultiplier;

                vel = Vector3.MoveTowards(currentVel, desiredVel, DriftRotSpeed);
            }

        }

        ManualEntityRef.SetVelocity(vel);

    }

    private void LateUpdate()
    {
        GamepadDirection = Vector3.zero;
        // The ECS entity holds the real position, so the GameObject is moved to match it after the
        // frame's updates.
        ManualEntityRef.GetWorldTransformFromEntity(this.transform);
    }

    private void UpdateOrientation(Vector3 travelDirection)
    {
        // Tilts the model toward travel: moving fully right (x = 1) aims for -MaxAngleOnXAxis
        // around z, moving forward aims for MaxAngleOnZAxis around x, and Slerp eases toward that
        // each frame.
        float angleOnXAxis = travelDirection.x * MaxAngleOnXAxis * -1;
        Quaternion newOrientation = Quaternion.Euler(travelDirection.z * MaxAngleOnZAxis * 1, 0, angleOnXAxis);
        OrientationTransform.transform.localRotation = Quaternion.Slerp(OrientationTransform.transform.localRotation, newOrientation, Time.deltaTime * OrientationSpeed);
    }
}
