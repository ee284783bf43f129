// Stand-in for UnityEngine's Camera, Screen, Cursor, QualitySettings and GUIUtility (a headless display), written for this project's scripts.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;

        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineHost.AllObjects())
                {
                    Camera c = go.CompareTag("MainCamera") && go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (c != null && c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((2 * position.x / Screen.width - 1) * tan * aspect, (2 * position.y / Screen.height - 1) * tan, 1);
            return new Ray(transform.TransformPoint(local * nearClipPlane), transform.rotation * local);
        }
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
        public static bool fullScreen = true;

        static Screen()
        {
            EngineHost.Resetting += () =>
            {
                width = 1920;
                height = 1080;
                fullScreen = true;
            };
        }

        public static Resolution currentResolution => new Resolution { width = width, height = height };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode { None, Locked }

    public enum CursorMode { Auto }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
        public static Texture2D texture;

        static Cursor()
        {
            EngineHost.Resetting += () =>
            {
                visible = true;
                lockState = CursorLockMode.None;
                texture = null;
            };
        }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
        }
    }

    public static class QualitySettings
    {
        private static int _level = 2;

        static QualitySettings()
        {
            EngineHost.Resetting += () => _level = 2;
        }

        public static string[] names = { "Performant", "Balanced", "High Fidelity" };

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index) => _level = Mathf.Clamp(index, 0, names.Length - 1);
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer = "";

        static GUIUtility()
        {
            EngineHost.Resetting += () => systemCopyBuffer = "";
        }
    }
}
