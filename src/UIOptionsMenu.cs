/*
 * Button handlers for the main menu panel: leaving the room, quitting the application, and opening
 * the credits, settings or how-to-play panel through MenuManager with this panel passed as the one
 * to hide. MenuManager calls SetStatesAccordingToScene each time it opens this panel.
 */
using Deathrun.UI;
using UnityEngine;

namespace Deathrun
{
    public class UIOptionsMenu : MonoBehaviour
    {
        public MenuManager menuManager;
        public GameObject options;
        public GameObject credits;
        public GameObject mainmenu;
        public GameObject exit;

        public void LeaveRoom()
        {
            GameManager.Instance.NetworkManager.OnButtonLeaveRoom();
        }

        public void EndGame()
        {
            // Application.Quit has no effect in the Unity editor.
            Application.Quit();
        }

        public void Credits()
        {
            menuManager.OpenMenu(MenuManager.Menu.CREDITS, gameObject);
        }

        public void Settings()
        {
            menuManager.OpenMenu(MenuManager.Menu.SETTINGS, gameObject);
        }

        public void HowToPlay()
        {
            menuManager.OpenMenu(MenuManager.Menu.HOWTOPLAY, gameObject);
            Debug.Log("Open HowToplay");
        }

        public void SetStatesAccordingToScene(MenuManager.CurrentScene currentScene)
        {
            // The start-menu scene shows the exit button and hides the mainmenu button; the lobby
            // and game scenes do the reverse.
            if(currentScene == MenuManager.CurrentScene.MENU)
            {
                mainmenu.SetActive(false);
                exit.SetActive(true);
            }

            if (currentScene == MenuManager.CurrentScene.LOBBY || currentScene == MenuManager.CurrentScene.GAME)
            {
                mainmenu.SetActive(true);
                exit.SetActive(false);
            }
        }
    }
}
