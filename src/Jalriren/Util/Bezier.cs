using UnityEngine;

namespace Jalriren.Util
{
    /// <summary>
    /// Cubic Bézier curve from p0 to p3, pulled towards the control points p1 and p2.
    /// </summary>
    public class Bezier
    {
        private readonly Vector3 _p0;
        private readonly Vector3 _p1;
        private readonly Vector3 _p2;
        private readonly Vector3 _p3;

        public Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            _p0 = p0;
            _p1 = p1;
            _p2 = p2;
            _p3 = p3;
        }

        /// <summary>
        /// The point at t: p0 at 0, p3 at 1; t outside 0..1 is clamped.
        /// </summary>
        public Vector3 GetPointAtTime(float t)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;
            return u * u * u * _p0 + 3f * u * u * t * _p1 + 3f * u * t * t * _p2 + t * t * t * _p3;
        }
    }
}
