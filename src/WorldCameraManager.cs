using Cinemachine;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Owns the world camera and its two virtual cameras: the steady one of the menu and the one
/// following the ship in a run. Zoom is the following camera's distance to the ship: a base per
/// CameraZoomLevel plus a relative zoom (the level-up screens zoom in and back out). Shakes set the
/// noise amplitude for a while and are skipped while the ScreenShake option is Off. The
/// CinemachineBrain on CameraRef's object puts the camera where the live virtual camera is.
/// </summary>
public class WorldCameraManager : SingletonMonoBehaviour<WorldCameraManager>
{
    /// <summary>
    /// Carries UniversalAdditionalCameraData (antialiasing). Canvases and Helpers.IsVisible use it.
    /// </summary>
    public Camera CameraRef;
    public CinemachineVirtualCamera VCam_Steady;
    public CinemachineVirtualCamera VCam_Following;

    [Header("Following camera distance per zoom level")]
    [SerializeField] private float _distanceNear = 30f;
    [SerializeField] private float _distanceNormal = 40f;
    [SerializeField] private float _distanceFar = 50f;

    [Header("Shake")]
    [SerializeField] private float _shakeFrequency = 1f;

    const string ZoomTweenId = "WorldCameraManager.Zoom";

    /// <summary>
    /// Relative zoom now (tweened) and where the running zoom tween ends; positive is closer.
    /// </summary>
    float _zoom, _zoomTarget;
    float _shakeTimeLeft;
    ToggleOption _screenShake = ToggleOption.On;

    public CameraZoomLevel CurrentZoomLevel { get; private set; }

    public ToggleOption ScreenShake
    {
        get { return _screenShake; }
        set
        {
            _screenShake = value;
            if (value == ToggleOption.Off) ResetCameraShake();
        }
    }

    void Start()
    {
        // The noise is only for shakes, so the cameras start still.
        ResetCameraShake();

        // GameSettings loads its options in its Awake, which has run by now.
        var settings = SingletonMonoBehaviour<GameSettings>.Instance;
        if (settings != null && settings.Options != null)
        {
            _screenShake = settings.Options.Graphics.ScreenShake;
            FollowingCamera_SetBaseZoom(settings.Options.Gameplay.CameraZoom);
        }
    }

    /// <summary>
    /// Places the virtual camera at the scene's camera setup (position and rotation).
    /// </summary>
    public void SetCameraPosition(CinemachineVirtualCamera cam, Transform setup)
    {
        cam.transform.position = setup.position;
        cam.transform.rotation = setup.rotation;
    }

    /// <summary>
    /// Sets the following camera's distance to the level's value, dropping any relative zoom.
    /// </summary>
    public void FollowingCamera_SetBaseZoom(CameraZoomLevel level)
    {
        CurrentZoomLevel = level;
        DOTween.Kill(ZoomTweenId);
        _zoom = _zoomTarget = 0f;
        ApplyZoom();
    }

    /// <summary>
    /// Zooms the following camera in by amount (out when negative) over duration, on unscaled
    /// time since the upgrade screens stop time. It adds to the end of a zoom still running, so an
    /// in and an out of the same amount always return to the base.
    /// </summary>
    public void FollowingCamera_RelativeZoom(float amount, float duration)
    {
        _zoomTarget += amount;
        DOTween.Kill(ZoomTweenId);
        DOTween.To(() => _zoom, x => { _zoom = x; ApplyZoom(); }, _zoomTarget, duration).SetUpdate(true).SetEase(Ease.OutSine).SetId(ZoomTweenId);
    }

    /// <summary>
    /// Shakes for duration seconds (unscaled) with the given noise amplitude; a newer shake replaces
    /// the current one.
    /// </summary>
    public void CameraShakeForTime(float duration, float amount)
    {
        if (ScreenShake == ToggleOption.Off) return;
        _shakeTimeLeft = duration;
        SetNoise(VCam_Steady, amount, _shakeFrequency);
        SetNoise(VCam_Following, amount, _shakeFrequency);
    }

    public void ResetCameraShake()
    {
        _shakeTimeLeft = 0f;
        SetNoise(VCam_Steady, 0f, 0f);
        SetNoise(VCam_Following, 0f, 0f);
    }

    float FollowingDistance()
    {
        float distance = CurrentZoomLevel == CameraZoomLevel.Near ? _distanceNear : CurrentZoomLevel == CameraZoomLevel.Far ? _distanceFar : _distanceNormal;
        return Mathf.Max(0.1f, distance - _zoom);
    }

    void ApplyZoom()
    {
        if (VCam_Following == null) return;
        var body = VCam_Following.GetCinemachineComponent<CinemachineFramingTransposer>();
        if (body != null) body.m_CameraDistance = FollowingDistance();
    }

    static void SetNoise(CinemachineVirtualCamera cam, float amplitude, float frequency)
    {
        if (cam == null) return;
        var noise = cam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        if (noise == null) return;
        noise.m_AmplitudeGain = amplitude;
        noise.m_FrequencyGain = frequency;
    }

    void Update()
    {
        if (_shakeTimeLeft > 0f && (_shakeTimeLeft -= Time.unscaledDeltaTime) <= 0f) ResetCameraShake();
    }
}
