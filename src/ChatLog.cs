/*
 * Prepends each network notification to a text field with an HH:mm:ss timestamp, so the newest
 * line sits at the top.
 */
using System;
using TMPro;
using UnityEngine;

namespace Deathrun
{
    public class ChatLog : MonoBehaviour
    {
        public TMP_Text textField;

        private void Start()
        {
            GameManager.Instance.NetworkManager.notificationEvent.AddListener(AppendToChat);
        }

        public void AppendToChat(string s)
        {
            textField.text = DateTime.Now.ToString("HH:mm:ss") + ": " + s + "\n" + textField.text;
        }
    }
}
