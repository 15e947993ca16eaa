using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace evmevo
{
    /// <summary>
    /// Tells whether UI covers a screen point. The rects of UI placements are registered, and are
    /// never counted as obstacles.
    /// </summary>
    internal static class CanvasObstructionManager
    {
        private static readonly HashSet<RectTransform> _evmevoRects = new HashSet<RectTransform>();
        private static readonly Vector3[] _worldCorners = new Vector3[4];
        private static readonly Vector2[] _screenCorners = new Vector2[4];

        internal static void AddEvmevoRect(RectTransform rectTransform) { _evmevoRects.Add(rectTransform); }

        internal static void RemoveEvmevoRect(RectTransform rectTransform) { _evmevoRects.Remove(rectTransform); }

        /// <summary>
        /// True when the screen point lies in an active UI graphic on a screen-space canvas; that
        /// graphic's object is added once to the interfering list.
        /// </summary>
        internal static bool IsPointBlocked(Vector2 point, List<GameObject> interfering)
        {
            foreach (var graphic in Object.FindObjectsOfType<Graphic>())
            {
                var canvas = graphic.GetComponentInParent<Canvas>();
                if (!graphic.isActiveAndEnabled || _evmevoRects.Contains(graphic.rectTransform) || canvas == null || canvas.renderMode == RenderMode.WorldSpace)
                    continue;

                graphic.rectTransform.GetWorldCorners(_worldCorners);
                for (var i = 0; i < 4; i++)
                {
                    _screenCorners[i] = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? (Vector2)_worldCorners[i] : EvmevoCamera.WorldToDisplay(_worldCorners[i]);
                }

                if (EvmevoMath.IsPointWithinRect(point, _screenCorners))
                {
                    if (!interfering.Contains(graphic.gameObject)) interfering.Add(graphic.gameObject);
                    return true;
                }
            }
            return false;
        }
    }
}
