/*
 * Base class for loot that is collected when the player's ship comes within a set distance, and
 * can optionally be pulled toward the ship first. Each frame, Update measures the distance, moves
 * the loot if PullTowardsShip is set, and on pickup raises the pickup event, plays the sound,
 * calls the subclass's PickUp, and destroys the object. It then submits a render matrix to
 * GPUInstanceGroup, which a subclass has to assign, as ExperienceLoot does in Awake, before
 * GPUTranformRef is set.
 */
using UnityEngine;

public abstract class Loot : MonoBehaviour
{
    /// <summary>
    /// Looks the ship up again on every access; there is no cached reference.
    /// </summary>
    public PlayerShip PlayerShipRef
    {
        get => SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.GetComponent<PlayerShip>();
    }

    public AudioClip[] ActivateSfx;
    public float PullSpeedMultiplier = 0.03f;
    [System.NonSerialized]
    public bool PullTowardsShip;

    public Transform GPUTranformRef;
    private Matrix4x4 InstanceMatrix;
    protected GPUInstancing.GPUGroupData GPUInstanceGroup;
    
    public float _acceptableDistanceFromPlayerToGetPicked = 0.5f;
    public abstract void PickUp();

    private void Update()
    {
        // Measured before this frame's pull move, so pickup is decided on the position at the
        // start of the frame.
        float distanceToPlayer = Vector3.Distance(transform.position,
            SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.transform.position);

        if (PullTowardsShip)
        {
            Vector3 directionFromLootToShip = (PlayerShipRef.transform.position - transform.position);
            // Speed scales with the ship's speed. With MovementSpeed 10 and the 0.03 default, that
            // is 0.3 units per second, before the global game speed is applied.
            float pullSpeed = PlayerShipRef.MovementSpeed * PullSpeedMultiplier;
            transform.position += directionFromLootToShip.normalized * pullSpeed *
                                          Time.deltaTime * SingletonMonoBehaviour<GameSpeed>.Instance.GlobalGameSpeedMultiplier;


            // The pickup test is the same with or without the pull; the pull only changes how the
            // loot moves.
            if (distanceToPlayer <= _acceptableDistanceFromPlayerToGetPicked)
            {
                SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnLootPickedUp(this);
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(ActivateSfx);
                PickUp();
                // Destroy takes effect at the end of the frame; deactivating hides the object
                // right away.
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }
        else
        {
            if (distanceToPlayer <= _acceptableDistanceFromPlayerToGetPicked)
            {
                SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnLootPickedUp(this);
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(ActivateSfx);
                PickUp();
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }
        
        
        UpdateGPUInstance();
    }

    private void UpdateGPUInstance()
    {
        if (GPUTranformRef != null)
        {
            // Uses the world position and rotation but the local scale of GPUTranformRef.
            InstanceMatrix = Matrix4x4.TRS(GPUTranformRef.position, GPUTranformRef.rotation, GPUTranformRef.transform.localScale);
            GPUInstanceGroup.Add(ref InstanceMatrix);
        }
    }
}
