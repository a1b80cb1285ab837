// Stand-in for the engine's perspective camera, the screen and the display.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        /// <summary>
        /// This takes the first object tagged MainCamera whether or not its camera is enabled,
        /// where Unity looks for an enabled camera.
        /// </summary>
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();

        private float HalfHeight => Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
        private static float Aspect => (float)Screen.width / Screen.height;

        // Pixels from the bottom left.
        public Ray ScreenPointToRay(Vector3 pixel)
        {
            var x = (pixel.x / Screen.width * 2f - 1f) * HalfHeight * Aspect;
            var y = (pixel.y / Screen.height * 2f - 1f) * HalfHeight;
            return new Ray(transform.position, transform.forward + transform.right * x + transform.up * y);
        }

        public Vector3 WorldToViewportPoint(Vector3 point)
        {
            var offset = point - transform.position;
            var depth = Vector3.Dot(offset, transform.forward);
            var x = Vector3.Dot(offset, transform.right) / (depth * HalfHeight * Aspect);
            var y = Vector3.Dot(offset, transform.up) / (depth * HalfHeight);
            return new Vector3(x / 2f + 0.5f, y / 2f + 0.5f, depth);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, where Unity reports the current window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }
}
