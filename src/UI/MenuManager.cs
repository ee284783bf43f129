/*
 * Runs the in-game menu overlay as a small state machine held in _activeMenu: either closed, or
 * showing the main panel or one of three sub-panels. The global Menu input and CloseMenu both step
 * back one level, from a sub-panel to the main panel and from the main panel to fully closed. When
 * the menu opens from closed outside the start-menu scene, OpenMenu takes input away from the
 * player, and CloseCompletely gives it back. The sceneLoaded handler records which kind of scene
 * is active, and that decides whether the hamburger button shows and which buttons the main panel
 * offers.
 */
using System;
using System.Linq;
using Deathrun.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Deathrun.UI
{
    public class MenuManager : MonoBehaviour
    {
        public enum Menu
        {
            CLOSED, MAIN, SETTINGS, CREDITS, HOWTOPLAY
        }

        public enum CurrentScene
        {
            MENU, LOBBY, GAME
        }

        public GameObject menuContainer;
        public GameObject mainMenu;
        public GameObject settingsMenu;
        public GameObject creditsMenu;
        public GameObject howToPlayMenu;
        public GameObject hamburger;

        /// <summary>
        /// CLOSED means no panel is shown; the Menu input and CloseMenu pick their next step from
        /// this value.
        /// </summary>
        private Menu _activeMenu;
        /// <summary>
        /// Starts as MENU, the first enum value, until a loaded scene matches one of the scene
        /// collection's paths.
        /// </summary>
        private CurrentScene _currentScene;
        /// <summary>
        /// The last loaded scene, handed to the cursor controller whenever the menu closes.
        /// </summary>
        private Scene _scene;

        private void Start()
        {
            // Everything starts hidden; this reads GameManager.Instance, so that singleton must
            // exist by the time Start runs.
            CloseCompletely();

            SceneManager.sceneLoaded += OnsceneLoaded;

            // The Menu key works as a back key: from closed it opens the main panel, from the main
            // panel it closes everything, and from a sub-panel it returns to the main panel and
            // hides the sub-panel.
            GameManager.Instance.InputManager.PlayerControls.GlobalControls.Menu.performed += context =>
            {
                switch (_activeMenu)
                {
                    case Menu.CLOSED:
                        OpenMenu();
                        break;
                    case Menu.MAIN:
                        CloseCompletely();
                        break;
                    case Menu.CREDITS:
                        OpenMenu(Menu.MAIN, creditsMenu);
                        break;
                    case Menu.SETTINGS:
                        OpenMenu(Menu.MAIN, settingsMenu);
                        break;
                    case Menu.HOWTOPLAY:
                        OpenMenu(Menu.MAIN, howToPlayMenu);
                        break;
                }
            };
        }

        /// <summary>
        /// Shows the panel for menu and hides callingMenu if one is given; player input is only
        /// taken away on the step from closed, so moving between panels leaves it alone.
        /// </summary>
        public void OpenMenu(Menu menu, GameObject callingMenu)
        {
            hamburger.SetActive(false);
            menuContainer.SetActive(true);
            CursorController.Instance.state = CursorController.CursorState.NORMAL;

            // The start-menu scene has no player input to suspend, so only the lobby and game
            // scenes take this branch.
            if (_activeMenu == Menu.CLOSED && _currentScene != CurrentScene.MENU)
            {
                // The input type is read before it is switched to Nothing, so the matching side
                // effect below can be chosen from it.
                var lastState = GameManager.Instance.InputManager.CurrentType;
                GameManager.Instance.InputManager.SetPlayerInputType(PlayerType.Nothing);
                if (lastState == PlayerType.Runner)
                {
                    GameManager.Instance.activePlayer.GetComponentInChildren<PlayerManager>().stopMovement = true;
                }
                else if (lastState == PlayerType.Builder)
                {
                    // Scroll direction 0 keeps the builder camera from scrolling on while the menu
                    // is open.
                    GameManager.Instance.builderCam.GetComponent<BuilderCamController>().SetScrollDirection(0);
                    GameManager.Instance.InputManager.canInteractWithWorld = false;
                }
            }

            switch (menu)
            {
                case Menu.MAIN:
                    mainMenu.SetActive(true);
                    mainMenu.GetComponent<UIOptionsMenu>().SetStatesAccordingToScene(_currentScene);
                    break;
                case Menu.SETTINGS:
                    settingsMenu.SetActive(true);
                    break;
                case Menu.CREDITS:
                    creditsMenu.SetActive(true);
                    break;
                case Menu.HOWTOPLAY:
                    howToPlayMenu.SetActive(true);
                    break;
                default:
                    // CLOSED is not a panel; asking to open it throws.
                    throw new ArgumentOutOfRangeException(nameof(menu), menu, null);
            }

            _activeMenu = menu;

            // Unity's object check, so a null callingMenu, as passed by the parameterless
            // overload, hides nothing.
            if (callingMenu)
            {
                callingMenu.SetActive(false);
            }
        }

        public void OpenMenu()
        {
            OpenMenu(Menu.MAIN, null);
        }

        /// <summary>
        /// Behaves like the Menu input, except that it throws when the menu is already closed.
        /// </summary>
        public void CloseMenu()
        {
            switch (_activeMenu)
            {
                case Menu.CREDITS:
                    OpenMenu(Menu.MAIN, creditsMenu);
                    break;
                case Menu.SETTINGS:
                    OpenMenu(Menu.MAIN, settingsMenu);
                    break;
                case Menu.HOWTOPLAY:
                    OpenMenu(Menu.MAIN, howToPlayMenu);
                    break;
                case Menu.MAIN:
                    CloseCompletely();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void CloseCompletely()
        {
            // Input is only restored when an active player exists; re-applying CurrentType undoes
            // the Nothing set in OpenMenu.
            if (GameManager.Instance.activePlayer)
            {
                GameManager.Instance.InputManager.SetPlayerInputType(GameManager.Instance.InputManager.CurrentType);
                if (GameManager.Instance.InputManager.CurrentType == PlayerType.Runner)
                {
                    GameManager.Instance.activePlayer.GetComponentInChildren<PlayerManager>().stopMovement = false;
                }
                if (GameManager.Instance.InputManager.CurrentType == PlayerType.Builder)
                {
                    GameManager.Instance.InputManager.canInteractWithWorld = true;
                }
            }

            CursorController.Instance.SetStateByPlayertypeAndScene(_scene);

            menuContainer.SetActive(false);
            mainMenu.SetActive(false);
            settingsMenu.SetActive(false);
            creditsMenu.SetActive(false);
            howToPlayMenu.SetActive(false);
            _activeMenu = Menu.CLOSED;
            // The hamburger button is only shown in the start-menu scene.
            hamburger.SetActive(_currentScene == CurrentScene.MENU);
        }

        private void OnsceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // _scene is set before CloseCompletely so the cursor state fits the new scene.
            // _currentScene is still the old value there, so the hamburger visibility it sets is
            // corrected by the checks below.
            _scene = scene;
            CloseCompletely();

            // Three independent checks; a scene whose path matches none of them leaves
            // _currentScene and the hamburger as they were.
            if (scene.path.Equals(GameManager.Instance.sceneCollection.startupScene.ScenePath))
            {
                _currentScene = CurrentScene.MENU;
                hamburger.SetActive(true);
            }

            if (scene.path.Equals(GameManager.Instance.sceneCollection.lobbyScene.ScenePath))
            {
                _currentScene = CurrentScene.LOBBY;
                hamburger.SetActive(false);
            }

            if (GameManager.Instance.sceneCollection.levels.Any(reference => reference.ScenePath.Equals(scene.path)))
            {
                _currentScene = CurrentScene.GAME;
                hamburger.SetActive(false);
            }
        }
    }
}
