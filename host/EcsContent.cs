// The baked ECS content: the prefab library sub-scene that the boot scene holds (filled in by the run issue).
using UnityEngine;

public static class EcsContent
{
    /// <summary>Builds the authoring objects of the prefab library under the boot scene and bakes them.</summary>
    public static void BuildSubScene()
    {
    }
}
