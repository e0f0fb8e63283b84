// Stand-in for Cinemachine 2 (namespace Cinemachine): virtual cameras, their body/noise settings and the brain that
// puts the real Camera where the active virtual camera is.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView, OrthographicSize, NearClipPlane, FarClipPlane, Dutch;
        public static LensSettings Default => new LensSettings { FieldOfView = 60, OrthographicSize = 5, NearClipPlane = 0.3f, FarClipPlane = 1000 };
    }

    /// <summary>A virtual camera. The live one (active and enabled, highest Priority, ties to the latest enabled) is
    /// copied onto the Camera of the CinemachineBrain after each frame's tweens. With a Follow target it first places
    /// itself: a CinemachineFramingTransposer puts it m_CameraDistance behind the target along its own forward, a
    /// CinemachineTransposer at target + m_FollowOffset (world axes); with neither it keeps its own pose.</summary>
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        [SerializeField] Transform m_Follow, m_LookAt;
        [SerializeField] int m_Priority = 10;
        public LensSettings m_Lens = LensSettings.Default;
        [NonSerialized] internal int enabledStamp;

        public Transform Follow { get => m_Follow; set => m_Follow = value; }
        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public int Priority { get => m_Priority; set => m_Priority = value; }

        /// <summary>Body/noise settings live as components on the virtual camera's GameObject.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var c = GetComponent<T>();
            return c != null ? c : gameObject.AddComponent<T>();
        }

        void OnEnable() => enabledStamp = ++CinemachineRig.stamps;

        internal void PlaceOnTarget()
        {
            if (m_Follow == null) return;
            var framing = GetComponent<CinemachineFramingTransposer>();
            if (framing != null)
            {
                transform.position = m_Follow.position + framing.m_TrackedObjectOffset - transform.forward * framing.m_CameraDistance;
                return;
            }
            var body = GetComponent<CinemachineTransposer>();
            if (body != null) transform.position = m_Follow.position + body.m_FollowOffset;
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public CinemachineVirtualCamera VirtualCamera => GetComponent<CinemachineVirtualCamera>();
    }

    /// <summary>Camera shake settings (kept; the stand-in adds no noise to the camera).</summary>
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_CameraDistance = 10f;
        public Vector3 m_TrackedObjectOffset;
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
    }

    /// <summary>Sits on the GameObject of the real Camera.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        [NonSerialized] internal CinemachineVirtualCamera live;
        public CinemachineVirtualCamera ActiveVirtualCamera => live;
        public Camera OutputCamera => GetComponent<Camera>();
    }

    internal static class CinemachineRig
    {
        internal static int stamps;

        [StandIn.ModuleInit(Order = 10)] // after DOTween's hook, so tweened targets are followed the same frame
        static void Init()
        {
            stamps = 0;
            StandIn.Engine.AfterLateUpdate += Update;
        }

        static void Update()
        {
            CinemachineBrain brain = null;
            foreach (var b in StandIn.Engine.Live<CinemachineBrain>()) if (b.isActiveAndEnabled) { brain = b; break; }
            if (brain == null) return;
            CinemachineVirtualCamera best = null;
            foreach (var v in StandIn.Engine.Live<CinemachineVirtualCamera>())
                if (v.isActiveAndEnabled && (best == null || v.Priority > best.Priority || (v.Priority == best.Priority && v.enabledStamp > best.enabledStamp)))
                    best = v;
            brain.live = best;
            if (best == null) return;
            best.PlaceOnTarget();
            brain.transform.position = best.transform.position;
            brain.transform.rotation = best.transform.rotation;
            var cam = brain.GetComponent<Camera>();
            if (cam != null) cam.fieldOfView = best.m_Lens.FieldOfView;
        }
    }
}
