/*
 * Start screen. A connection panel shows a connecting message until the network manager reports
 * success or a timeout. On success, after half a second the menu fades in and the connection panel
 * fades out and is deactivated. On a timeout a retry button appears; it starts a new attempt and
 * stays disabled until the next timeout. The room buttons hand their input on to the network
 * manager.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Deathrun
{
    public class UIMainMenu : MonoBehaviour
    {
        private GameManager _gameManager;
    
        public CanvasGroup menu;
        public CanvasGroup connection;
        public TMP_Text connectionText;

        public GameObject retryButton;

        private void Start()
        {
            _gameManager = GameManager.Instance;
        
            menu.gameObject.SetActive(false);
            menu.alpha = 0.0f;

            connection.gameObject.SetActive(true);
            connection.alpha = 1.0f;
        
            retryButton.SetActive(false);
        
            connectionText.text = "Verbindet mit Servern...";

            StartCoroutine(AddConnectionListener());
        }

        private IEnumerator AddConnectionListener()
        {
            // The listeners are added at the end of the first frame, and OnDisable removes them
            // again.
            yield return new WaitForEndOfFrame();
        
            _gameManager.NetworkManager.connectionEstablished.AddListener(ConnectionEstablished);
            _gameManager.NetworkManager.connectionTimedOut.AddListener(ConnectionTimedOut);
        }

        private void ConnectionEstablished()
        {
            retryButton.SetActive(false);
            connectionText.text = "VERBUNDEN";
        
            StartCoroutine(ShowMenuAfterConnection());
        }

        private void ConnectionTimedOut()
        {
            // RetryConnection disabled the button, so a timeout turns it back on.
            retryButton.GetComponent<Button>().interactable = true;
            connectionText.text = "Server nicht erreichbar";
            retryButton.SetActive(true);
        }

        private IEnumerator ShowMenuAfterConnection()
        {
            yield return new WaitForSeconds(0.5f);
            menu.gameObject.SetActive(true);
            menu.DOFade(1.0f, 0.3f);
            // The connection panel is deactivated only once its fade has finished.
            connection.DOFade(0.0f, 0.3f).OnComplete(() =>
            {
                connection.gameObject.SetActive(false);
            });
        }
        public void JoinRandom()
        {
            _gameManager.NetworkManager.OnButtonJoinRandom();
        }

        /// <summary>
        /// The code field is passed on unread; the network manager reads it.
        /// </summary>
        public void CreateRoom(TMP_InputField codeField)
        {
            _gameManager.NetworkManager.OnButtonCreateRoom(codeField);
        }

        public void JoinRoom(TMP_InputField codeField)
        {
            _gameManager.NetworkManager.OnButtonJoinRoom(codeField);
        }

        private void OnDisable()
        {
            _gameManager.NetworkManager.connectionEstablished.RemoveListener(ConnectionEstablished);
            _gameManager.NetworkManager.connectionTimedOut.RemoveListener(ConnectionTimedOut);
        }

        public void RetryConnection()
        {
            retryButton.GetComponent<Button>().interactable = false;
            _gameManager.NetworkManager.OnButtonRetryConnect();
        
            connectionText.text = "Verbindet mit Servern...";
        }
    }
}
