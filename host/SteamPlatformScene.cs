// The "SteamPlatform" scene: the platform services (loaded additively by GameBoot, stays for the whole session).
public static class SteamPlatformScene
{
    public static void Build()
    {
        global::Build.Go("AchievementManager").Add<AchievementManager>();
        global::Build.Go("RichPresenceManager").Add<RichPresenceManager>();
        global::Build.Go("DiscordAssistant").Add<DiscordAssistant>().ClientId = 1000000000000000001; // placeholder application id
    }
}
