// Stand-in for the Cinemachine package (namespace Cinemachine): the virtual camera that the level
// UI drives, its noise component, and the brain whose output camera follows the virtual camera.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCameraBase : MonoBehaviour { }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }

    public class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    /// <summary>Sits on the camera; each frame the camera takes its virtual camera's place.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        public Camera OutputCamera => GetComponent<Camera>();
        internal CinemachineVirtualCameraBase active;

        void LateUpdate()
        {
            if (active == null) return;
            transform.position = active.transform.position;
            transform.rotation = active.transform.rotation;
        }
    }

    public class CinemachineCore
    {
        public static CinemachineCore Instance { get; } = new CinemachineCore();

        /// <summary>The brain that would show this virtual camera: the first enabled one in the scenes.</summary>
        public CinemachineBrain FindPotentialTargetBrain(CinemachineVirtualCameraBase vcam)
        {
            var brain = Object.FindObjectsOfType<CinemachineBrain>().FirstOrDefault();
            if (brain != null) brain.active = vcam;
            return brain;
        }
    }
}
