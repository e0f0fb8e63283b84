/*
 * Shrinks a debris piece to nothing and then destroys it. After a random delay between the two
 * start bounds, its uniform scale falls linearly from 1 to 0 over a random fade length.
 */
using UnityEngine;

public class FragmentDebris : MonoBehaviour
{
    public float MinTimeToStartScaleFade = 2.0f;
    public float MaxTimeToStartScaleFade = 3.0f;
    public float FadeScaleMinLength = 1.0f;
    public float FadeScaleMaxLength = 1.0f;

    private float Timer;
    private float TimeBeginFadeAt;
    private float TimeEndFadeAt;

    private void Start()
    {
        TimeBeginFadeAt = Random.Range(MinTimeToStartScaleFade, MaxTimeToStartScaleFade);
        TimeEndFadeAt = Random.Range(FadeScaleMinLength, FadeScaleMaxLength);
    }

    private void Update()
    {
        Timer += Time.deltaTime;
        if(Timer >= TimeBeginFadeAt)
        {
            float Progress = Timer - TimeBeginFadeAt;
            // Example: with the fade beginning at 2.5 s and lasting 1 s, a Timer of 3.0 gives
            // progress 0.5 and scale 0.5.
            Progress /= TimeEndFadeAt;
            Progress = Mathf.Clamp(Progress, 0.0f, 1.0f);
            
            float Value = Mathf.Lerp(1.0f, 0.0f, Progress);
            transform.localScale = new Vector3(Value, Value, Value);

            if(Progress >= 1.0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
