/// <summary>
/// Hotkey actions with None at 0 and Count last at 16, which equals the number of entries before
/// it, None included.
/// </summary>
public enum HotkeyId
{
    None,
    MoveUp,
    MoveDown,
    MoveLeft,
    MoveRight,
    Menu,
    MainActionButton,       
    SecondaryActionButton,  
    ThirdActionButton,      
    FourthActionButton,     
    FifthActionButton,      
    SixthActionButton,      
    SeventhActionButton,    
    EighthActionButton,     
    Delete,
    Select,         
    Count           // always last
}
