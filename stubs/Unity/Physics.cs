// Stand-in for the engine's physics queries and trigger events.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        private static List<(Collider a, Collider b)> overlapping = new List<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) => Cast(ray, maxDistance, layerMask, out hit);

        /// <summary>
        /// Every layer is hit here; Unity's default mask leaves out the Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) =>
            Cast(new Ray(origin, direction), maxDistance, ~0, out hit);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit) =>
            Cast(new Ray(start, end - start), Vector3.Distance(start, end), ~0, out hit);

        private static IEnumerable<Collider> Colliders() =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled && !c.destroyed);

        private static bool Cast(Ray ray, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            foreach (var collider in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && !c.bounds.Contains(ray.origin)))
            {
                // Rays meet each collider's bounding box here, not its true shape as in Unity.
                if (collider.bounds.IntersectRay(ray, out var distance) && distance <= maxDistance && (hit.collider == null || distance < hit.distance))
                    hit = new RaycastHit { collider = collider, point = ray.GetPoint(distance), distance = distance };
            }
            return hit.collider != null;
        }

        // Turns rigidbodies by their angular velocity, then sends the trigger messages.
        internal static void Simulate(float deltaTime)
        {
            foreach (var body in GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToArray())
            {
                // Only angular velocity moves bodies; Unity also applies velocity, gravity and
                // collisions.
                var turn = body.angularVelocity;
                if (turn != Vector3.zero)
                    body.rotation = Quaternion.AngleAxis(turn.magnitude * deltaTime * Mathf.Rad2Deg, turn) * body.rotation;
            }
            var colliders = Colliders().Select(c => (collider: c, body: c.attachedRigidbody, bounds: c.bounds)).ToArray();
            var current = new List<(Collider a, Collider b)>();
            for (var i = 0; i < colliders.Length; i++)
            {
                for (var j = i + 1; j < colliders.Length; j++)
                {
                    var (a, b) = (colliders[i], colliders[j]);
                    if ((a.collider.isTrigger || b.collider.isTrigger) && (a.body != null || b.body != null) && a.body != b.body
                        && a.bounds.Intersects(b.bounds))
                        current.Add((a.collider, b.collider));
                }
            }
            foreach (var pair in overlapping.Where(p => !current.Contains(p)).ToArray())
                Send(pair, "OnTriggerExit");
            foreach (var pair in current)
                Send(pair, overlapping.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            overlapping = current;
        }

        private static void Send((Collider a, Collider b) pair, string message)
        {
            foreach (var (self, other) in new[] { (pair.a, pair.b), (pair.b, pair.a) })
            {
                // Messages reach only the collider's object here; Unity also sends them to its
                // Rigidbody's object.
                foreach (var behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!behaviour.destroyed && self.gameObject.activeInHierarchy)
                        Lifecycle.Send(behaviour, message, other);
                }
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;

        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class LayerMask
    {
        private static readonly List<string> names = new List<string> { "Default" };

        public static int NameToLayer(string layerName)
        {
            // An unknown name gets a new layer; Unity returns -1.
            if (!names.Contains(layerName))
                names.Add(layerName);
            return names.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }

    public class Collision
    {
        public ContactPoint[] contacts;
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }
}
