// Stand-in for Lean Touch (Lean.LeanTouch): its static gesture events, raised by the host in place of fingers.
using System;
using UnityEngine;

namespace Lean
{
    public static class LeanTouch
    {
        public static event Action<float> OnPinch;

        public static event Action<Vector2> OnSoloDrag;

        /// <summary>The last one-finger drag, in scaled pixels.</summary>
        public static Vector2 ScaledSoloDragDelta { get; private set; }

        /// <summary>A two-finger pinch; scale > 1 spreads the fingers.</summary>
        public static void SimulatePinch(float scale)
        {
            if (OnPinch != null)
            {
                OnPinch(scale);
            }
        }

        /// <summary>A one-finger drag by delta.</summary>
        public static void SimulateSoloDrag(Vector2 delta)
        {
            ScaledSoloDragDelta = delta;
            if (OnSoloDrag != null)
            {
                OnSoloDrag(delta);
            }
        }
    }
}
