/*
 * Drives text colour transitions from pointer events. On enter, each UIButtonScaleEffect eases its
 * target TextMeshPro colour from whatever it currently shows toward ScaledValue, and on exit back
 * toward UnscaledValue, timed on unscaled time. The outer component forwards Start, Update and the
 * pointer events to every entry and resets them all when disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIImageColorEffect : MonoBehaviour
{                
    [System.Serializable]
    public class UIButtonScaleEffect
    {
        public Color UnscaledValue;
        public Color ScaledValue;
        public TextMeshProUGUI TargetToScale;

        [System.NonSerialized]
        public Color EndScale = new Color();        
        public float TimeLength = 0.4f;
        public InterpolationTypeId InterpolationStyle = InterpolationTypeId.SineEaseOut;

        private Color StartScale = new Color();
        private float TimeStarted = 0.0f;

        /// <summary>
        /// Starting and ending at UnscaledValue makes Update hold the rest colour until the first
        /// pointer event.
        /// </summary>
        public void Start()
        {            
            StartScale = UnscaledValue;
            EndScale = UnscaledValue;
        }

        public void Update()
        {
            Color targetScaleColor = Interpolations.GetValue(StartScale, EndScale, InterpolationStyle, TimeStarted, TimeLength);
            // When the two endpoints share an alpha, the text keeps its current alpha and only the
            // RGB channels are driven.
            if (StartScale.a == EndScale.a)
            {
                targetScaleColor.a = TargetToScale.color.a;
            }
            TargetToScale.color = targetScaleColor;
        }

        public void OnPointerEnter(BaseEventData eventData)
        {
            // Starting from the current colour lets a transition that is reversed midway carry on
            // smoothly instead of jumping.
            StartScale = TargetToScale.color;
            EndScale = ScaledValue;
            TimeStarted = Time.unscaledTime;
        }

        public void OnPointerExit(BaseEventData eventData)
        {
            StartScale = TargetToScale.color;
            EndScale = UnscaledValue;
            TimeStarted = Time.unscaledTime;
        }

        public void Reset()
        {
            TargetToScale.color = UnscaledValue;
        }
    }

    public UIButtonScaleEffect[] TargetEffects;

    /// <summary>
    /// Snaps each text to its rest colour and aims the next transition there too, so re-enabling
    /// never resumes a hover colour.
    /// </summary>
    private void OnDisable()
    {
        for (int i = 0; i < TargetEffects.Length; i++)
        {
            TargetEffects[i].Reset();
            TargetEffects[i].OnPointerExit(null);
        }

    }

    private void Start()
    {
        for (int i = 0; i < TargetEffects.Length; i++)
        {
            TargetEffects[i].Start();
        }        
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < TargetEffects.Length; i++)
        {
            TargetEffects[i].Update();
        }
    }

    public void OnPointerEnter(BaseEventData eventData)
    {
        for (int i = 0; i < TargetEffects.Length; i++)
        {
            TargetEffects[i].OnPointerEnter(eventData);
        }
    }

    public void OnPointerExit(BaseEventData eventData)
    {
        for (int i = 0; i < TargetEffects.Length; i++)
        {
            TargetEffects[i].OnPointerExit(eventData);
        }
    }
}
