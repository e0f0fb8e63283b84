

/// <summary>
/// TimeCrawler sub-ship sets the time controller's sub-ship timescale modifier to TimescaleModifier
/// in Start and back to 1 when disabled. Its session-end listener resets only its own field.
/// </summary>
public class TimeCrawler : PlayerSubShip
{
    public float TimescaleModifier = 1.3f;

    void Start()
    {
        SingletonMonoBehaviour<TimeController>.Instance.TimeCrawlerSubShipModifier = TimescaleModifier;
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnSessionEnded.Add(() => TimescaleModifier = 1);
    }

    void OnDisable()
    {
        SingletonMonoBehaviour<TimeController>.Instance.TimeCrawlerSubShipModifier = 1f;
    }
}
