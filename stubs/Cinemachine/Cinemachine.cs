// Replacement for the Cinemachine library, written for this project: virtual cameras with a priority and
// a lens, and a brain that gives its Camera the lens of the live one (cuts, no blends or moves).
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int Priority = 10;
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 5 };
    }

    public class CinemachineBrain : MonoBehaviour
    {
        // The live virtual camera: enabled, on an active object, highest Priority (the later one on a tie).
        public CinemachineVirtualCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCamera live = null;
                foreach (var vcam in FindObjectsOfType<CinemachineVirtualCamera>())
                    if (vcam.enabled && vcam.gameObject.activeInHierarchy && (live == null || vcam.Priority >= live.Priority))
                        live = vcam;
                return live;
            }
        }

        void LateUpdate()
        {
            var live = ActiveVirtualCamera;
            var cam = GetComponent<Camera>();
            if (live != null && cam != null) cam.orthographicSize = live.m_Lens.OrthographicSize;
        }
    }
}
