// Stand-in for the Universal Render Pipeline's namespace (the scripts import it and use none of it; this one type keeps the namespace), written for this project's scripts.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
    }
}
