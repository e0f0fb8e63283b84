/// <summary>
/// Easing curve types, 31 of them before Count (Linear at 0, BackEaseInOut at 30). The Bounce
/// entries are listed InOut, Out, In, unlike the In, Out, InOut order of every other family, so
/// numeric values do not follow one pattern.
/// </summary>
[System.Serializable]
public enum InterpolationTypeId
{
    Linear,
    CubicEaseIn,
    CubicEaseOut,
    CubicEaseInOut,
    QuadraticEaseIn,
    QuadraticEaseOut,
    QuadraticEaseInOut,
    QuarticEaseIn,
    QuarticEaseOut,
    QuarticEaseInOut,
    QuinticEaseIn,
    QuinticEaseOut,
    QuinticEaseInOut,
    ElasticEaseIn,
    ElasticEaseOut,
    ElasticEaseInOut,
    BounceEaseInOut,
    BounceEaseOut,
    BounceEaseIn,
    SineEaseIn,
    SineEaseOut,
    SineEaseInOut,
    CircularEaseIn,
    CircularEaseOut,
    CircularEaseInOut,
    ExpotentialEaseIn,
    ExpotentialEaseOut,
    ExpotentialEaseInOut,
    BackEaseIn,
    BackEaseOut,
    BackEaseInOut,
    Count
}
