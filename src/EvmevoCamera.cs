using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// The camera the placements are measured from. Every point it gives is in screen pixels from
    /// the bottom left, the same space as screen-space UI rects and GetDisplayCorners.
    /// </summary>
    internal static class EvmevoCamera
    {
        internal static Camera ActiveCamera { get { return Camera.main; } }

        internal static Vector2 WorldToDisplay(Vector3 worldPoint)
        {
            var cam = ActiveCamera;
            return cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : Vector2.zero;
        }

        internal static Vector2 WorldToViewportRect(Vector3 worldPoint) { return WorldToDisplay(worldPoint); }

        /// <summary>The screen's corners: bottom left, bottom right, top right, top left.</summary>
        internal static Vector2[] GetDisplayCorners()
        {
            return new[] { new Vector2(0, 0), new Vector2(Screen.width, 0), new Vector2(Screen.width, Screen.height), new Vector2(0, Screen.height) };
        }

        internal static bool IsObjectInFrontOfCamera(Vector3 position)
        {
            var cam = ActiveCamera;
            return cam != null && cam.WorldToScreenPoint(position).z > 0;
        }
    }
}
