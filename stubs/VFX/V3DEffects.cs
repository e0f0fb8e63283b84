// Stand-in for the V3D laser effects and the force-field shader controller (global classes): visual only, plain state.
using UnityEngine;

public class LaserLineV3D : MonoBehaviour
{
    public float maxLength = 32f;
}

public class ProgressControlV3D : MonoBehaviour
{
    public bool always;
    public Color finalColor = Color.white;
}

public class EndPointEffectControllerV3D : MonoBehaviour { }

public class ForceFieldControllerCustom : MonoBehaviour
{
    public ParticleSystem controlParticleSystem;
    [SerializeField] int proceduralGradientRampIndex;
    [SerializeField] float linearProgress;

    public int ProceduralGradientRampIndex { get => proceduralGradientRampIndex; set => proceduralGradientRampIndex = value; }
    /// <summary>Bakes the gradient ramp into the shader's texture: visual only.</summary>
    public void UpdateRampTexture() { }
    public void SetLinearProgress(float progress) => linearProgress = progress;
}
