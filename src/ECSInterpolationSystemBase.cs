/*
 * Eases a value from a start to an end over a time span along one of many curves, for the systems
 * that derive from this abstract base. GetValue clamps the elapsed time into the span and measures
 * the distance as a positive amount with a separate sign. The chosen curve turns the time into a
 * portion of that distance, and the signed portion is then added to the start. The two bounce
 * helpers supply the bounce curves, with the ease-in built by mirroring the ease-out.
 */
using Unity.Burst;
using UnityEngine;

[BurstCompile]
public abstract partial class ECSInterpolationSystemBase : Unity.Entities.SystemBase
{
    /// <summary>
    /// Every curve divides by timeLength, so it must be above zero. Both time arguments are
    /// readings subtracted from each other, so they must come from the same clock.
    /// </summary>
    public static float GetValue(float startValue, float endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength, float currentElapsedTime)
    {
        // An id that matches no case leaves this unchanged, so the call jumps straight to the end
        // value.
        float valueToReturn = endValue;

        // With timeStarted 1, currentElapsedTime 2.5 and timeLength 2, this is 1.5. The clamps
        // below keep a finished transition at its final value.
        float timeElapsed = currentElapsedTime - timeStarted;

        //if we're greater than the time length, just make it a max
        if (timeElapsed >= timeLength)
            timeElapsed = timeLength;

        //if we're less than 0, just make it 0
        if (timeElapsed < 0)
            timeElapsed = 0;

        // Curves work on a positive distance and the sign is applied afterwards, so a falling
        // transition mirrors a rising one. Linear from 10 to 4 over 2, one second in, gives
        // distance 6, portion 6 * 1 / 2 = 3, multiplier -1 and a result of 10 - 3 = 7.
        float newChange = Mathf.Abs(endValue - startValue);
        float currentTime = timeElapsed;
        float multiplier = 1;

        if (endValue < startValue)
            multiplier = -1;

        // Many cases reassign currentTime inside the expression. Operands are evaluated left to
        // right, so the later currentTime factors already see the normalized value, and only one
        // case runs per call.
        switch (transitionType)
        {
            case InterpolationTypeId.Linear:
                {
                    valueToReturn = newChange * currentTime / timeLength;

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.QuadraticEaseIn:
                {
                    // Halfway through, currentTime becomes 0.5 and the portion is 0.25 of the
                    // distance.
                    valueToReturn = newChange * (currentTime /= timeLength) * currentTime;

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.QuadraticEaseOut:
                {
                    // t * (t - 2) is negative on 0 to 1, hence the leading minus. At t 0.5 the
                    // portion is -(0.5 * -1.5) = 0.75.
                    valueToReturn = -newChange * (currentTime /= timeLength) * (currentTime - 2);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.QuadraticEaseInOut:
                {
                    // Dividing by half the length puts currentTime on 0 to 2. Below 1 is the
                    // accelerating first half; otherwise the shifted second half decelerates, and
                    // each half covers half the distance. The other in-out curves split time the
                    // same way.
                    if ((currentTime /= timeLength / 2) < 1)
                        valueToReturn = newChange / 2 * currentTime * currentTime;
                    else
                        valueToReturn = -newChange / 2 * ((--currentTime) * (currentTime - 2) - 1);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.CubicEaseIn:
                {
                    valueToReturn = newChange * (currentTime /= timeLength) * currentTime * currentTime;

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.CubicEaseOut:
                {
                    // Shifting to t / length - 1 runs currentTime from -1 to 0, so t^3 + 1 goes
                    // from 0 to 1. Halfway it is -0.125 + 1 = 0.875.
                    valueToReturn = newChange * ((currentTime = currentTime / timeLength - 1) * currentTime * currentTime + 1);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.CubicEaseInOut:
                {
                    if ((currentTime /= timeLength / 2) < 1)
                        valueToReturn = newChange / 2 * currentTime * currentTime * currentTime;
                    else
                        valueToReturn = newChange / 2 * ((currentTime -= 2) * currentTime * currentTime + 2);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.QuarticEaseIn:
                {
                    valueToReturn = newChange * (currentTime /= timeLength) * currentTime * currentTime * currentTime;

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.QuarticEaseOut:
                {
                    valueToReturn = -newChange * ((currentTime = currentTime / timeLength - 1) * currentTime * currentTime * currentTime - 1);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.QuarticEaseInOut:
                {
                    if ((currentTime /= timeLength / 2) < 1)
                        valueToReturn = newChange / 2 * currentTime * currentTime * currentTime * currentTime;
                    else
                        valueToReturn = -newChange / 2 * ((currentTime -= 2) * currentTime * currentTime * currentTime - 2);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.QuinticEaseIn:
                {
                    valueToReturn = newChange * (currentTime /= timeLength) * currentTime * currentTime * currentTime * currentTime;

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.QuinticEaseOut:
                {
                    valueToReturn = newChange * ((currentTime = currentTime / timeLength - 1) * currentTime * currentTime * currentTime * currentTime + 1);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.QuinticEaseInOut:
                {
                    if ((currentTime /= timeLength / 2) < 1)
                        valueToReturn = newChange / 2 * currentTime * currentTime * currentTime * currentTime * currentTime;
                    else
                        valueToReturn = newChange / 2 * ((currentTime -= 2) * currentTime * currentTime * currentTime * currentTime + 2);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.ElasticEaseIn:
                {
                    if ((currentTime /= timeLength) == 1)
                        valueToReturn = newChange;
                    else
                    {
                        // The period is 0.3 of the length, and the quarter-period shift puts the
                        // sine at -1 when the shifted time reaches 0, so the last swing lands on
                        // the full distance. The power of 2 shrinks the earlier swings, down to
                        // 2^-10 at the start.
                        float period = timeLength * 0.3f;
                        float phaseShift = period / 4;
                        valueToReturn = -(newChange * Mathf.Pow(2, 10 * (currentTime -= 1)) * Mathf.Sin((currentTime * timeLength - phaseShift) * 2 * Mathf.PI / period));
                    }

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.ElasticEaseOut:
                {
                    if ((currentTime /= timeLength) == 1)
                        valueToReturn = newChange;
                    else
                    {
                        float period = timeLength * 0.3f;
                        float phaseShift = period / 4;
                        // Here the power of 2 decays, so the swings around the full distance die
                        // out toward the end. At t 0 the sine is -1 and the portion is -distance +
                        // distance = 0.
                        valueToReturn = newChange * Mathf.Pow(2, -10 * currentTime) * Mathf.Sin((currentTime * timeLength - phaseShift) * 2 * Mathf.PI / period) + newChange;
                    }

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.ElasticEaseInOut:
                {
                    // With time halved onto 0 to 2, an exact 2 returns the whole distance, and the
                    // period widens to 0.45 of the length. The second half oscillates around the
                    // full distance with swings that start half its size and decay.
                    if ((currentTime /= timeLength / 2) == 2) {
                        valueToReturn = newChange;
                    } else {
                        float period = timeLength * 0.45f;
                        float phaseShift = period / 4;
                        if (currentTime < 1)
                            valueToReturn = -.5f * (newChange * Mathf.Pow(2, 10 * (currentTime -= 1)) * Mathf.Sin((currentTime * timeLength - phaseShift) * 2 * Mathf.PI / period));
                        else
                            valueToReturn = newChange * Mathf.Pow(2, -10 * (currentTime -= 1)) * Mathf.Sin((currentTime * timeLength - phaseShift) * 2 * Mathf.PI / period) * .5f + newChange;
                    }

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.BounceEaseIn:
                {
                    valueToReturn = BounceEaseIn(currentTime, timeLength, newChange);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.BounceEaseOut:
                {
                    valueToReturn = BounceEaseOut(currentTime, timeLength, newChange);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.BounceEaseInOut:
                {
                    // The first half runs the bounce-in at double speed and halves it. The second
                    // half runs the bounce-out on the remaining time, halves it and adds half the
                    // distance, so at exactly half the length the result is 0.5.
                    if (currentTime < timeLength / 2)
                        valueToReturn = BounceEaseIn(currentTime * 2, timeLength, newChange) * .5f;
                    else
                        valueToReturn = BounceEaseOut(currentTime * 2 - timeLength, timeLength, newChange) * .5f + newChange * .5f;

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.SineEaseIn:
                {
                    // The sine curves divide inline instead of reassigning currentTime. cos(0) = 1
                    // gives 0 at the start, and cos(pi/2) = 0 gives the full distance at the end.
                    valueToReturn = -newChange * Mathf.Cos(currentTime / timeLength * (Mathf.PI / 2)) + newChange;

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.SineEaseOut:
                {
                    valueToReturn = newChange * Mathf.Sin(currentTime / timeLength * (Mathf.PI / 2));

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.SineEaseInOut:
                {
                    valueToReturn = -newChange / 2 * (Mathf.Cos(Mathf.PI * currentTime / timeLength) - 1);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.CircularEaseIn:
                {
                    // On normalized t from 0 to 1 the root's argument stays within 0 to 1, so 1 -
                    // sqrt(1 - t^2) traces a quarter circle from 0 to the whole distance.
                    valueToReturn = -newChange * (Mathf.Sqrt(1 - (currentTime /= timeLength) * currentTime) - 1);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.CircularEaseOut:
                {
                    valueToReturn = newChange * Mathf.Sqrt(1 - (currentTime = currentTime / timeLength - 1) * currentTime);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.CircularEaseInOut:
                {
                    if ((currentTime /= timeLength / 2) < 1)
                        valueToReturn = -newChange / 2 * (Mathf.Sqrt(1 - currentTime * currentTime) - 1);
                    else
                        valueToReturn = newChange / 2 * (Mathf.Sqrt(1 - (currentTime -= 2) * currentTime) + 1);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.ExpotentialEaseIn:
                {
                    // 2^(10(t-1)) is 2^-10, not 0, at t 0, so the start is special-cased. The
                    // ease-out below does the same for the end, where 1 - 2^-10 falls just short.
                    valueToReturn = (currentTime == 0) ? 0 : newChange * Mathf.Pow(2, 10 * (currentTime / timeLength - 1));

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.ExpotentialEaseOut:
                {
                    valueToReturn = (currentTime == timeLength) ? 0 + newChange : newChange * (-Mathf.Pow(2, -10 * currentTime / timeLength) + 1);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.ExpotentialEaseInOut:
                {
                    // Both endpoints are caught before the halving because the halved formulas
                    // miss them by 2^-10 of half the distance.
                    if (currentTime == 0)
                        valueToReturn = 0;

                    else if (currentTime == timeLength)
                        valueToReturn = newChange;

                    else if ((currentTime /= timeLength / 2) < 1)
                        valueToReturn = newChange / 2 * Mathf.Pow(2, 10 * (currentTime - 1));

                    else
                        valueToReturn = newChange / 2 * (-Mathf.Pow(2, -10 * --currentTime) + 2);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.BackEaseIn:
                {
                    // With this factor, t^2 * (2.70158t - 1.70158) is negative until t passes
                    // about 0.63, so the value first moves away from the end before accelerating
                    // to it.
                    valueToReturn = newChange * (currentTime /= timeLength) * currentTime * ((1.70158f + 1) * currentTime - 1.70158f);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.BackEaseOut:
                {
                    // Shifting t onto -1 to 0 makes the value pass the full distance, about 1.046
                    // at t 0.8, before settling onto it at the end.
                    valueToReturn = newChange * ((currentTime = currentTime / timeLength - 1) * currentTime * ((1.70158f + 1) * currentTime + 1.70158f) + 1);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
            case InterpolationTypeId.BackEaseInOut:
                {
                    // s is scaled by 1.525 inside whichever branch runs, giving about 2.5949 for a
                    // deeper dip and a larger pass.
                    float s = 1.70158f;
                    if ((currentTime /= timeLength / 2) < 1)
                        valueToReturn = newChange / 2 * (currentTime * currentTime * (((s *= (1.525f)) + 1) * currentTime - s));
                    else
                        valueToReturn = newChange / 2 * ((currentTime -= 2) * currentTime * (((s *= (1.525f)) + 1) * currentTime + s) + 2);

                    valueToReturn = startValue + valueToReturn * multiplier;
                    break;
                }
        }

        return valueToReturn;
    }

    /// <summary>
    /// Feeds in the remaining time and subtracts the result from the full value, so the bounces
    /// grow toward the end instead of settling.
    /// </summary>
    private static float BounceEaseIn(float timeElapsed, float timeLength, float value)
    {
        return value - BounceEaseOut(timeLength - timeElapsed, timeLength, value);
    }

    private static float BounceEaseOut(float timeElapsed, float timeLength, float value)
    {
        // Normalized time is split into four parabolic arcs. 7.5625 is 2.75 squared, so the first
        // arc reaches the full value exactly at t = 1/2.75.
        if ((timeElapsed /= timeLength) < (1 / 2.75f))
        {
            return value * (7.5625f * timeElapsed * timeElapsed);
        }
        else if (timeElapsed < (2 / 2.75f))
        {
            // Each later arc meets the full value at both ends and dips in between. This one
            // bottoms at 0.75 when t is 1.5/2.75.
            return value * (7.5625f * (timeElapsed -= (1.5f / 2.75f)) * timeElapsed + 0.75f);
        }
        else if (timeElapsed < (2.5 / 2.75))
        {
            return value * (7.5625f * (timeElapsed -= (2.25f / 2.75f)) * timeElapsed + 0.9375f);
        }

        // The last arc bottoms at 0.984375 and reaches the full value at t 1, where 7.5625 *
        // (0.125 / 2.75)^2 = 0.015625.
        return value * (7.5625f * (timeElapsed -= (2.625f / 2.75f)) * timeElapsed + 0.984375f);
    }
}
