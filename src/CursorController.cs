/*
 * Keeps one persistent cursor controller across scenes and drives the system cursor from a state
 * value. Update reapplies visibility and lock mode from state every frame, so other code only has
 * to set state. It can set it directly or through SetStateByPlayertypeAndScene, which picks a
 * state from the scene and the local player's type. Hover and Default swap the cursor texture, and
 * every scene load resets it to the idle texture.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Deathrun
{
    public class CursorController : MonoBehaviour
    {
        public static CursorController Instance { get; private set; }

        /// <summary>
        /// Hotspot in pixels from the texture's top-left corner, shared by both cursor textures.
        /// </summary>
        private Vector2 cursorOffset = new Vector2(11.3f, 7.5f);

        public CursorState state;

        public Texture2D cursorIdle;
        public Texture2D cursorActive;
        
        private void Awake()
        {
            // The first instance wins and survives scene loads; any later copy destroys its whole
            // GameObject.
            if (!Instance)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            Cursor.SetCursor(cursorIdle, cursorOffset, CursorMode.Auto);
            state = CursorState.NORMAL;
        }

        private void Update()
        {
            switch (state)
            {
                case CursorState.NORMAL:
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                    break;
                case CursorState.INGAME_RUNNER:
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.Locked;
                    break;
                case CursorState.INGAME_BUILDER:
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void SetStateByPlayertypeAndScene(Scene scene)
        {
            // A scene with no path leaves the state unchanged.
            if (string.IsNullOrEmpty(scene.path))
            {
                return;
            }

            if (scene.path.Equals(GameManager.Instance.sceneCollection.startupScene.ScenePath))
            {
                state = CursorState.NORMAL;
            }

            if (scene.path.Equals(GameManager.Instance.sceneCollection.lobbyScene.ScenePath))
            {
                state = CursorState.NORMAL;
            }

            // In level scenes a Builder keeps a free, visible cursor even at game over. Other
            // types get NORMAL at game over, a hidden locked cursor as Runner or Spectator, and
            // NORMAL otherwise. A path matching no scene in the collection leaves state as it was.
            if (GameManager.Instance.sceneCollection.levels.Any(reference => reference.ScenePath.Equals(scene.path)))
            {
                if (GameManager.Instance.InputManager.CurrentType == Data.PlayerType.Builder)
                {
                    state = CursorState.INGAME_BUILDER;
                }
                else
                {
                    if (GameManager.Instance.GameState == GameState.Gameover)
                    {
                        state = CursorState.NORMAL;
                    }
                    else
                    {
                        if (GameManager.Instance.InputManager.CurrentType == Data.PlayerType.Runner ||
                            GameManager.Instance.InputManager.CurrentType == Data.PlayerType.Spectator)
                        {
                            state = CursorState.INGAME_RUNNER;
                        }
                        else
                        {
                            state = CursorState.NORMAL;
                        }
                    }
                }
            }
        }

        public void Hover()
        {
            Cursor.SetCursor(cursorActive, cursorOffset, CursorMode.Auto);
        }
        
        public void Default()
        {
            Cursor.SetCursor(cursorIdle, cursorOffset, CursorMode.Auto);
        }

        /// <summary>
        /// Every scene load resets to the idle texture, so a hover texture from the previous
        /// scene's UI does not carry over.
        /// </summary>
        public void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Default();
        }

        public enum CursorState
        {
            NORMAL,
            INGAME_RUNNER,
            INGAME_BUILDER
        }
    }
}
