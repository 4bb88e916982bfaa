// Stand-in for Cinemachine: a virtual camera whose noise component (found on the camera's object or
// below it) holds the frequency gain the boss's camera shake sets. Not Cinemachine's code; written
// from the game's calls.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_FrequencyGain;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>();
    }
}
