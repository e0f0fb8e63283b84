/*
 * Easing curves that map elapsed time to a value between a start and an end. The float overload
 * does the work; the Color, Vector2 and Vector3 overloads run it per component with the same
 * timing, and the int overload truncates its result. Time is taken as currentTime minus
 * timeStarted, clamped to 0..timeLength, and each curve yields an offset measured along the
 * absolute distance, which is then added to startValue with the sign of the direction. A
 * currentTime of 0 stands for "now", read from Time.unscaledTime.
 */
using UnityEngine;

public static class Interpolations {
  public static Color GetValue(Color startValue, Color endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength, float currentTime = 0) {
    return new Color(GetValue(startValue.r, endValue.r, transitionType, timeStarted, timeLength, currentTime),
                     GetValue(startValue.g, endValue.g, transitionType, timeStarted, timeLength, currentTime),
                     GetValue(startValue.b, endValue.b, transitionType, timeStarted, timeLength, currentTime),
                     GetValue(startValue.a, endValue.a, transitionType, timeStarted, timeLength, currentTime));
  }

  public static Vector2 GetValue(Vector2 startValue, Vector2 endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength, float currentTime = 0) {
    return new Vector2(GetValue(startValue.x, endValue.x, transitionType, timeStarted, timeLength, currentTime),
                       GetValue(startValue.y, endValue.y, transitionType, timeStarted, timeLength, currentTime));
  }

  public static Vector3 GetValue(Vector3 startValue, Vector3 endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength, float currentTime = 0) {
    return new Vector3(GetValue(startValue.x, endValue.x, transitionType, timeStarted, timeLength, currentTime),
                       GetValue(startValue.y, endValue.y, transitionType, timeStarted, timeLength, currentTime),
                       GetValue(startValue.z, endValue.z, transitionType, timeStarted, timeLength, currentTime));
  }

  public static int GetValue(int startValue, int endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength) {
    // Passes currentTime 0, so this overload always measures against Time.unscaledTime; the cast
    // truncates toward zero, e.g. 7.9 becomes 7.
    return (int)GetValue(startValue, endValue, transitionType, timeStarted, timeLength, 0);
  }

  /// <summary>
  /// interpolate specific value from starting to ending value
  /// </summary>
  /// <param name="startValue">value from</param>
  /// <param name="endValue">value to</param>
  /// <param name="transitionType">type of interpolation</param>
  /// <param name="timeStarted">time when the interpolation started</param>
  /// <param name="timeLength">time the interpolation should be performed</param>
  /// <param name="currentTime">optional: current time, otherwise the current time will be set the unscaledTime and the timeLength should be unscaled as well</param>
  /// <returns>the interpolated value</returns>
  public static float GetValue(float startValue, float endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength, float currentTime = 0) {
    // Only survives if transitionType matches none of the cases below.
    float value = endValue;

    // Exactly 0 marks "not given", so a real clock reading of 0 is replaced as well.
    if (currentTime == 0) {
      currentTime = Time.unscaledTime;
    }

    float t = currentTime - timeStarted;

    // Clamping makes late times give the end value and early times the start value: timeStarted 2,
    // length 1, currentTime 5 gives t = 1.
    if (t >= timeLength) {
      t = timeLength;
    }

    if (t < 0) {
      t = 0;
    }

    // Curves work on a non-negative distance and the multiplier restores the sign: start 10, end 4
    // gives distance 6 and multiplier -1, so a full offset of 6 lands on 4. Every curve divides by
    // timeLength, so it must be positive.
    float distance = Mathf.Abs(endValue - startValue);
    float timeElapsed = t;

    float directionMultiplier = 1f;
    if (endValue < startValue) {
      directionMultiplier = -1f;
    }

    switch (transitionType) {
      case InterpolationTypeId.Linear:
        // Start 0, end 10, length 2, t 0.5 gives 10 * 0.5 / 2 = 2.5.
        value = distance * timeElapsed / timeLength;
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.QuadraticEaseIn:
        // The compound assignment normalizes time to u in 0..1 in place, and the following factor
        // reads the updated value, so this is distance * u * u.
        value = distance * (timeElapsed /= timeLength) * timeElapsed;
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.QuadraticEaseOut:
        // -u(u - 2) equals u(2 - u); at u = 0.5 it gives 0.75 of the distance.
        value = -distance * (timeElapsed /= timeLength) * (timeElapsed - 2);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.QuadraticEaseInOut:
        // In-out forms divide by half the length so time runs 0..2: below 1 is the accelerating
        // half, the rest decelerates. For u = 1.5 the pre-decrement gives 0.5, and -1/2 * (0.5 *
        // -1.5 - 1) = 0.875 of the distance.
        if ((timeElapsed /= timeLength / 2) < 1) {
          value = (distance / 2) * timeElapsed * timeElapsed;
        } else {
          value = -distance / 2 * ((--timeElapsed) * (timeElapsed - 2) - 1);
        }
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.CubicEaseIn:
        value = distance * (timeElapsed /= timeLength) * timeElapsed * timeElapsed;
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.CubicEaseOut:
        // Shifting time to u - 1 in -1..0 makes (u - 1)^3 + 1 rise from 0 to 1 while slowing; u =
        // 0.5 gives 0.875.
        value = distance * ((timeElapsed = timeElapsed / timeLength - 1) * timeElapsed * timeElapsed + 1);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.CubicEaseInOut:
        if ((timeElapsed /= timeLength / 2) < 1) {
          value = distance / 2 * timeElapsed * timeElapsed * timeElapsed;
        } else {
          // Time is moved back by 2 so the second half mirrors the first; at time 2 this gives
          // distance / 2 * 2, the full distance.
          value = distance / 2 * ((timeElapsed -= 2) * timeElapsed * timeElapsed + 2);
        }
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.QuarticEaseIn:
        value = distance * (timeElapsed /= timeLength) * timeElapsed * timeElapsed * timeElapsed;
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.QuarticEaseOut:
        // Equals 1 - (u - 1)^4; u = 0.5 gives 0.9375.
        value = -distance * ((timeElapsed = timeElapsed / timeLength - 1) * timeElapsed * timeElapsed * timeElapsed - 1);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.QuarticEaseInOut:
        if ((timeElapsed /= timeLength / 2) < 1) {
          value = distance / 2 * timeElapsed * timeElapsed * timeElapsed * timeElapsed;
        } else {
          // At time 2 the shifted value is 0, giving -distance / 2 * -2, the full distance.
          value = -distance / 2 * ((timeElapsed -= 2) * timeElapsed * timeElapsed * timeElapsed - 2);
        }
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.QuinticEaseIn:
        value = distance * (timeElapsed /= timeLength) * timeElapsed * timeElapsed * timeElapsed * timeElapsed;
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.QuinticEaseOut:
        // u = 0.5 gives (-0.5)^5 + 1 = 0.96875.
        value = distance * ((timeElapsed = timeElapsed / timeLength - 1) * timeElapsed * timeElapsed * timeElapsed * timeElapsed + 1);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.QuinticEaseInOut:
        if ((timeElapsed /= timeLength / 2) < 1) {
          value = distance / 2 * timeElapsed * timeElapsed * timeElapsed * timeElapsed * timeElapsed;
        } else {
          value = distance / 2 * ((timeElapsed -= 2) * timeElapsed * timeElapsed * timeElapsed * timeElapsed + 2);
        }
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.ElasticEaseIn: {
          float s;

          // At exactly u = 1 the full distance is returned directly. Otherwise p, 30% of the
          // length, is the oscillation period and s = p / 4 is its phase shift, while 2^(10(u -
          // 1)) grows the swings toward the end; at u = 0 that factor keeps the offset within
          // about 0.001 of the distance rather than exactly 0.
          if ((timeElapsed /= timeLength) == 1) {
            value = distance;
          } else {
            float p = timeLength * 0.3f;
            float a = distance;
            s = p / 4;
            value = -(a * Mathf.Pow(2, 10 * (timeElapsed -= 1)) * Mathf.Sin((timeElapsed * timeLength - s) * (2 * Mathf.PI) / p));
          }

          value = startValue + (value * directionMultiplier);
          break;
        }

      case InterpolationTypeId.ElasticEaseOut: {
          if ((timeElapsed /= timeLength) == 1) {
            value = distance;
          } else {
            float p = timeLength * 0.3f;
            float a = distance;
            float s = p / 4;
            // At u = 0 the sine's argument is -s * 2π / p = -π/2, so the offset is -distance +
            // distance = 0; the 2^(-10u) factor then damps the overshoot around the full distance.
            value = a * Mathf.Pow(2, -10 * timeElapsed) * Mathf.Sin((timeElapsed * timeLength - s) * (2 * Mathf.PI) / p) + distance;
          }

          value = startValue + (value * directionMultiplier);
          break;
        }

      case InterpolationTypeId.ElasticEaseInOut: {
          // Time runs 0..2 here; the period is 45% of the length, the first half swings with
          // growing amplitude and the second half settles with shrinking amplitude, each at half
          // strength.
          if ((timeElapsed /= timeLength / 2) == 2) {
            value = distance;
          } else {
            float p = (timeLength * (.3f * 1.5f));
            float a = distance;
            float s = p / 4;
            if (timeElapsed < 1) {
              value = -.5f * (a * Mathf.Pow(2, 10 * (timeElapsed -= 1)) * Mathf.Sin((timeElapsed * timeLength - s) * (2 * Mathf.PI) / p));
            } else {
              value = a * Mathf.Pow(2, -10 * (timeElapsed -= 1)) * Mathf.Sin((timeElapsed * timeLength - s) * (2 * Mathf.PI) / p) * .5f + distance;
            }
          }

          value = startValue + (value * directionMultiplier);
          break;
        }

      case InterpolationTypeId.BounceEaseIn:
        value = BounceEaseIn(timeElapsed, timeLength, distance);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.BounceEaseOut:
        value = BounceEaseOut(timeElapsed, timeLength, distance);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.BounceEaseInOut:
        // The first half runs BounceEaseIn at double speed scaled to half the distance; the second
        // half runs BounceEaseOut over the remaining time, offset by half the distance.
        if (timeElapsed < timeLength / 2) {
          value = BounceEaseIn(timeElapsed * 2, timeLength, distance) * .5f;
        } else {
          value = BounceEaseOut(timeElapsed * 2 - timeLength, timeLength, distance) * .5f + distance * .5f;
        }
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.SineEaseIn:
        // Equals distance * (1 - cos(uπ/2)); u = 0.5 gives about 0.293 of the distance.
        value = -distance * Mathf.Cos(timeElapsed / timeLength * (Mathf.PI / 2)) + distance;
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.SineEaseOut:
        value = distance * Mathf.Sin(timeElapsed / timeLength * (Mathf.PI / 2));
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.SineEaseInOut:
        // Equals distance * (1 - cos(πu)) / 2, so u = 0.5 gives exactly half.
        value = -distance / 2 * (Mathf.Cos(Mathf.PI * timeElapsed / timeLength) - 1);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.CircularEaseIn:
        // Equals distance * (1 - sqrt(1 - u²)), a quarter-circle starting flat.
        value = -distance * (Mathf.Sqrt(1 - (timeElapsed /= timeLength) * timeElapsed) - 1);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.CircularEaseOut:
        // Equals distance * sqrt(1 - (u - 1)²); u = 0.5 gives about 0.866.
        value = distance * Mathf.Sqrt(1 - (timeElapsed = timeElapsed / timeLength - 1) * timeElapsed);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.CircularEaseInOut:
        if ((timeElapsed /= timeLength / 2) < 1) {
          value = -distance / 2 * (Mathf.Sqrt(1 - timeElapsed * timeElapsed) - 1);
        } else {
          value = distance / 2 * (Mathf.Sqrt(1 - (timeElapsed -= 2) * timeElapsed) + 1);
        }
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.ExpotentialEaseIn:
        // 2^(10(u - 1)) is about 0.001 at u = 0, so elapsed 0 is special-cased to exactly 0; u = 1
        // gives the full distance.
        value = timeElapsed == 0 ? 0 : distance * Mathf.Pow(2, 10 * (timeElapsed / timeLength - 1));
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.ExpotentialEaseOut:
        // 1 - 2^-10 would stop just short of 1, so the end time is special-cased to the full
        // distance.
        value = (timeElapsed == timeLength) ? 0 + distance : distance * (-Mathf.Pow(2, -10 * timeElapsed / timeLength) + 1);
        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.ExpotentialEaseInOut:
        // Both ends are special-cased for the same reason before the time is rescaled to 0..2.
        if (timeElapsed == 0) {
          value = 0;
        } else if (timeElapsed == timeLength) {
          value = distance;
        } else if ((timeElapsed /= timeLength / 2) < 1) {
          value = distance / 2 * Mathf.Pow(2, 10 * (timeElapsed - 1));
        } else {
          // The pre-decrement shifts the second half to 0..1 before the exponent is computed.
          value = distance / 2 * (-Mathf.Pow(2, -10 * --timeElapsed) + 2);
        }

        value = startValue + (value * directionMultiplier);
        break;
      case InterpolationTypeId.BackEaseIn: {
          // s = 1.70158 makes the curve dip below the start first: u = 0.5 gives 0.25 * (2.70158 *
          // 0.5 - 1.70158), about -0.088 of the distance.
          float s = 1.70158f;
          value = distance * (timeElapsed /= timeLength) * timeElapsed * ((s + 1) * timeElapsed - s);
          value = startValue + (value * directionMultiplier);
          break;
        }

      case InterpolationTypeId.BackEaseOut: {
          float s = 1.70158f;
          // Mirrors BackEaseIn and overshoots past the end: u = 0.5 gives 0.25 * 0.35079 + 1,
          // about 1.088 of the distance.
          value = distance * ((timeElapsed = timeElapsed / timeLength - 1) * timeElapsed * ((s + 1) * timeElapsed + s) + 1);
          value = startValue + (value * directionMultiplier);
          break;
        }

      case InterpolationTypeId.BackEaseInOut: {
          float s = 1.70158f;
          if ((timeElapsed /= timeLength / 2) < 1) {
            // s is multiplied by 1.525 inside the expression before its later use, giving about
            // 2.595; s is a fresh local each call, so it is scaled once.
            value = distance / 2 * (timeElapsed * timeElapsed * (((s *= (1.525f)) + 1) * timeElapsed - s));
          } else {
            value = distance / 2 * ((timeElapsed -= 2) * timeElapsed * (((s *= (1.525f)) + 1) * timeElapsed + s) + 2);
          }

          value = startValue + (value * directionMultiplier);
          break;
        }
    }
    return value;
  }

  static float BounceEaseIn(float timeElapsed, float timeLength, float value) {
    // Mirrors bounce-out in time: the full distance minus the bounce-out offset at timeLength -
    // elapsed, so it starts at 0 and ends at value.
    return value - BounceEaseOut(timeLength - timeElapsed, timeLength, value);
  }

  static float BounceEaseOut(float timeElapsed, float timeLength, float value) {
    // Four parabolic arcs over normalized time with breaks at 1/2.75, 2/2.75 and 2.5/2.75. 7.5625
    // is 2.75², so the first arc reaches 1 exactly at the first break; each later arc dips to
    // 0.75, 0.9375 and 0.984375 at its centre and returns to 1 at its edges.
    if ((timeElapsed /= timeLength) < (1 / 2.75)) {
      return value * (7.5625f * timeElapsed * timeElapsed);
    } else if (timeElapsed < (2 / 2.75)) {
      return value * (7.5625f * (timeElapsed -= (1.5f / 2.75f)) * timeElapsed + .75f);
    } else if (timeElapsed < (2.5 / 2.75)) {
      return value * (7.5625f * (timeElapsed -= (2.25f / 2.75f)) * timeElapsed + .9375f);
    } else {
      return value * (7.5625f * (timeElapsed -= (2.625f / 2.75f)) * timeElapsed + .984375f);
    }
  }
}
