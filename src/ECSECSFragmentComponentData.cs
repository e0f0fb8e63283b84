/*
 * Fragment scale-fade timing: authored min and max ranges for fade start and fade length, plus a
 * runtime timer, fade start and end times and original scale.
 */
using System;
using Unity.Entities;

[Serializable]
public struct ECSECSFragmentComponentData : IComponentData
{
    public float MinTimeToStartScaleFade;
    public float MaxTimeToStartScaleFade;
    public float FadeScaleMinLength;
    public float FadeScaleMaxLength;

    [NonSerialized]
    public float Timer;
    [NonSerialized]
    public float TimeBeginFadeAt;
    [NonSerialized]
    public float TimeEndFadeAt;
    [NonSerialized]
    public float OriginalScale;
}
