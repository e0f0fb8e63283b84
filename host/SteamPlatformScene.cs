// Builds the scene in code (filled in by its issue).
public static class SteamPlatformScene
{
    public static void Build()
    {
    }
}
