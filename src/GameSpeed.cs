/*
 * Raises a speed multiplier linearly from GlobalGameSpeedMin to GlobalGameSpeedMax over the twenty
 * minutes after Start, then holds it at the maximum.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameSpeed : SingletonMonoBehaviour<GameSpeed>
{
    public float GlobalGameSpeedMin = 1;
    public float GlobalGameSpeedMax = 2;
    [Header("Game Speed Specs")]
    public float GameTimeStarted = 0;

    public float GlobalGameSpeedMultiplier
    {
        get
        {
            // 60 * 20 = 1200 seconds, i.e. twenty minutes.
            float secondsForMax = 60 * 20;
            float normalizedTime = (Time.time - GameTimeStarted) / secondsForMax;
            // Mathf.Lerp clamps t to 0..1, so with the defaults 600 seconds in gives 1.5, and
            // anything past 1200 seconds gives 2.
            return Mathf.Lerp(GlobalGameSpeedMin, GlobalGameSpeedMax, normalizedTime);
        }
    }

    private void Start()
    {
        GameTimeStarted += Time.time;
    }
}
