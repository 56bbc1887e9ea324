using UnityEngine;


namespace SOLNEVO
{
    public static class BezierHelper
    {
        /// <summary>
        /// Evaluates the quadratic curve by lerping twice and then lerping the results.
        /// Vector3.Lerp clamps t, so values outside 0..1 give p0 or p2.
        /// </summary>
        public static Vector3 Quadratic(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            Vector3 l12 = Vector3.Lerp(p0, p1, t);
            Vector3 l23 = Vector3.Lerp(p1, p2, t);

            return Vector3.Lerp(l12, l23, t);
        }
    }
}
