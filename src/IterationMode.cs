/// <summary>
/// Whether something runs once (0) or repeats (1).
/// </summary>
public enum IterationMode
{
    runOnlyOnce,
    repeating,
}
