/// <summary>
/// Ship variants; Default is 0 and so the default value.
/// </summary>
public enum SubShipType
{
    Default,
    Randomizer,
    Greedy,
    Sandbox,
    Wonder,
    Destroyer,
    TimeCrawler,
    Drifter,
    Challenger,
}
