// Builds the scene in code (filled in by its issue).
public static class GameScene
{
    public static void Build()
    {
    }
}
