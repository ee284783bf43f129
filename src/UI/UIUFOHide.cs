/*
 * Drives a UFO hide button through three phases: ready, hidden and reloading. HideUFO disables the
 * button and hides the UFO, and the background fill then drains over activeTime. After that the
 * UFO is shown again, and the fill refills over reloadTime before the button can be clicked again.
 * Each phase's tween OnComplete starts the next phase, so the cycle needs no Update.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Deathrun.UI
{
    public class UIUFOHide : MonoBehaviour
    {
        public Image background;
        public Image icon;
        public Image iconBackground;

        private Button _button;

        public bool ufoHidden = false;
        public float activeTime;
        public float reloadTime;

        // Start is called before the first frame update
        void Start()
        {
            _button = GetComponent<Button>();
            // Start puts the button in its ready look and makes it clickable.
            UFOReadyUIChange();
        }

        public void HideUFO()
        {
            UFOHiddenUIChange();
            ufoHidden = true;
            Debug.Log("UFO: clickUFO");
            GameManager.Instance.activePlayer.HideUFO(true);
        }

        void UFOHiddenUIChange()
        {
            _button.interactable = false;
            
            icon.gameObject.SetActive(true);
            background.color = new Color(1, 1, 1, 1);
            background.fillAmount = 1;
            background.fillClockwise = true;

            icon.color = new Color(0.2f, 0.2f, 0.2f, 1);

            // The linear ease keeps the fill an exact measure of time left, e.g. half full after
            // activeTime / 2.
            background.DOFillAmount(0, activeTime).SetEase(Ease.Linear).OnComplete(UFOReloadingUIChange);
        }

        void UFOReloadingUIChange()
        {
            ufoHidden = false;
            GameManager.Instance.activePlayer.HideUFO(false);

            background.color = new Color(1, 1, 1, 0.2f);
            icon.gameObject.SetActive(false);
            background.fillAmount = 0;
            // Filling counterclockwise from 0 up to 1 over reloadTime shows the reload progress;
            // completion runs UFOReadyUIChange.
            background.fillClockwise = false;
            background.DOFillAmount(1, reloadTime).SetEase(Ease.Linear).OnComplete(UFOReadyUIChange);
        }

        void UFOReadyUIChange()
        {
            _button.interactable = true;

            background.color = new Color(1, 1, 1, 0.2f);
            icon.color = new Color(1, 1, 1, 1);
            icon.gameObject.SetActive(true);
            background.fillAmount = 1;
            background.fillClockwise = true;
        }
    }
}
