/// <summary>
/// Languages as int values, with EN at 0 as the default; the names follow ISO 639-1 codes.
/// </summary>
public enum SupportedLanguages : int
{
    EN,
    EL,
    FR,
    IT,
    DE,
    ES,
    JA,
    KO,
    PT,
    RU,
    ZH,
    NL
}
