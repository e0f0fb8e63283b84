/*
 * Each frame, while the background grid singleton exists, this system collects every entity's grid
 * color effect, stamps it with the entity's current position and passes up to 2047 of them, with
 * their count, to that grid. The persistent buffer created in OnCreate and freed in OnDestroy
 * carries the result.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;

public partial class ECSGridColorSystem : SystemBase
{
    NativeArray<ECSGridColorEffectComponentData> NativeGridColors;

    protected override void OnCreate()
    {
        base.OnCreate();

        NativeGridColors = new NativeArray<ECSGridColorEffectComponentData>(2048, Allocator.Persistent);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        NativeGridColors.Dispose();
    }

    protected override void OnUpdate()
    {
        if (SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance != null)
        {
            int count = 0;

            NativeArray<ECSGridColorEffectComponentData> data = new NativeArray<ECSGridColorEffectComponentData>(2048, Allocator.TempJob);

            Entities
                .WithAll<LocalTransform>()
                .WithAll<ECSGridColorEffectComponentData>()
                .ForEach((ref ECSGridColorEffectComponentData colorEffect, in LocalTransform localTransform, Entity entity) =>
            {
                // Stopping one short of the length leaves the last slot unused. With 3 matching
                // entities, count ends at 3 and slots 0 to 2 are filled.
                if (count < data.Length - 1)
                {
                    colorEffect.Position = localTransform.Position;
                    data[count] = colorEffect;
                    count++;
                }
            }).Run();

            data.CopyTo(NativeGridColors);
            SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.ManualGridColorEffects = NativeGridColors;
            SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.ManualGridColorCount = count;

            data.Dispose();
        }
    }
}
