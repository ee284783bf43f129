using UnityEngine;

namespace Deathrun
{
    /// <summary>
    /// Shows the runner's face by putting the face's texture on the face material of the face
    /// renderer.
    /// </summary>
    public class Faces : MonoBehaviour
    {
        public enum FaceType
        {
            Neutral,
            Happy,
            Ohno,
            Dead
        }

        public SkinnedMeshRenderer faceRenderer;
        public int faceMaterialIndex = 1;
        // One texture per FaceType, in the order of the enum.
        public Texture2D[] faceTextures;
        public bool dead;

        private FaceType _activeFace;

        public FaceType ActiveFace
        {
            get => _activeFace;
            set
            {
                _activeFace = value;
                faceRenderer.materials[faceMaterialIndex].mainTexture = faceTextures[(int) value];
            }
        }
    }
}
