/// <summary>
/// Enemy ship kinds backed by int, with None at 0 and Count last at 16; the fifteen kinds between
/// them match the prefab library's Enemies fields.
/// </summary>
public enum EnemyShipId: int
{
    None,
    FollowerShip,
    FastFollowerShip,
    AcceleratorShip,
    SplitterAcceleratorShip,
    ExploderLargeShip,
    ExploderShip,
    DasherShip,
    MultiDasherShip,
    RoamerPurpleStarShip,
    GridWalkerShip,
    GridWalkerFranticShip,
    RotatorShip,
    HopperShip,
    DirectionalWalkerShip,
    GeneratorShip,
    Count //!always last
}
