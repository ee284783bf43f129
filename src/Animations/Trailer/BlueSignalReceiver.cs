/*
 * Swaps the texture of the face renderer's second material between a good and a bad texture, so
 * the renderer needs at least two materials.
 */
using UnityEngine;

namespace Deathrun.Animations.Trailer
{
	public class BlueSignalReceiver : MonoBehaviour
	{
		public SkinnedMeshRenderer faceRenderer;
		public Texture2D goodTex, badTex;

		public void TurnBad()
		{
			faceRenderer.materials[1].mainTexture = badTex;
		}

		public void TurnGood()
		{
			faceRenderer.materials[1].mainTexture = goodTex;
		}
	}
}
