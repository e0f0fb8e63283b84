// Stand-in for UnityEngine (camera module): Camera with a real perspective/orthographic projection.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f, m_NearClipPlane = 0.3f, m_FarClipPlane = 1000f, m_OrthographicSize = 5f;
        [SerializeField] private bool m_Orthographic;
        [System.NonSerialized] private float m_Aspect = -1f;

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

        public int pixelWidth => Screen.width > 0 ? Screen.width : 1920;
        public int pixelHeight => Screen.height > 0 ? Screen.height : 1080;
        /// <summary>Width over height: set explicitly, else from the screen size (16:9 while the screen has no size).</summary>
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }

        /// <summary>(x, y) in 0..1 across the view when visible; z is the distance in front of the camera along its forward axis.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            Vector3 p = Quaternion.Inverse(t.rotation) * (position - t.position); // camera space, +z forward
            float halfH, halfW;
            if (m_Orthographic) { halfH = m_OrthographicSize; halfW = halfH * aspect; return new Vector3(0.5f + 0.5f * p.x / halfW, 0.5f + 0.5f * p.y / halfH, p.z); }
            halfH = Mathf.Tan(0.5f * m_FieldOfView * Mathf.Deg2Rad); halfW = halfH * aspect;
            float w = p.z == 0f ? 1e-7f : p.z;
            return new Vector3(0.5f + 0.5f * p.x / (w * halfW), 0.5f + 0.5f * p.y / (w * halfH), p.z);
        }
    }
}
