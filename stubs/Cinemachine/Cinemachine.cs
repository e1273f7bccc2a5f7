// Stand-in for the Cinemachine package (namespace Cinemachine): the virtual camera that the level
// UI drives.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
    }
}
