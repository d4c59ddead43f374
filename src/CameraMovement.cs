/*
 * Zoom events from PinchAndZoomBehaviour set the orthographic size of the Cinemachine virtual
 * camera, based on this camera's current size.
 */
using Cinemachine;
using UnityEngine;

public class CameraMovement : MonoBehaviour
{
    public GameObject virtualCam;
    
    private void Awake()
    {
    }

    void Start()
    {
    }

    private void OnEnable()
    {
        PinchAndZoomBehaviour.onZoom += onZoom;
        PinchAndZoomBehaviour.onZoomStopped += onZoomStopped;
    }

    private void OnDisable()
    {
        PinchAndZoomBehaviour.onZoom -= onZoom;
        PinchAndZoomBehaviour.onZoomStopped -= onZoomStopped;
    }

    void Update()
    {
    }

    public void SetPaused(bool b)
    {
        
    }
    
    void onZoom(float val, Vector2 point)
    {
        // Adds val·0.02 and clamps to 3–9: at a size of 5, val 100 gives 7, while val 300 gives
        // 11, which is clamped to 9.
        float newSize = Mathf.Min(Mathf.Max(GetComponent<Camera>().orthographicSize + val * 0.02f, 3.0f), 9.0f);
        virtualCam.GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize = newSize;
    }

    void onZoomStopped()
    {
        
    }
}
