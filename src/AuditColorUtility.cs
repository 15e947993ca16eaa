using UnityEngine;

namespace evmevo
{
    internal static class AuditColorUtility
    {
        /// <summary>
        /// Hands the native core a sample of a playback: the screen point and the texture coordinate
        /// that the point on the placement's unit plane and the flips give.
        /// </summary>
        internal static void AuditColor(int playbackToken, Vector2 screenPoint, Vector3 localPoint, bool flipX, bool flipY)
        {
            var u = localPoint.x + 0.5f;
            var v = localPoint.y + 0.5f;
            EvmevoNative.TextureAuditColor(playbackToken, screenPoint.x, screenPoint.y, flipX ? 1 - u : u, flipY ? 1 - v : v);
        }
    }
}
