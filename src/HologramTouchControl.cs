/*
 * Lets one-finger drags spin and pinches scale the object it sits on, only while Hub.isHidden is
 * true, through static LeanTouch events hooked in Start and unhooked in OnDestroy.
 */
using Lean;


using UnityEngine;

public class HologramTouchControl : MonoBehaviour
{

    void Start()
    {
        LeanTouch.OnPinch += PinchScale;
        LeanTouch.OnSoloDrag += TouchRotate;
    }

    void PinchScale(float pinchValue)
    {
        if (Hub.isHidden)
        {
            // Multiplicative, so a pinch value of 1.1 enlarges by 10% per event.
            transform.localScale *= pinchValue;
        }
    }

    void TouchRotate(Vector2 vector)
    {
        if (Hub.isHidden)
        {
            transform.Rotate(0, -0.5f * LeanTouch.ScaledSoloDragDelta.x, 0, Space.Self);
        }
    }

    void TouchRotate(float rotation)
    {
        if (Hub.isHidden)
        {
            transform.Rotate(0, -rotation, 0, Space.Self);
        }
    }

    void OnDestroy()
    {
        LeanTouch.OnPinch -= PinchScale;
        LeanTouch.OnSoloDrag -= TouchRotate;
    }
}
