// Stand-in for the engine's Object: names, fake-null after Destroy, Instantiate and the object finders.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [System.NonSerialized] internal bool destroyed;
        [System.NonSerialized] private string objectName;

        public string name
        {
            get => this is Component component ? component.gameObject.name : objectName;
            set
            {
                if (this is Component component)
                    component.gameObject.name = value;
                else
                    objectName = value;
            }
        }

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public override bool Equals(object other) => other == null ? destroyed : ReferenceEquals(this, other);

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// The short type name is written here; Unity uses the full name, as in Cube
        /// (UnityEngine.GameObject).
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj)
        {
            // A Transform is scheduled like any other component here; Unity refuses to destroy a
            // Transform on its own.
            if (!IsNull(obj))
                PlayerLoop.ScheduleDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, position, rotation);

        /// <summary>
        /// First object of the type on an active GameObject, in creation order.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var gameObject in GameObject.all)
            {
                if (!gameObject.activeInHierarchy)
                    continue;
                if (gameObject is T found)
                    return found;
                var component = gameObject.GetComponent<T>();
                if (component != null)
                    return component;
            }
            return null;
        }
    }
}
