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

        private FaceType _activeFace;
        private bool _dead;

        // While dead is set the dead face shows, whatever face is asked for; once it is cleared,
        // the face asked for last shows again.
        public bool dead
        {
            get => _dead;
            set
            {
                _dead = value;
                ShowFace();
            }
        }

        public FaceType ActiveFace
        {
            get => _dead ? FaceType.Dead : _activeFace;
            set
            {
                _activeFace = value;
                ShowFace();
            }
        }

        private void ShowFace()
        {
            faceRenderer.materials[faceMaterialIndex].mainTexture = faceTextures[(int) ActiveFace];
        }
    }
}
