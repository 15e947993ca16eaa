/*
 * Projects each mesh vertex from the transform's local space into world space, passes it through
 * EvmevoCamera.WorldToDisplay, and keeps the running minimum and maximum of x and y, which bound
 * the returned rectangle.
 */
using System;
using UnityEngine;

namespace evmevo
{
    internal static class MeshCalc
    {
        /// <summary>The screen rectangle, in pixels, around the mesh's projected vertices.</summary>
        internal static Rect DetectEdgesRect(Transform transform, Mesh mesh)
        {
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (var vertex in mesh.vertices)
            {
                var p = EvmevoCamera.WorldToDisplay(transform.TransformPoint(vertex));
                xMin = Math.Min(xMin, p.x);
                xMax = Math.Max(xMax, p.x);
                yMin = Math.Min(yMin, p.y);
                yMax = Math.Max(yMax, p.y);
            }
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }
    }
}
