// Stand-in for Steamworks.NET (Steamworks): a Steam client that keeps what it is told and prints each change.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>True (and the API usable) while StandIn.SteamState.Running is set (the default).</summary>
        public static bool Init() => StandIn.SteamState.Initialized = StandIn.SteamState.Running;
        public static bool IsSteamRunning() => StandIn.SteamState.Running;
        public static void RunCallbacks() { }
        public static void Shutdown() => StandIn.SteamState.Initialized = false;
    }

    /// <summary>Achievements; every call fails (returns false) before SteamAPI.Init succeeded.</summary>
    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName)
        {
            if (!StandIn.SteamState.Initialized || string.IsNullOrEmpty(pchName)) return false;
            if (StandIn.SteamState.achievements.Add(pchName)) StandIn.Engine.Log($"[Steam] achievement {pchName} set");
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = StandIn.SteamState.Initialized && pchName != null && StandIn.SteamState.achievements.Contains(pchName);
            return StandIn.SteamState.Initialized;
        }

        public static bool ClearAchievement(string pchName)
        {
            if (!StandIn.SteamState.Initialized || pchName == null) return false;
            if (StandIn.SteamState.achievements.Remove(pchName)) StandIn.Engine.Log($"[Steam] achievement {pchName} cleared");
            return true;
        }

        public static bool StoreStats()
        {
            if (StandIn.SteamState.Initialized) StandIn.SteamState.StoreCount++;
            return StandIn.SteamState.Initialized;
        }
    }

    /// <summary>Rich presence; each change prints the whole presence, e.g. `[Steam] rich presence steam_display=#Surviving minutes=3`.</summary>
    public static class SteamFriends
    {
        /// <summary>A null or empty value removes the key.</summary>
        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            if (!StandIn.SteamState.Initialized || string.IsNullOrEmpty(pchKey)) return false;
            var rp = StandIn.SteamState.presence;
            bool changed = string.IsNullOrEmpty(pchValue) ? rp.Remove(pchKey) : !(rp.TryGetValue(pchKey, out var old) && old == pchValue);
            if (!string.IsNullOrEmpty(pchValue)) rp[pchKey] = pchValue;
            if (changed) PrintPresence();
            return true;
        }

        public static void ClearRichPresence()
        {
            if (!StandIn.SteamState.Initialized || StandIn.SteamState.presence.Count == 0) return;
            StandIn.SteamState.presence.Clear();
            PrintPresence();
        }

        static void PrintPresence()
        {
            var parts = new List<string>();
            foreach (var kv in StandIn.SteamState.presence) parts.Add(kv.Key + "=" + kv.Value);
            StandIn.Engine.Log(parts.Count == 0 ? "[Steam] rich presence cleared" : "[Steam] rich presence " + string.Join(" ", parts));
        }
    }
}

namespace StandIn
{
    /// <summary>What the stand-in Steam client was told; reset by Engine.Start. Hosts and tests read it here.</summary>
    public static class SteamState
    {
        internal static readonly HashSet<string> achievements = new();
        internal static readonly Dictionary<string, string> presence = new(); // kept in the order keys were first set

        /// <summary>Whether a Steam client "is running": what SteamAPI.Init/IsSteamRunning answer. Default true.</summary>
        public static bool Running { get; set; } = true;
        /// <summary>True after a successful SteamAPI.Init.</summary>
        public static bool Initialized { get; internal set; }
        /// <summary>How many times StoreStats was called after Init.</summary>
        public static int StoreCount { get; internal set; }
        public static IReadOnlyCollection<string> Achievements => achievements;
        public static IReadOnlyDictionary<string, string> RichPresence => presence;

        [ModuleInit]
        static void Reset()
        {
            achievements.Clear(); presence.Clear();
            Initialized = false; StoreCount = 0;
        }
    }
}
