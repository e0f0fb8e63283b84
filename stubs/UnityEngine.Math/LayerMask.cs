// Stand-in for UnityEngine (CoreModule): LayerMask, with the layer table the host defines (StandIn.Layers).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>Layer index of a name in the host's layer table, or -1.</summary>
        public static int NameToLayer(string layerName) => layerName != null && StandIn.Layers.ByName.TryGetValue(layerName, out int i) ? i : -1;
        public static string LayerToName(int layer)
        {
            foreach (var kv in StandIn.Layers.ByName) if (kv.Value == layer) return kv.Key;
            return "";
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}

namespace StandIn
{
    /// <summary>The project's layer table (Unity's Tags and Layers settings); the host defines the game's layers.</summary>
    public static class Layers
    {
        internal static readonly Dictionary<string, int> ByName = new Dictionary<string, int>
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5,
        };
        public static void Define(string name, int index)
        {
            if (index < 0 || index > 31) throw new ArgumentOutOfRangeException(nameof(index));
            ByName[name] = index;
        }
    }
}
