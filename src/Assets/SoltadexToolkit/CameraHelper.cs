/*
 * Tests whether a world point projects inside a camera's viewport and lies in front of it.
 */
using UnityEngine;


namespace SOLNEVO
{
    public static class CameraHelper
    {
        public static bool IsVisible(Vector3 worldPosition, Camera camera)
        {
            Vector3 pos = camera.WorldToViewportPoint(worldPosition);
            // Both bounds are exclusive, so a point exactly on a screen edge counts as not
            // visible. A viewport z of zero or less means the point is at or behind the camera.
            bool isInsideBounds = pos.x > 0 && pos.x < 1 && pos.y > 0 && pos.y < 1;
            bool isInFrontOfCamera = pos.z > 0;

            return isInsideBounds && isInFrontOfCamera;
        }
    }
}
