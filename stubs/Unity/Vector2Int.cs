// Stand-in for the engine's Vector2Int type.
namespace UnityEngine
{
    public struct Vector2Int
    {
        public int x, y;

        public Vector2Int(int x, int y) { this.x = x; this.y = y; }

        /// <summary>
        /// Read-only here; Unity's indexer can also set x or y.
        /// </summary>
        public int this[int i] => i == 0 ? x : i == 1 ? y : throw new System.IndexOutOfRangeException();

        public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);

        public override bool Equals(object o) => o is Vector2Int v && this == v;
        public override int GetHashCode() => (x, y).GetHashCode();
        public override string ToString() => $"({x}, {y})";
    }
}
