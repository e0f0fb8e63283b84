/// <summary>
/// Font roles; Primary is 0 and therefore the default value.
/// </summary>
public enum FontType
{
    Primary,
    Secondary,
    Header,
}
