/*
 * Switches between public and private panels with a sliding background highlight. SetPublicStatus
 * tweens the background to the chosen x position and swaps the two button text colours. It plays a
 * hover sound only when the value actually changes, stores the value, then shows the matching
 * container. OnEnable reapplies the stored value so the display matches after reactivation.
 */
using DG.Tweening;
using Deathrun.Data;
using Deathrun.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Deathrun.UI
{
    public class UIPublicPrivateSwitcher : MonoBehaviour
    {
        public bool publicStatus = true;
        public GameObject publicCon;
        public GameObject privateCon;

        public TMP_Text publicButtonText;
        public TMP_Text privateButtonText;

        public Image background;

        public float backgroundPositionPublic;
        public float backgroundPositionPrivate;
        public float backgroundDuration;

        void OnEnable()
        {
            // The argument equals the stored field here, so re-enabling plays no sound.
            SetPublicStatus(publicStatus);
        }

        void SetActiveness()
        {
            publicCon.SetActive(publicStatus);
            privateCon.SetActive(!publicStatus);
        }

        public void SetPublicStatus(bool publicStatus)
        {
            if (publicStatus)
            {
                background.rectTransform.DOLocalMoveX(backgroundPositionPublic, backgroundDuration).SetEase(Ease.InOutCirc);
                publicButtonText.DOColor(Color.black, backgroundDuration);
                privateButtonText.DOColor(Color.white, backgroundDuration);
            }
            else
            {
                background.rectTransform.DOLocalMoveX(backgroundPositionPrivate, backgroundDuration)
                    .SetEase(Ease.InOutCirc);
                privateButtonText.DOColor(Color.black, backgroundDuration);
                publicButtonText.DOColor(Color.white, backgroundDuration);
            }

            // This compares against the old field before the assignment below overwrites it;
            // moving that assignment above would silence every switch.
            if (publicStatus!=this.publicStatus)
                GameManager.Instance.AudioManager.SoundEffect("hover3");
            
            this.publicStatus = publicStatus;

            SetActiveness();
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
