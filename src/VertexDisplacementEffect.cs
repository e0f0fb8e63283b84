/*
 * Holds a runtime-only position plus minimum and maximum radius settings.
 */
using UnityEngine;

[System.Serializable]
public class VertexDisplacementEffect
{
    [System.NonSerialized] public Vector3 Position;
    public float MinRadius;
    public float MaxRadius = 1;
}
