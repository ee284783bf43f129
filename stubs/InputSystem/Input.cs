// Stand-in for UnityEngine's Input class (the mouse position only), written for this project's scripts.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => InputSystem.InputHost.Control("<mouse>/position");
    }
}
