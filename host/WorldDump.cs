// The `world` command: entity counts by kind and the player's position.
using System;
using System.Globalization;
using System.Text;
using Unity.Entities;
using UnityEngine;

public static class WorldDump
{
    static readonly (string kind, Type type)[] EnemyKinds =
    {
        ("follower", typeof(ECSFollower_ComponentData)), ("accelerator", typeof(ECSAccelerator_ComponentData)),
        ("dasher", typeof(ECSDasher_ComponentData)), ("roamer", typeof(ECSRoamer_ComponentData)),
        ("gridwalker", typeof(ECSGridWalker_ComponentData)), ("rotator", typeof(ECSRotator_ComponentData)),
        ("directional", typeof(ECSDirectionalWalker_ComponentData)), ("exploder", typeof(ECSExploderComponentData)),
        ("splitter", typeof(ECSSplitterComponentData)), ("generator", typeof(ECSGeneratorComponentData)),
    };

    public static string Text()
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Create(CultureInfo.InvariantCulture, $"== world t={Time.time:0.00}s ==="));
        var world = World.DefaultGameObjectInjectionWorld;
        if (world != null && world.IsCreated)
        {
            var em = world.EntityManager;
            sb.Append("enemies ").Append(Count(em, typeof(ECSEnemyShip_ComponentData)));
            foreach (var (kind, type) in EnemyKinds)
            {
                int n = Count(em, typeof(ECSEnemyShip_ComponentData), type);
                if (n > 0) sb.Append($" {kind}={n}");
            }
            sb.AppendLine();
            sb.AppendLine($"projectiles {Count(em, typeof(ECSProjectile_ComponentData))}");
            int loot = Count(em, typeof(ECSLootComponentData));
            sb.AppendLine($"loot {loot}");
            sb.AppendLine($"fragments {Count(em, typeof(ECSECSFragmentComponentData))}");
        }
        var ship = SingletonMonoBehaviour<PlayerShip>.Instance;
        if (ship != null)
        {
            var p = ship.transform.position;
            sb.AppendLine(string.Create(CultureInfo.InvariantCulture, $"player {p.x:0.00} {p.y:0.00} {p.z:0.00}"));
        }
        sb.AppendLine("== end ==");
        return sb.ToString();
    }

    static int Count(EntityManager em, params Type[] all)
    {
        var types = new ComponentType[all.Length];
        for (int i = 0; i < all.Length; i++) types[i] = all[i];
        return em.CreateEntityQuery(new EntityQueryDesc { All = types }).CalculateEntityCount();
    }
}
