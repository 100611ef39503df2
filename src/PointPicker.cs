/*
 * Supplies the terrain raycasts the controller needs: one crosshair pick along the main camera's
 * view, the camera's forward vector as a fallback direction, and a probe that shortens a requested
 * vine length to the first terrain hit along the growth direction. One static hit buffer is reused
 * by every probe.
 */
using UnityEngine;

namespace MagicBeanDirectedGrowth
{
    /// <summary>Crosshair raycast + growth-direction helpers.</summary>
    internal static class PointPicker
    {
        /// <summary>
        /// The buffer is shared across calls, so probing does not allocate a new array each frame.
        /// </summary>
        static readonly RaycastHit[] Buffer = new RaycastHit[128];

        /// <summary>
        /// Cast along the current camera direction and return the nearest terrain hit.
        /// LineCheck returns a hit with no collider when nothing is hit.
        /// </summary>
        public static bool TryPickCrosshair(float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            MainCamera mainCamera = MainCamera.instance;
            if (mainCamera == null)
            {
                return false;
            }

            Transform camera = mainCamera.transform;
            Vector3 origin = camera.position;
            Vector3 end = origin + camera.forward * maxDistance;
            // Only the terrain layer is tested and trigger colliders are ignored; success is
            // judged by whether the returned hit has a collider.
            hit = HelperFunctions.LineCheck(origin, end, HelperFunctions.LayerType.Terrain, 0f, QueryTriggerInteraction.Ignore);
            return hit.collider != null;
        }

        /// <summary>Camera forward, used when aiming at the sky.</summary>
        public static Vector3 CrosshairForward()
        {
            MainCamera mainCamera = MainCamera.instance;
            if (mainCamera == null) return Vector3.forward;
            return mainCamera.transform.forward;
        }

        /// <summary>
        /// Clear path length along the growth direction, capped at distanceToEnd and maxLength,
        /// and reduced to the nearest terrain hit (ignoring hits right at the start).
        /// </summary>
        public static float ReachableLength(Vector3 start, Vector3 surfaceNormal, Vector3 dir, float distanceToEnd, float maxLength, out bool overflow, out bool blocked)
        {
            overflow = distanceToEnd > maxLength;
            blocked = false;
            float target = Mathf.Min(distanceToEnd, maxLength);
            // A target of 0.01 m or less, or a direction with no usable length, returns the 0.1 m
            // minimum with blocked false.
            if (target <= 0.01f || dir.sqrMagnitude < 1e-8f)
            {
                return 0.1f;
            }

            // Apply the growth root offset before terrain probing.
            Vector3 root = start + surfaceNormal * 0.1f;
            float nearest = float.MaxValue;
            // The probe runs all the way to maxLength rather than to the target, starting from a
            // root raised 0.1 m along the normal, the same offset the controller uses for
            // _spawnPos.
            int count = HelperFunctions.LineCheckAll(
                root,
                root + dir * maxLength,
                HelperFunctions.LayerType.Terrain,
                Buffer,
                0f,
                QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit probe = Buffer[i];
                if (probe.collider == null) continue;
                if (probe.distance <= 0.7f) continue; // ignore hits right at the start
                if (probe.distance < nearest) nearest = probe.distance;
            }

            float reachable = target;
            // The 0.05 m margin keeps the target's own surface from counting as a block. Aiming at
            // a wall 8 m away returns a hit near 8 m, which is not below 7.95, while a rock at 6 m
            // gives reachable 6 and blocked true.
            if (nearest < target - 0.05f)
            {
                reachable = nearest;
                blocked = true;
            }

            // The 0.1 m floor gives every vine a minimum length.
            return Mathf.Max(reachable, 0.1f);
        }
    }
}
