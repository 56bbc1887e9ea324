/*
 * Minimal 2x2 float matrix with an inverse and multiplication by a column vector.
 */
using UnityEngine;

namespace SOLNEVO
{
    public struct Matrix2x2
    {
        private float _m00;
        private float _m01;
        private float _m10;
        private float _m11;

        public Matrix2x2(float m00, float m01, float m10, float m11)
        {
            _m00 = m00;
            _m01 = m01;
            _m10 = m10;
            _m11 = m11;
        }

        public Matrix2x2 Inverse()
        {
            var det = _m00 * _m11 - _m01 * _m10;
            // Adjugate divided by the determinant; a zero determinant gives infinities or NaN
            // rather than an exception.
            return new Matrix2x2(_m11 / det, -_m01 / det, -_m10 / det, _m00 / det);
        }

        public static Vector2 operator *(Matrix2x2 m, Vector2 v)
        {
            // Row-major: the first row dotted with v gives x.
            return new Vector2(m._m00 * v.x + m._m01 * v.y, m._m10 * v.x + m._m11 * v.y);
        }
    }
}
