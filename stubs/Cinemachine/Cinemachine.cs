// Stand-in for Cinemachine's virtual cameras, brain (the main camera takes the live camera with the highest priority) and input provider, written for this project's scripts.
using UnityEngine;
using UnityEngine.InputSystem;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        private static int _activations;
        public int Priority = 10;
        public Transform Follow;
        public Transform LookAt;
        private int _activatedAt;

        static CinemachineVirtualCameraBase()
        {
            EngineHost.AddStage(FrameStage.AfterLateUpdate, Brain);
            EngineHost.Resetting += () => _activations = 0;
        }

        protected virtual void OnEnable()
        {
            _activatedAt = ++_activations;
        }

        // Places this camera's transform for the frame.
        internal abstract void UpdatePose();

        internal void Aim()
        {
            if (LookAt != null && LookAt.position != transform.position)
            {
                transform.rotation = Quaternion.LookRotation(LookAt.position - transform.position);
            }
        }

        // The live virtual camera with the highest priority (the most recently enabled on a tie) gives the main camera its pose.
        private static void Brain()
        {
            Camera main = Camera.main;
            CinemachineVirtualCameraBase best = null;
            foreach (GameObject go in EngineHost.AllObjects())
            {
                foreach (CinemachineVirtualCameraBase v in go.GetComponents<CinemachineVirtualCameraBase>())
                {
                    if (!v.isActiveAndEnabled)
                    {
                        continue;
                    }
                    v.UpdatePose();
                    if (best == null || v.Priority > best.Priority || (v.Priority == best.Priority && v._activatedAt > best._activatedAt))
                    {
                        best = v;
                    }
                }
            }
            if (main != null && best != null)
            {
                main.transform.position = best.transform.position;
                main.transform.rotation = best.transform.rotation;
            }
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        // The body's follow offset in world space (the engine's default is 10 behind).
        public Vector3 FollowOffset = new Vector3(0, 0, -10);

        internal override void UpdatePose()
        {
            if (Follow != null)
            {
                transform.position = Follow.position + FollowOffset;
            }
            Aim();
        }
    }

    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        // The X axis at the package's default speed: 300 degrees a second at full input.
        public AxisState m_XAxis = new AxisState { m_MaxSpeed = 300 };
        public Vector3 Offset = new Vector3(0, 3, -6);

        // Behind and above Follow: Offset turned by the orbit angle m_XAxis.Value (degrees around world up),
        // which an input provider on this object drives at up to its maximum speed.
        internal override void UpdatePose()
        {
            CinemachineInputProvider input = GetComponent<CinemachineInputProvider>();
            if (input != null)
            {
                float speed = m_XAxis.m_MaxSpeed;
                m_XAxis.Value += Mathf.Clamp(input.GetAxisValue(0) * speed, -speed, speed) * Time.deltaTime;
            }
            if (Follow != null)
            {
                transform.position = Follow.position + Quaternion.Euler(0, m_XAxis.Value, 0) * Offset;
            }
            Aim();
        }
    }

    [System.Serializable]
    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
    }

    // Reads the axes of a virtual camera on its object from an Input System action (X and Y of XYAxis);
    // a disabled action reads zero.
    public class CinemachineInputProvider : MonoBehaviour
    {
        public InputActionReference XYAxis;

        public float GetAxisValue(int axis)
        {
            Vector2 value = XYAxis != null && XYAxis.action != null ? XYAxis.action.ReadValue<Vector2>() : Vector2.zero;
            return axis == 0 ? value.x : value.y;
        }
    }
}
