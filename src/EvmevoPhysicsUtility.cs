using System;
using System.Collections.Generic;
using UnityEngine;

namespace evmevo
{
    /// <summary>The raycasts that tell what blocks a placement.</summary>
    public static class EvmevoPhysicsUtility
    {
        /// <summary>Optional hooks the game may set: called with a placement's object when its measuring starts and ends.</summary>
        public static Action<GameObject> BeginRaycast;
        public static Action<GameObject> EndRaycast;

        /// <summary>
        /// Casts from the camera through the screen point. True, with the hit point, when the first
        /// collider hit is the placement's own; another first hit is added once to the interfering list.
        /// </summary>
        internal static bool CheckRaycast(GameObject target, LayerMask mask, List<GameObject> interfering, Camera cam, Vector2 screenPoint, ref Vector3 hitPoint)
        {
            RaycastHit hit;
            if (!Physics.Raycast(cam.ScreenPointToRay(screenPoint), out hit, Mathf.Infinity, mask)) return false;

            var hitObject = hit.collider.gameObject;
            if (hitObject == target)
            {
                hitPoint = hit.point;
                return true;
            }

            if (!interfering.Contains(hitObject)) interfering.Add(hitObject);
            return false;
        }
    }
}
