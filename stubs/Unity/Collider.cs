// Stand-in for the engine's colliders and axis-aligned bounds.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public abstract Bounds bounds { get; }

        internal Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box is computed even for a disabled collider or an inactive object, where Unity
        /// gives an empty box.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                for (var i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    var point = transform.TransformPoint(center + Vector3.Scale(size, corner));
                    min = Vector3.Min(min, point);
                    max = Vector3.Max(max, point);
                }
                return new Bounds((min + max) / 2f, max - min);
            }
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents => size / 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public bool Contains(Vector3 point) => Intersects(new Bounds(point, Vector3.zero));

        public bool Intersects(Bounds other)
        {
            for (var axis = 0; axis < 3; axis++)
            {
                if (min[axis] > other.max[axis] || max[axis] < other.min[axis])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Slab test: the distance along the ray to where it enters the box (0 from inside).
        /// </summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            float near = 0f, far = float.MaxValue;
            for (var axis = 0; axis < 3; axis++)
            {
                float origin = ray.origin[axis], direction = ray.direction[axis], low = min[axis], high = max[axis];
                if (MathF.Abs(direction) < 1e-8f)
                {
                    if (origin < low || origin > high)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (low - origin) / direction, t2 = (high - origin) / direction;
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
    }
}
