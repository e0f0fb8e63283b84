/// <summary>
/// Three camera zoom steps, ordered Near, Normal, Far as values 0 to 2.
/// </summary>
public enum CameraZoomLevel
{
    Near, 
    Normal, 
    Far
}
