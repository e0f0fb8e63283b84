/*
 * Advances a damped spring in closed form over fixed time steps. CalcDampedSpringMotionParams
 * turns a step length, an angular frequency and a damping ratio into four coefficients.
 * UpdateDampedSpringMotion applies them as a 2x2 linear map to position and velocity, measured
 * from equilibrium. The coefficients depend only on those three inputs, so one set can be reused
 * for every step while the inputs stay the same.
 */
using UnityEngine;
public static class SpringUtils
{
  public class tDampedSpringMotionParams
  {
    public float m_posPosCoef;
    public float m_posVelCoef;
    public float m_velPosCoef;
    public float m_velVelCoef;
  }

  public static void CalcDampedSpringMotionParams(
    ref tDampedSpringMotionParams pOutParams, float deltaTime, float angularFrequency, float dampingRatio)
  {
    // Negative inputs are clamped to zero. A frequency below 0.0001 gives the identity map, so
    // position and velocity stay unchanged.
    if (dampingRatio < 0.0f)
    {
      dampingRatio = 0.0f;
    }
    if (angularFrequency < 0.0f)
    {
      angularFrequency = 0.0f;
    }
    if (angularFrequency < 0.0001f)
    {
      pOutParams.m_posPosCoef = 1.0f;
      pOutParams.m_posVelCoef = 0.0f;
      pOutParams.m_velPosCoef = 0.0f;
      pOutParams.m_velVelCoef = 1.0f;
      return;
    }

    // The bands of 0.0001 around 1 send near-critical ratios to the critical formula, which keeps
    // zb and alpha away from zero before they are used as divisors.
    if (dampingRatio > 1.0001f)
    {
      // Over-damped
      var za = -angularFrequency * dampingRatio;
      var zb = angularFrequency * Mathf.Sqrt(dampingRatio * dampingRatio - 1.0f);
      var z1 = za - zb;
      var z2 = za + zb;

      var e1 = Mathf.Exp(z1 * deltaTime);
      var e2 = Mathf.Exp(z2 * deltaTime);

      var invTwoZb = 1.0f / (2.0f * zb); // = 1 / (z2 - z1)

      var e1_Over_TwoZb = e1 * invTwoZb;
      var e2_Over_TwoZb = e2 * invTwoZb;

      var z1e1_Over_TwoZb = z1 * e1_Over_TwoZb;
      var z2e2_Over_TwoZb = z2 * e2_Over_TwoZb;

      pOutParams.m_posPosCoef = e1_Over_TwoZb * z2 - z2e2_Over_TwoZb + e2;
      pOutParams.m_posVelCoef = -e1_Over_TwoZb + e2_Over_TwoZb;

      pOutParams.m_velPosCoef = (z1e1_Over_TwoZb - z2e2_Over_TwoZb + e2) * z2;
      pOutParams.m_velVelCoef = -z1e1_Over_TwoZb + z2e2_Over_TwoZb;
    }
    else if (dampingRatio < 0.9999f)
    {
      // Under-damped
      var omegaZeta = angularFrequency * dampingRatio;
      var alpha = angularFrequency * Mathf.Sqrt(1.0f - dampingRatio * dampingRatio);

      var expTerm = Mathf.Exp(-omegaZeta * deltaTime);
      var cosTerm = Mathf.Cos(alpha * deltaTime);
      var sinTerm = Mathf.Sin(alpha * deltaTime);

      var invAlpha = 1.0f / alpha;

      var expSin = expTerm * sinTerm;
      var expCos = expTerm * cosTerm;
      var expOmegaZetaSin_Over_Alpha = expTerm * omegaZeta * sinTerm * invAlpha;


      // With a damping ratio of 0, omegaZeta is 0, alpha equals the frequency and expTerm is 1.
      // The coefficients become cos, sin/frequency, -frequency*sin and cos, which is an undamped
      // oscillation.
      pOutParams.m_posPosCoef = expCos + expOmegaZetaSin_Over_Alpha;
      pOutParams.m_posVelCoef = expSin * invAlpha;

      pOutParams.m_velPosCoef = -expSin * alpha - omegaZeta * expOmegaZetaSin_Over_Alpha;
      pOutParams.m_velVelCoef = expCos - expOmegaZetaSin_Over_Alpha;
    }
    else
    {
      // Critically-damped

      var expTerm = Mathf.Exp(-angularFrequency * deltaTime);
      var timeExp = deltaTime * expTerm;
      var timeExpFreq = timeExp * angularFrequency;

      pOutParams.m_posPosCoef = timeExpFreq + expTerm;
      pOutParams.m_posVelCoef = timeExp;

      pOutParams.m_velPosCoef = -angularFrequency * timeExpFreq;
      pOutParams.m_velVelCoef = -timeExpFreq + expTerm;
    }
  }

  public static void UpdateDampedSpringMotion(
    ref float pPos,
    ref float pVel,
    float equilibriumPos,
    in tDampedSpringMotionParams springParams)
  {
    // Both outputs are computed from the saved old values, so the new position does not leak into
    // the velocity update.
    var oldPos = pPos - equilibriumPos; // update in equilibrium relative space
    var oldVel = pVel;
    pPos = oldPos * springParams.m_posPosCoef + oldVel * springParams.m_posVelCoef + equilibriumPos;
    pVel = oldPos * springParams.m_velPosCoef + oldVel * springParams.m_velVelCoef;
  }
}
