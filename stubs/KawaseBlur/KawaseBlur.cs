// Stand-in for the Kawase blur URP renderer feature (global class KawaseBlur): visual only, keeps its on/off state.
public class KawaseBlur : UnityEngine.Rendering.Universal.ScriptableRendererFeature
{
    /// <summary>The game assigns this from the renderer data's first feature (GameBoot).</summary>
    public static KawaseBlur KawaseBlurEffect;

    /// <summary>Whether the blur was last switched on through SetActiveStatus.</summary>
    public bool ActiveStatus { get; private set; }

    public void SetActiveStatus(bool status) => ActiveStatus = status;

    [StandIn.ModuleInit] static void Reset() => KawaseBlurEffect = null; // a fresh run finds no blur until GameBoot sets it
}
