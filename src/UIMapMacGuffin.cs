/*
 * Marker for the MacGuffin on the level progress map. The slider follows the MacGuffin's map Z
 * position with easing, and the marker's vertical position shows its height: a fixed height while
 * carried, the ground height below 0.4, and otherwise a value mapped from its height. Without a
 * MacGuffin at Start the marker is made invisible and Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Deathrun
{
    public class UIMapMacGuffin : MonoBehaviour
    {
        public Slider slider;
        public MacGuffinBehaviour macGuffin;
        
        private RectTransform _rectTransform;
        public float carryPosition;
        public float groundPosition;
        private void Start()
        {
            if (!macGuffin)
            {
                gameObject.GetComponent<CanvasGroup>().alpha = 0.0f;
            }
            else
            {
                slider.value = macGuffin.GetMapZPosition();
            }
            
            _rectTransform = gameObject.GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (!macGuffin) return;
            
            var sliderDist = macGuffin.GetMapZPosition() - slider.value;
            // Each frame closes 4 × deltaTime of the remaining gap; at 60 fps that is about 6.7
            // percent, so the marker eases toward its target rather than jumping.
            slider.value += sliderDist * Time.deltaTime * 4;

            if (macGuffin.isCarried)
            {
                _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, carryPosition);
            }
            else
            {
                if (macGuffin.GetMapYPosition() < 0.4f)
                {
                    _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, groundPosition);
                }
                else
                {
                    // Heights from 0 to 2.5 map to groundPosition up to carryPosition + 20,
                    // without clamping. At 0.4 the result already sits 16 percent of the way up,
                    // so leaving the ground moves the marker in a small jump.
                    _rectTransform.anchoredPosition =
                        new Vector2(_rectTransform.anchoredPosition.x,
                            map(macGuffin.GetMapYPosition(), 0, 2.5f, groundPosition, carryPosition + 20));
                }
            }
        }

        /// <summary>
        /// Linear remap of s from [a1, a2] to [b1, b2]; for example s = 1.25 with a 0 to 2.5 range
        /// and b from 0 to 100 gives 50.
        /// </summary>
        private float map(float s, float a1, float a2, float b1, float b2)
        {
            return b1 + (s-a1)*(b2-b1)/(a2-a1);
        }
    }
}
