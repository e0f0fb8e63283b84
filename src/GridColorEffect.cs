using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A coloured light spot on the background grid, located by position and radius.
/// </summary>
[System.Serializable]
public class GridColorEffect
{    
    /// <summary>
    /// Not serialized; refreshed every frame from the manager's transform.
    /// </summary>
    [System.NonSerialized] public Vector3 Position;
    public GridColorEffectId Id;
    public float Radius = 1;
    public float MinRadius;
    public Color Color = Color.white;
    public float Intensity = 1;
}
public class GridColorEffectManager : MonoBehaviour
{
    public GridColorEffect Data;
    private bool IsStarted;
    // Start is called before the first frame update
    void Start()
    {
        // Adds the shared data instance by reference, so later position changes reach the grid
        // without re-adding.
        SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.ColorEffects.Add(Data);
        IsStarted = true;
    }

    private void OnEnable()
    {
        // Start makes the first add; after that, each enable puts back what OnDisable removed.
        if (IsStarted)
        {
            SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.ColorEffects.Add(Data);
        }
    }

    private void OnDisable()
    {
        // The grid singleton may already be gone when disabling during shutdown.
        if (SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance != null)
        {
            SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.ColorEffects.Remove(Data);
        }
    }

    // Update is called once per frame
    void Update()
    {
        Data.Position = transform.position;
    }
}
