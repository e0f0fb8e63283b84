// Builds the scene in code (filled in by its issue).
public static class MenuScene
{
    public static void Build()
    {
    }
}
