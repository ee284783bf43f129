/*
 * Shows each network notification as a popup child of this object, stamped with the time it
 * arrived, and uses a taller prefab for long messages.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Deathrun.UI
{
    public class UIConsole : MonoBehaviour
    {
        public GameObject oneLinePopup;
        public GameObject twoLinePopup;

        public void NewPopup(string message)
        {
            GameObject newPopup;

            // Messages longer than 35 characters use the two-line prefab; a message of exactly 35
            // characters still gets one line.
            if (message.Length > 35)
            {
                newPopup = Instantiate(twoLinePopup, transform);
            }
            else
            {
                newPopup = Instantiate(oneLinePopup, transform);
            }

            UIPopup popup = newPopup.GetComponent<UIPopup>();
            popup.message.text = message;
            // Local time when the popup is created, in 24-hour format, for example 14:05:09.
            popup.time.text = DateTime.Now.ToString("HH:mm:ss");
        }

        private void Start()
        {
            StartCoroutine(Register());
        }

        private IEnumerator Register()
        {
            // The listener is added at the end of the first frame instead of directly in Start.
            yield return new WaitForEndOfFrame();

            GameManager.Instance.NetworkManager.notificationEvent.AddListener(NewPopup);
        }
    }
}
