// Stand-in for the Universal Render Pipeline's namespace (the scripts import it; the camera's pipeline data is all it holds here), written for this project's scripts.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing;
    }
}
