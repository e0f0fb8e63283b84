// Stand-in for UnityEngine.UI (uGUI), Canvas and UnityEngine.EventSystems: graphics keep their colours; images,
// texts, sliders and layout groups keep their values.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private int m_SortingOrder;
        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base of every drawn UI element (TMPro's text derives from MaskableGraphic).</summary>
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        /// <summary>Clamped to 0..1.</summary>
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Shadow : MonoBehaviour
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
    }

    public class Slider : MonoBehaviour
    {
        [SerializeField] private float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] private bool m_WholeNumbers;
        public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; this.value = m_Value; } }
        /// <summary>Clamped to minValue..maxValue, rounded when wholeNumbers.</summary>
        public virtual float value
        {
            get => m_Value;
            // Only the field is stored. Unity's Slider also invokes onValueChanged and updates its
            // handle and fill when the value changes.
            set { float v = Mathf.Clamp(value, m_MinValue, m_MaxValue); m_Value = m_WholeNumbers ? Mathf.Round(v) : v; }
        }
    }

    /// <summary>
    /// No child is arranged here, unlike Unity's layout groups, which position and size their
    /// children's RectTransforms.
    /// </summary>
    public abstract class LayoutGroup : MonoBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Data passed to pointer callbacks wired in the inspector; the stand-in never raises pointer events.</summary>
    public class BaseEventData { }

    /// <summary>Forwards pointer events to inspector-wired callbacks; none are raised without a pointer.</summary>
    public class EventTrigger : MonoBehaviour { }
}
