// Stand-in for Unity's Transform (headless): hierarchy and local/world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = new Quaternion { w = 1 };
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : Mul(_parent.rotation, localRotation);
            set => localRotation = _parent == null ? value : Mul(Inverse(_parent.rotation), value);
        }

        /// <summary>
        /// Write-only in this stub, unlike Unity, where right can also be read.
        /// </summary>
        public Vector3 right
        {
            set => rotation = FromTo(new Vector3(1, 0, 0), value);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 s = localScale, v = Rotate(localRotation, new Vector3(point.x * s.x, point.y * s.y, point.z * s.z)) + localPosition;
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = Rotate(Inverse(localRotation), (_parent == null ? position : _parent.InverseTransformPoint(position)) - localPosition), s = localScale;
            return new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 wp = position, ws = LossyScale();
            Quaternion wr = rotation;
            bool was = _go.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = parent == null ? new Vector3(1, 1, 1) : parent.LossyScale();
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (!_go._inScene || was == _go.activeInHierarchy) return;
            if (was) _go.Deactivate(); else _go.Activate();
        }

        internal Vector3 LossyScale()
        {
            Vector3 s = localScale, p = _parent == null ? new Vector3(1, 1, 1) : _parent.LossyScale();
            return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
        }

        private static float Div(float a, float b) => b == 0 ? 0 : a / b;

        private static Quaternion Mul(Quaternion a, Quaternion b) => new Quaternion
        {
            x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            y = a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            z = a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z
        };

        private static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return n == 0 ? q : new Quaternion { x = -q.x / n, y = -q.y / n, z = -q.z / n, w = q.w / n };
        }

        private static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            var r = Mul(Mul(q, new Quaternion { x = v.x, y = v.y, z = v.z }), Inverse(q));
            return new Vector3(r.x, r.y, r.z);
        }

        private static Quaternion FromTo(Vector3 from, Vector3 to)
        {
            float len = (float)System.Math.Sqrt(to.x * to.x + to.y * to.y + to.z * to.z);
            if (len == 0) return new Quaternion { w = 1 };
            Vector3 t = new Vector3(to.x / len, to.y / len, to.z / len);
            float dot = from.x * t.x + from.y * t.y + from.z * t.z;
            if (dot < -0.999999f) return new Quaternion { z = 1 };
            var q = new Quaternion { x = from.y * t.z - from.z * t.y, y = from.z * t.x - from.x * t.z, z = from.x * t.y - from.y * t.x, w = 1 + dot };
            float n = (float)System.Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion { x = q.x / n, y = q.y / n, z = q.z / n, w = q.w / n };
        }
    }
}
