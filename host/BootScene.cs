// Builds the scene in code (filled in by its issue).
public static class BootScene
{
    public static void Build()
    {
    }
}
