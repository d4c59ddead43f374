/*
 * Turns mouse-wheel input into zoom events. Each frame with scroll, onZoom gets the vertical
 * scroll times -6 and the mouse position. The first frame without scroll after zooming raises
 * onZoomStopped once.
 */
using Cinemachine;
using UnityEngine;

public class PinchAndZoomBehaviour : MonoBehaviour
{
    private float SCROLL_DELTA_FACTOR = -6;
    private bool _isZooming = false;

    public static System.Action<float, Vector2> onZoom;
    public static System.Action onZoomStopped;
    
    private Vector2 _startingTouchPos;
    
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 scrollDelta = Input.mouseScrollDelta;

        if (scrollDelta.magnitude > 0)
        {
            onZoom(scrollDelta.y * SCROLL_DELTA_FACTOR, Input.mousePosition);
            _isZooming = true;
        }
        else
        {
            if (_isZooming)
            {
                onZoomStopped?.Invoke();
            }
            _isZooming = false;
        }
    }
}
