// Stand-in for Unity's Camera (headless): an orthographic view centred on its transform, screen (0,0) bottom-left.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>
        /// Returns the first enabled, active camera whatever its tag, unlike Unity, which only
        /// returns a camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (!camera.enabled || !camera.gameObject.activeInHierarchy) continue;
                    first ??= camera;
                }
                return first;
            }
        }

        Vector2 HalfSize => new Vector2(orthographicSize * aspect, orthographicSize);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            Vector2 half = HalfSize;
            return new Vector3(d.x / (2 * half.x) + 0.5f, d.y / (2 * half.y) + 0.5f, d.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfSize;
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x / Screen.width - 0.5f) * 2 * half.x, c.y + (position.y / Screen.height - 0.5f) * 2 * half.y, c.z + position.z);
        }
    }
}
