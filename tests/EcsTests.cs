// The ECS systems, the entity bridge and the easing curves: the bounce ease-in curve, a grid walker's first leg, an
// entity's pose copied onto a Transform under a rotated parent, fragment debris (custom model, fade size). Each case
// sets its condition up through the game's own objects and calls, runs frames and reads the entities.
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Xunit;

[Collection(nameof(InProcess))]
public class EcsTests
{
    static EntityManager Em => World.DefaultGameObjectInjectionWorld.EntityManager;

    static Entity[] All<T>() => Em.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp).ToArray();

    // ------------------------------------------------------------------ easing

    [Fact]
    public void BounceEaseInStartsWithTheSmallBounces()
    {
        // A quarter of the way in, ease-in is 1 - easeOut(0.75) = 0.027 (ease-out would be 0.473).
        Assert.Equal(0.0273f, Interpolations.GetValue(0f, 1f, InterpolationTypeId.BounceEaseIn, 0f, 1f, 0.25f), 3);
        Assert.Equal(0.0273f, ECSInterpolationSystemBase.GetValue(0f, 1f, InterpolationTypeId.BounceEaseIn, 0f, 1f, 0.25f), 3);
    }

    // ------------------------------------------------------------------ movers

    [Fact]
    public void AGridWalkerSpawnedAwayFromTheOriginWalksItsWholeFirstLeg()
    {
        using var game = new InProcess();
        game.Send(PlayerSession.StartRun);
        var manager = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef;
        Entity walker = manager.SpawnEnemyShip(EnemyShipId.GridWalkerShip, new float3(30f, 0f, 30f), quaternion.identity, false);
        for (int frame = 0; frame < 10 && !Em.GetComponentData<ECSGridWalker_ComponentData>(walker).Initialized; frame++)
            game.Wait(1f / 60f);                                    // its first physics step picks the first leg
        var first = Em.GetComponentData<ECSGridWalker_ComponentData>(walker).CurrentDirection.direction;

        game.Wait(0.5f);                                            // about 2.5 units of a 6-unit leg: no turn yet
        var data = Em.GetComponentData<ECSGridWalker_ComponentData>(walker);
        Assert.True(data.IsTravellingForDistance);
        Assert.Equal(first, data.CurrentDirection.direction);
        Assert.InRange(data.DistanceTravelled, 0.5f, 4f);
    }

    // ------------------------------------------------------------------ entity bridge

    [Fact]
    public void AnEntityPoseCopiedUnderARotatedParentKeepsItsWorldRotation()
    {
        using var game = new InProcess();
        game.Send(PlayerSession.StartRun);
        var ship = SingletonMonoBehaviour<PlayerShip>.Instance.ManualEntityRef;
        var parent = new GameObject("RotatedParent");
        parent.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        var child = new GameObject("Child");
        child.transform.SetParent(parent.transform);

        ship.GetWorldTransformFromEntity(child.transform);
        Assert.True(Quaternion.Angle(Em.GetComponentData<LocalToWorld>(ship.EntityRef).Rotation, child.transform.rotation) < 0.1f);
        ship.GetTransformFromEntity(child.transform);
        Assert.True(Quaternion.Angle(Em.GetComponentData<LocalTransform>(ship.EntityRef).Rotation, child.transform.rotation) < 0.1f);
    }

    // ------------------------------------------------------------------ fragment debris

    [Fact]
    public void FragmentsSpawnedWithACustomModelUseIt()
    {
        using var game = new InProcess();
        game.Wait(5f);
        var library = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData;
        int before = All<ECSECSFragmentComponentData>().Length;

        SingletonMonoBehaviour<FragmentSpawnManager>.Instance.FragmentManagerRef.Spawn(float3.zero, quaternion.identity, Color.white, Color.white, library.FragmentsDefaultVeryLowRes, null);
        game.Wait(0.05f);
        Assert.Equal(before + 2, All<ECSECSFragmentComponentData>().Length);   // the very-low model's 2 pieces, not the default's 6
    }

    [Fact]
    public void AFadingFragmentIsDrawnAtItsFadeScaleOnce()
    {
        using var game = new InProcess();
        game.Wait(5f);
        SingletonMonoBehaviour<FragmentSpawnManager>.Instance.FragmentManagerRef.Spawn(Vector3.zero, Color.white, Color.white);
        game.Wait(0.05f);
        var pieces = All<ECSECSFragmentComponentData>();
        Assert.NotEmpty(pieces);
        foreach (var piece in pieces)
        {
            // A piece baked with a non-uniform scale carries a PostTransformMatrix; this one fades from now over 10 s.
            var data = Em.GetComponentData<ECSECSFragmentComponentData>(piece);
            data.TimeBeginFadeAt = 0f;
            data.TimeEndFadeAt = 10f;
            Em.SetComponentData(piece, data);
            Em.AddComponentData(piece, new PostTransformMatrix { Value = float4x4.identity });
        }

        game.Wait(0.5f);
        foreach (var piece in pieces)
        {
            var data = Em.GetComponentData<ECSECSFragmentComponentData>(piece);
            float expected = Mathf.Lerp(1f, 0.05f, data.Timer / data.TimeEndFadeAt) * data.OriginalScale;
            float drawn = Em.GetComponentData<LocalTransform>(piece).Scale * math.length(Em.GetComponentData<PostTransformMatrix>(piece).Value.c0.xyz);
            Assert.Equal(expected, drawn, 3);
        }
    }
}
