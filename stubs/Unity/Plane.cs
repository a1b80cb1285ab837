// Stand-in for the engine's Plane type.
namespace UnityEngine
{
    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, normal);
            if (Mathf.Approximately(vdot, 0)) { enter = 0; return false; }
            enter = (-Vector3.Dot(ray.origin, normal) - distance) / vdot;
            return enter > 0;
        }
    }
}
