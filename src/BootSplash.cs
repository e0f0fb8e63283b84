/// <summary>
/// The boot logo shown until GameBoot's console load sequence has its loading screen up.
/// </summary>
public class BootSplash : SingletonMonoBehaviour<BootSplash>
{
}
