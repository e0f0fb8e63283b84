using Steamworks;
using UnityEngine;

/// <summary>
/// Shows what the player is doing on the platform's friends list. Lives in the SteamPlatform scene;
/// every caller null-checks it.
/// </summary>
public class RichPresenceManager : SingletonMonoBehaviour<RichPresenceManager>
{
    protected override void Awake()
    {
        base.Awake();
        SteamAPI.Init();
    }

    /// <summary>
    /// Displays the localized presence string "#" + id; value (the minutes survived for Surviving)
    /// fills its %minutes% slot, and null clears it.
    /// </summary>
    public void SetPresence(PresenceId id, string value)
    {
        SteamFriends.SetRichPresence("minutes", value);
        SteamFriends.SetRichPresence("steam_display", "#" + id);
    }
}
