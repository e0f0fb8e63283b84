// The sub-ship prefabs that PlayerProfile.GetSubShip returns: one per SubShipType, each with its PlayerSubShip.
using System;
using UnityEngine;

public static class Ships
{
    static GameObject[] _prefabs;

    /// <summary>Per-ship extra set-up, run once when the prefab is made. Numbers are invented tuning values.</summary>
    static void Configure(PlayerSubShip ship)
    {
        switch (ship)
        {
            case Sandbox s: s.RegeneratingHealthDuration = 15f; break;  // seconds per regenerated hit point
            case TimeCrawler t: t.TimescaleModifier = 1.25f; break;     // the run goes 25 % faster
            case Greedy g: g.Set("_extraCreditsPercentage", 1f); break; // doubles the credits collected
            // The main gun's homing missile; its kills count for the main gun (AutoAim) in the results.
            case Destroyer d: d.Set("_autoaimMissilePrefab", UpgradePrefabs.Missile("DestroyerMissile", WeaponId.AutoAim, new Color(1f, 0.4f, 0.2f))); break;
            case Drifter d:
                d.Set("_driftRotSpeed", 0.6f).Set("_acceleration", 3f).Set("_speed", 22f)
                 .Set("_orientationSpeed", 3f).Set("_maxOrientation_Z", 35f).Set("_maxOrientation_X", 25f);
                break;
        }
    }

    static readonly Type[] Classes =
    {
        typeof(PlayerSubShip_Default), typeof(Randomizer), typeof(Greedy), typeof(Sandbox), typeof(Wonder),
        typeof(Destroyer), typeof(TimeCrawler), typeof(Drifter), typeof(Challenger),
    };

    /// <summary>Built once per process (the host runs one engine session), in SubShipType order.</summary>
    public static GameObject[] Prefabs()
    {
        if (_prefabs != null) return _prefabs;
        _prefabs = new GameObject[Classes.Length];
        for (int i = 0; i < Classes.Length; i++)
        {
            var id = (SubShipType)i;
            var root = Build.Prefab("SubShip_" + id);
            var model = Build.Go("Model", root.transform).Add<MeshRenderer>();
            model.sharedMaterial = StandIn.Art.Material("Ship_" + id, Color.white);
            var ship = (PlayerSubShip)root.AddComponent(Classes[i]);
            ship.ID = id;
            ship.Icon = StandIn.Art.Sprite("ShipIcon_" + id);
            ship.Models = new Renderer[] { model };
            Configure(ship);
            _prefabs[i] = root;
        }
        return _prefabs;
    }

    /// <summary>The prefab of one ship.</summary>
    public static GameObject Prefab(SubShipType id) => Prefabs()[(int)id];
}
