/*
 * Base for enemy movement: each physics step it either dives straight at the player ship when in
 * range, or lets the subclass set the rigidbody velocity and then adds the summed external forces,
 * then rotates by the chosen look mode. Awake picks the speed and finds the owning EnemyShip.
 * Start reads the speed multiplier from the player's shop upgrade level, so subclasses overriding
 * Start must call base.Start.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

public abstract class Movement_Base : MonoBehaviour
{
    public EnemyShip ShipOwnerRef;

    [Header("Speed")]
    public float MovementSpeed = 1f;

    public float MinMovementSpeed = 250f;
    /// <summary>
    /// Awake draws MovementSpeed from this range; with both at the default 250 it is 250.
    /// </summary>
    public float MaxMovementSpeed = 250f;

    [Header("Dive")]
    public bool CanDive = false;

    public float DiveRange = 50f;
    public float DiveSpeed = 250f;

    [Header("Looking Direction")]
    public DirectionToLookAt lookAt;

    public Vector3 CustomTargetToLookAt = Vector3.zero;

    /// <summary>
    /// Keyed by source name so each source can set or remove its own push; the values are summed
    /// onto the velocity each step.
    /// </summary>
    public Dictionary<string, Vector3> ExternalForces = new Dictionary<string, Vector3>();

    private float[] _cursedSpeedMultipliers;
    private float _currentCursedSpeed = 1;

    public abstract void ApplyFixedUpdateMovement();

    protected float CursedSpeedMultiplier => _currentCursedSpeed;

    [Button]
    public void PrintExternalForces()
    {
        if (ExternalForces.Count == 0)
        {
            Debug.Log("no forces");
            return;
        }

        foreach (KeyValuePair<string, Vector3> keyValuePair in ExternalForces)
        {
            Debug.Log(keyValuePair.Key + " " + keyValuePair.Value.ToString());
        }
    }

    /**********************************************************************************/

    private void Awake()
    {
        MovementSpeed = UnityEngine.Random.Range(MinMovementSpeed, MaxMovementSpeed);
        ShipOwnerRef = GetComponentInParent<EnemyShip>();
    }

    protected virtual void Start()
    {
        // The level from the active profile indexes this array; with no upgrade data, entry 0 is
        // used.
        _cursedSpeedMultipliers = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(ShopUpgradeType.EnemiesCursedSpeedModifier).Values;
        PlayerProfile.ShopUpgradeData shopUpgradeData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetShopUpgradeData(ShopUpgradeType.EnemiesCursedSpeedModifier);
        if (shopUpgradeData != null)
        {
            _currentCursedSpeed = _cursedSpeedMultipliers[shopUpgradeData.CurrentLevel];
        }
        else
        {
            _currentCursedSpeed = _cursedSpeedMultipliers[0];
        }
    }

    private void FixedUpdate()
    {
        // Dive
        if (CanDive && ShipOwnerRef.IsFullyActivated && Vector3.Distance(SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.transform.position, ShipOwnerRef.transform.position) <= DiveRange)
        {
            Vector3 dir = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.transform.position - this.transform.position;
            // The dive speed is scaled by the step length, e.g. 250 * 0.02 = 5 units per second
            // before the multiplier.
            ShipOwnerRef.RigidBodyRef.velocity = dir.normalized * DiveSpeed * Time.fixedDeltaTime * CursedSpeedMultiplier;
            // Returning skips external forces and the look step while diving.
            return;
        }
        else
        {
            if (ShipOwnerRef.IsFullyActivated)
            {
                // Movement
                ApplyFixedUpdateMovement();

                // External Forces
                ApplyExternalForces();
            }
        }

        // LookAt
        switch (lookAt)
        {
            // Look handling runs even when the ship is not fully activated; look modes not listed
            // here leave rotation unchanged.
            case DirectionToLookAt.playerShip:
                this.transform.LookAt(SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.transform.position);
                break;
            case DirectionToLookAt.customTarget:
                CustomLookAt();
                break;
            default:
                break;
        }
    }

    private void ApplyExternalForces()
    {
        Vector3 sum = CalculateExternalForcesSum();
        // The sum is added, not assigned, so it stacks on the velocity the subclass just set.
        ShipOwnerRef.RigidBodyRef.velocity += sum;
    }

    private Vector3 CalculateExternalForcesSum()
    {
        if (ExternalForces.Count == 0) return Vector3.zero;

        Vector3 sum = Vector3.zero;
        foreach (KeyValuePair<string, Vector3> keyValuePair in ExternalForces)
        {
            sum += keyValuePair.Value;
        }

        return sum;
    }

    // The method overriden should be different for every movement script that overrides the main one.
    protected virtual void CustomLookAt()
    {
        this.transform.LookAt(CustomTargetToLookAt);
    }

    public virtual void OnShipCollided(Collision collision)
    {

    }
}
