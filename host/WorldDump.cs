// The `world` command: entity counts by kind, loot and pickups, kills per weapon, the player's position and state,
// and the enemy nearest to the player.
using System;
using System.Globalization;
using System.Text;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

/// <summary>
/// Produces a plain-text report that starts and ends with marker lines, with ECS counts, pickups,
/// kills, player state and the current wave in between.
/// </summary>
public static class WorldDump
{
    /// <summary>
    /// Each kind is counted only together with ECSEnemyShip_ComponentData, and Text prints a label
    /// only when its count is above zero.
    /// </summary>
    static readonly (string kind, Type type)[] EnemyKinds =
    {
        ("follower", typeof(ECSFollower_ComponentData)), ("accelerator", typeof(ECSAccelerator_ComponentData)),
        ("dasher", typeof(ECSDasher_ComponentData)), ("roamer", typeof(ECSRoamer_ComponentData)),
        ("gridwalker", typeof(ECSGridWalker_ComponentData)), ("rotator", typeof(ECSRotator_ComponentData)),
        ("directional", typeof(ECSDirectionalWalker_ComponentData)), ("exploder", typeof(ECSExploderComponentData)),
        ("splitter", typeof(ECSSplitterComponentData)), ("generator", typeof(ECSGeneratorComponentData)),
    };

    /// <summary>
    /// Each section is skipped when its source is missing (ECS world, session, ship, spawner), so
    /// the header, the pickups line and the end marker are always written.
    /// </summary>
    public static string Text()
    {
        var sb = new StringBuilder();
        // Invariant culture keeps the decimal separator a period, so the time reads like
        // "t=12.34s" under any locale.
        sb.AppendLine(string.Create(CultureInfo.InvariantCulture, $"== world t={Time.time:0.00}s ==="));
        var world = World.DefaultGameObjectInjectionWorld;
        // Entity counts need a live, created default world; without one the report goes straight
        // to pickups.
        if (world != null && world.IsCreated)
        {
            var em = world.EntityManager;
            sb.Append("enemies ").Append(Count(em, typeof(ECSEnemyShip_ComponentData)));
            foreach (var (kind, type) in EnemyKinds)
            {
                // An entity counts here only if it has both the enemy-ship component and the
                // kind's component.
                int n = Count(em, typeof(ECSEnemyShip_ComponentData), type);
                if (n > 0) sb.Append($" {kind}={n}");
            }
            sb.AppendLine();
            sb.AppendLine($"projectiles {Count(em, typeof(ECSProjectile_ComponentData))}");
            int loot = Count(em, typeof(ECSLootComponentData));
            sb.AppendLine($"loot {loot}");
            sb.AppendLine($"fragments {Count(em, typeof(ECSECSFragmentComponentData))}");
        }
        sb.Append("pickups");
        // Only x and z are printed, one decimal each, e.g. " Magnet(3.0,-4.5)".
        foreach (var pickup in StandIn.Engine.Live<Activateable>())
            sb.Append(string.Create(CultureInfo.InvariantCulture, $" {pickup.GetType().Name}({pickup.transform.position.x:0.0},{pickup.transform.position.z:0.0})"));
        sb.AppendLine();
        // The null-conditional chain yields null if the profile singleton, its active profile or
        // the session is missing, and then the kills line is left out.
        var session = SingletonMonoBehaviour<PlayerProfile>.Instance?.ActiveProfile?.Session;
        if (session != null)
        {
            sb.Append("kills");
            var owned = SingletonMonoBehaviour<PlayerShip>.Instance?.GetComponent<PlayerUpgradesHandler>();
            foreach (var weapon in session.StatsPerWeapon) // a mutated weapon is marked with *
                sb.Append($" {weapon.Key}{(Enum.TryParse(weapon.Key.ToString(), out IdUpgrade id) && owned?.GetExistingUpgradeRef(id)?.IsMutated == true ? "*" : "")}={weapon.Value.Damage}");
            sb.AppendLine();
        }
        var ship = SingletonMonoBehaviour<PlayerShip>.Instance;
        if (ship != null)
        {
            // Nearest also measures from this position.
            var p = ship.transform.position;
            var health = ship.GetComponent<PlayerHealth>();
            var upgrades = ship.GetComponent<PlayerUpgradesHandler>();
            sb.AppendLine(string.Create(CultureInfo.InvariantCulture,
                $"player {p.x:0.00} {p.y:0.00} {p.z:0.00} health {health.CurrentHealth}/{health.MaxHealth} level {upgrades.CurrentLevel} xp {upgrades.CurrentXP}/{upgrades.GetNextLevelExperienceThreshold()} credits {session?.CreditsCollected}"));
            // The nearest enemy and the nearest loot are each printed only when the world exists
            // and Nearest finds one.
            if (world != null && world.IsCreated)
                foreach (var (what, type) in new[] { ("enemy", typeof(ECSEnemyShip_ComponentData)), ("loot", typeof(ECSLootComponentData)) })
                    if (Nearest(world.EntityManager, type, p) is Vector3 n)
                        sb.AppendLine(string.Create(CultureInfo.InvariantCulture, $"nearest {what} {n.x:0.00} {n.y:0.00} {n.z:0.00}"));
        }
        var spawner = SingletonMonoBehaviour<WaveSpawner>.Instance;
        // The index is shifted by one for display, so index 0 prints as "wave 1/20".
        if (spawner != null) sb.AppendLine($"wave {spawner.GetCurrentWaveIndex() + 1}/{spawner.Waves.Length}");
        sb.AppendLine("== end ==");
        return sb.ToString();
    }

    /// <summary>
    /// Returns null when no entity matches. Squared distances are compared, which picks the same
    /// nearest point without a square root.
    /// </summary>
    static Vector3? Nearest(EntityManager em, Type type, Vector3 from)
    {
        var query = em.CreateEntityQuery(type, typeof(LocalToWorld));
        Vector3? best = null;
        foreach (var e in query.ToEntityArray(Unity.Collections.Allocator.Temp))
        {
            // Enemies still in their spawn animation are out of the physics world: nothing hits them yet.
            if (type == typeof(ECSEnemyShip_ComponentData) && !em.GetComponentData<ECSEnemyShip_ComponentData>(e).CanBeTargeted) continue;
            Vector3 at = em.GetComponentData<LocalToWorld>(e).Position;
            // A strict less-than keeps the first entity found when two are at the same distance.
            if (best == null || (at - from).sqrMagnitude < (best.Value - from).sqrMagnitude) best = at;
        }
        return best;
    }

    /// <summary>
    /// The Type values convert to ComponentType, and a query with All counts only entities that
    /// hold every listed type.
    /// </summary>
    static int Count(EntityManager em, params Type[] all)
    {
        var types = new ComponentType[all.Length];
        for (int i = 0; i < all.Length; i++) types[i] = all[i];
        return em.CreateEntityQuery(new EntityQueryDesc { All = types }).CalculateEntityCount();
    }
}
