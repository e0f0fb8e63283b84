/*
 * Bakes a fixed set of prefab GameObjects into one ECS component whose Entity fields point at the
 * baked prefab entities. The MonoBehaviour exposes one GameObject slot per prefab, set in the
 * Inspector, plus a component struct. During baking, the baker resolves every slot to an entity
 * reference and writes it into the same-named field of that struct. It then attaches the filled
 * struct to an entity that carries no transform.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Burst;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Collections;

/// <summary>
/// Authoring container only: it declares serialized data and no logic of its own, and the baker
/// below reads every field of it.
/// </summary>
public class ECSPrefabLibrary : SingletonMonoBehaviour<ECSPrefabLibrary>
{
    /// <summary>
    /// Bake overwrites the Entity fields of this struct from the same-named GameObject fields below
    /// before adding it as a component, so any Inspector value left in those Entity fields is
    /// replaced during baking.
    /// </summary>
    public ECSPrefabLibraryComponentData Data;
    /// <summary>
    /// Each GameObject field pairs one-to-one by name with an Entity field of Data. Adding a prefab
    /// therefore needs three matching edits: a field here, a field in ECSPrefabLibraryComponentData
    /// and an assignment line in Bake, or the new entity field stays unset.
    /// </summary>
    public GameObject FragmentsDefault;
    public GameObject FragmentsDefaultLowRes;
    public GameObject FragmentsDefaultVeryLowRes;
    public GameObject TestShip;
    public GameObject Credit;
    public GameObject Experience;
    public GameObject AlliedShipMark;
    public GameObject PlayerShip;
    public GameObject AutoAimCollisionSphere;
    public GameObject ActivateBomb;
    public GameObject SuperCharge;
    public GameObject BoomerangProjectile;
    public GameObject Orbiter;
    public GameObject BlastShield;
    public GameObject FatBeam;
    public GameObject Penetragon;
    public GameObject Spiral;
    public GameObject Phasing;
    public GameObject PhasingCollision;
    public GameObject QuadLazer;
    public GameObject FollowerShip;
    public GameObject FastFollowerShip;
    public GameObject AcceleratorShip;
    public GameObject SplitterAcceleratorShip;
    public GameObject ExploderLargeShip;
    public GameObject ExploderShip;
    public GameObject DasherShip;
    public GameObject MultiDasherShip;
    public GameObject RoamerPurpleStarShip;
    public GameObject GridWalkerShip;
    public GameObject GridWalkerFranticShip;
    public GameObject RotatorShip;
    public GameObject HopperShip;
    public GameObject DirectionalWalkerShip;
    public GameObject GeneratorShip;
    public GameObject AutomAimProjectile;
    public GameObject AutomAimProjectileMutation;
    public GameObject ProximityBlasterProjectile;
    public GameObject ProximityBlasterProjectileMutation;
    public GameObject ClockgunProjectile;
    public GameObject ClockgunProjectileMutation;
    public GameObject SniperProjectile;
    public GameObject SniperProjectileMutation;
    public GameObject SlingshotProjectile;
    public GameObject SlingshotProjectileMutation;
    public GameObject BlackHole;
    public GameObject Slowfield;
}

/// <summary>
/// Runs at bake time, not in play mode, turning the Inspector references on ECSPrefabLibrary into
/// Entity handles stored in a single component.
/// </summary>
public class ECSPrefabLibraryBaker : Baker<ECSPrefabLibrary>
{
    public override void Bake(ECSPrefabLibrary authoring)
    {
        // The library entity only carries data, so it is requested with TransformUsageFlags.None
        // and gets no transform components.
        Entity entity = GetEntity(TransformUsageFlags.None);

        // Each GetEntity call on a prefab GameObject yields the baked entity for that prefab.
        // Dynamic asks for transform components that can change at runtime, which instances of
        // ships, projectiles and pickups need once spawned. The same flag is used for every slot.
        authoring.Data.FragmentsDefault = GetEntity(authoring.FragmentsDefault, TransformUsageFlags.Dynamic);
        authoring.Data.FragmentsDefaultLowRes = GetEntity(authoring.FragmentsDefaultLowRes, TransformUsageFlags.Dynamic);
        authoring.Data.FragmentsDefaultVeryLowRes = GetEntity(authoring.FragmentsDefaultVeryLowRes, TransformUsageFlags.Dynamic);
        authoring.Data.TestShip = GetEntity(authoring.TestShip, TransformUsageFlags.Dynamic);
        authoring.Data.Credit = GetEntity(authoring.Credit, TransformUsageFlags.Dynamic);
        authoring.Data.Experience = GetEntity(authoring.Experience, TransformUsageFlags.Dynamic);
        authoring.Data.AlliedShipMark = GetEntity(authoring.AlliedShipMark, TransformUsageFlags.Dynamic);
        authoring.Data.PlayerShip = GetEntity(authoring.PlayerShip, TransformUsageFlags.Dynamic);
        authoring.Data.AutoAimCollisionSphere = GetEntity(authoring.AutoAimCollisionSphere, TransformUsageFlags.Dynamic);
        authoring.Data.ActivateBomb = GetEntity(authoring.ActivateBomb, TransformUsageFlags.Dynamic);
        authoring.Data.SuperCharge = GetEntity(authoring.SuperCharge, TransformUsageFlags.Dynamic);
        authoring.Data.BoomerangProjectile = GetEntity(authoring.BoomerangProjectile, TransformUsageFlags.Dynamic);
        authoring.Data.Orbiter = GetEntity(authoring.Orbiter, TransformUsageFlags.Dynamic);
        authoring.Data.BlastShield = GetEntity(authoring.BlastShield, TransformUsageFlags.Dynamic);
        authoring.Data.FatBeam = GetEntity(authoring.FatBeam, TransformUsageFlags.Dynamic);
        authoring.Data.Penetragon = GetEntity(authoring.Penetragon, TransformUsageFlags.Dynamic);
        authoring.Data.Spiral = GetEntity(authoring.Spiral, TransformUsageFlags.Dynamic);
        authoring.Data.Phasing = GetEntity(authoring.Phasing, TransformUsageFlags.Dynamic);
        authoring.Data.PhasingCollision = GetEntity(authoring.PhasingCollision, TransformUsageFlags.Dynamic);
        authoring.Data.QuadLazer = GetEntity(authoring.QuadLazer, TransformUsageFlags.Dynamic);
        authoring.Data.FollowerShip = GetEntity(authoring.FollowerShip, TransformUsageFlags.Dynamic);
        authoring.Data.FastFollowerShip = GetEntity(authoring.FastFollowerShip, TransformUsageFlags.Dynamic);
        authoring.Data.AcceleratorShip = GetEntity(authoring.AcceleratorShip, TransformUsageFlags.Dynamic);
        authoring.Data.SplitterAcceleratorShip = GetEntity(authoring.SplitterAcceleratorShip, TransformUsageFlags.Dynamic);
        authoring.Data.ExploderLargeShip = GetEntity(authoring.ExploderLargeShip, TransformUsageFlags.Dynamic);
        authoring.Data.ExploderShip = GetEntity(authoring.ExploderShip, TransformUsageFlags.Dynamic);
        authoring.Data.DasherShip = GetEntity(authoring.DasherShip, TransformUsageFlags.Dynamic);
        authoring.Data.MultiDasherShip = GetEntity(authoring.MultiDasherShip, TransformUsageFlags.Dynamic);
        authoring.Data.RoamerPurpleStarShip = GetEntity(authoring.RoamerPurpleStarShip, TransformUsageFlags.Dynamic);
        authoring.Data.GridWalkerShip = GetEntity(authoring.GridWalkerShip, TransformUsageFlags.Dynamic);
        authoring.Data.GridWalkerFranticShip = GetEntity(authoring.GridWalkerFranticShip, TransformUsageFlags.Dynamic);
        authoring.Data.RotatorShip = GetEntity(authoring.RotatorShip, TransformUsageFlags.Dynamic);
        authoring.Data.HopperShip = GetEntity(authoring.HopperShip, TransformUsageFlags.Dynamic);
        authoring.Data.DirectionalWalkerShip = GetEntity(authoring.DirectionalWalkerShip, TransformUsageFlags.Dynamic);
        authoring.Data.GeneratorShip = GetEntity(authoring.GeneratorShip, TransformUsageFlags.Dynamic);
        authoring.Data.AutomAimProjectile = GetEntity(authoring.AutomAimProjectile, TransformUsageFlags.Dynamic);
        authoring.Data.AutomAimProjectileMutation = GetEntity(authoring.AutomAimProjectileMutation, TransformUsageFlags.Dynamic);
        authoring.Data.ProximityBlasterProjectile = GetEntity(authoring.ProximityBlasterProjectile, TransformUsageFlags.Dynamic);
        authoring.Data.ProximityBlasterProjectileMutation = GetEntity(authoring.ProximityBlasterProjectileMutation, TransformUsageFlags.Dynamic);
        authoring.Data.ClockgunProjectile = GetEntity(authoring.ClockgunProjectile, TransformUsageFlags.Dynamic);
        authoring.Data.ClockgunProjectileMutation = GetEntity(authoring.ClockgunProjectileMutation, TransformUsageFlags.Dynamic);
        authoring.Data.SniperProjectile = GetEntity(authoring.SniperProjectile, TransformUsageFlags.Dynamic);
        authoring.Data.SniperProjectileMutation = GetEntity(authoring.SniperProjectileMutation, TransformUsageFlags.Dynamic);
        authoring.Data.SlingshotProjectile = GetEntity(authoring.SlingshotProjectile, TransformUsageFlags.Dynamic);
        authoring.Data.SlingshotProjectileMutation = GetEntity(authoring.SlingshotProjectileMutation, TransformUsageFlags.Dynamic);
        authoring.Data.BlackHole = GetEntity(authoring.BlackHole, TransformUsageFlags.Dynamic);
        authoring.Data.Slowfield = GetEntity(authoring.Slowfield, TransformUsageFlags.Dynamic);

        // This must come after all the assignments above, because the component stores the
        // struct's values as they are at this call. A field written after this line would not
        // reach the baked entity.
        AddComponent(entity, authoring.Data);
    }
}
