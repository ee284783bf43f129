/*
 * Spectator overlay. ShowPanel fades it in once and labels it with the color of the runner the
 * spectator camera follows. While the panel is enabled, the SwitchSpectator input moves the camera
 * to the next player and refreshes the label. The handler is added in OnEnable and removed in
 * OnDisable, so it only runs while the panel is active.
 */
using DG.Tweening;
using Deathrun.Data;
using Deathrun.Network;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using static PlayerColor;
using Player = Photon.Realtime.Player;

namespace Deathrun.UI
{
    public class UIDeadPanel : MonoBehaviour
    {
        private CanvasGroup _canvasGroup;
        public TMP_Text currentPlayer;

        public void ShowPanel()
        {
            // A call while the panel is already active does not restart the fade.
            if (gameObject.activeSelf) return;

            _canvasGroup = GetComponent<CanvasGroup>();
            // Alpha is set to 0 before the object is activated, so the panel does not appear at
            // full opacity before the fade starts.
            _canvasGroup.alpha = 0.0f;
            
            gameObject.SetActive(true);
            CursorController.Instance.state = CursorController.CursorState.INGAME_RUNNER;
            SetupPanel();
            _canvasGroup.DOFade(1.0f, 0.5f);
        }

        private void OnEnable()
        {
            GameManager.Instance.InputManager.PlayerControls.GlobalControls.SwitchSpectator.performed +=
                OnSwitchSpectator;
        }

        private void OnSwitchSpectator(InputAction.CallbackContext context)
        {
            GameManager.Instance.activePlayer.spectatorCam.GetComponent<SpectatorCam>().NextPlayer();
            
            SetupPanel();
        }

        private void OnDisable()
        {
            GameManager.Instance.InputManager.PlayerControls.GlobalControls.SwitchSpectator.performed -=
                OnSwitchSpectator;
        }

        public void SetupPanel()
        {
            // Without a current target the label is left as it was.
            if (!GameManager.Instance.activePlayer.spectatorCam.GetComponent<SpectatorCam>().CurrentTarget) return;
            var color = GameManager.Instance.activePlayer.spectatorCam.GetComponent<SpectatorCam>().CurrentTarget.runner.GetComponentInChildren<PlayerColor>().ActiveColor;

            // The label is "Spieler " followed by a German color name; a color outside the six
            // listed leaves just "Spieler ".
            var text = "Spieler ";

            switch (color)
            {
                case ColorType.Blue:
                    text += "Blau";
                    break;
                case ColorType.Cyan:
                    text += "Cyan";
                    break;
                case ColorType.Green:
                    text += "Grün";
                    break;
                case ColorType.Purple:
                    text += "Lila";
                    break;
                case ColorType.Red:
                    text += "Rot";
                    break;
                case ColorType.Yellow:
                    text += "Gelb";
                    break;
            }

            currentPlayer.text = text;
        }
    }
}
