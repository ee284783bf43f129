/*
 * Builds a tile grid from a map image and lets the builder place, select, delete and trigger traps
 * on it, with changes replicated through Photon RPCs. Start reads the image into valid cells,
 * creates one tile per cell and then hooks up builder input. Each frame it raycasts the mouse into
 * the tile and trap layers and forwards enter and exit to whatever is under the pointer. Tiles
 * call back into ShowPreview, HidePreview and PlaceTrap. Placement and removal are checked locally
 * and then applied on all clients by index-based RPCs, so collection order and coordinates must
 * match everywhere.
 */
using System.Collections.Generic;
using System.Linq;
using Deathrun.Game;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

namespace Deathrun.MapGrid
{
    public class TrapGrid : MonoBehaviour
    {
        public UIBuildingMenu uiBuildingMenu;
        public bool preview = false;
        public Texture2D mapImage;
        public GameObject tilePrefab;
        public GameObject selectedTrapPrefab;
        public Data.TrapCollection trapCollection;
        PreviewRenderer _previewRenderer;

        private int length = 15;
        private int width = 5;

        private Transform _currentGridFocus; 
        private Transform _currentTrapFocus; 
        private Transform _currentTrapSelected; 

        [SerializeField]
        private int _rotation = 0;
        /// <summary>
        /// Adds a large offset so that stepping _rotation below zero still leaves a non-negative
        /// value for the mod 4 in TrapInfo. The offset is 1073741823, so _rotation 0 gives Rotation
        /// % 4 of 3.
        /// </summary>
        private int Rotation => _rotation + int.MaxValue / 2;

        /// <summary>
        /// Indexed [x][y]: the outer array spans the image width and each inner array its height,
        /// and cells without a valid location stay null.
        /// </summary>
        private TrapTile[][] _trapTiles;
        private List<TrapTile> _highlightedTiles = new List<TrapTile>();

        private Vector2Int _currentLocation;
        private bool _hasHighlight;

        /// <summary>
        /// Filled by ProcessImage and read by Initialize, so the image must be processed first.
        /// </summary>
        private List<Vector2Int> _validLocations;

        [SerializeField]
        private List<DynamicTrap> dynamicTraps = new List<DynamicTrap>();
        public List<DynamicTrap> DynamicTraps => dynamicTraps;

        private PlayerControls _playerControls;

        public bool isBuildMode => GameManager.Instance.GameState == GameState.BuildTime;

        public bool canInteract => GameManager.Instance.InputManager.canInteractWithWorld;
        
        

        private void Initialize(int gridLength, int gridWidth)
        {
            // With no map image, nothing is built and _trapTiles stays null.
            if (!mapImage)
            {
                return;
            }
            
            _trapTiles = new TrapTile[gridWidth][];
            _highlightedTiles = new List<TrapTile>();
            for (int i = 0; i < _trapTiles.Length; i++)
            {
                _trapTiles[i] = new TrapTile[gridLength];
            }

            foreach (var valid in _validLocations)
            {
                GameObject tg = Instantiate(tilePrefab, transform);
                TrapTile tt = tg.GetComponent<TrapTile>();
                tt.TrapGrid = this;
                tt.position = valid;
                
                // Tiles sit one unit apart in local space, with image x on local X and image y on
                // local Z.
                tg.transform.localPosition = new Vector3(valid.x, 0, valid.y);
                _trapTiles[valid.x][valid.y] = tt;
            }
        }

        private void Awake()
        {
            _previewRenderer = GetComponent<PreviewRenderer>();
        }

        private void Start()
        {
            // Order matters: ProcessImage sets width, length and _validLocations, which Initialize
            // uses to size and fill the grid.
            ProcessImage();
            Initialize(length, width);
            RegisterControls();

            GameManager.Instance.onStateChanged.AddListener(OnStateChanged);
        }

        void OnStateChanged(GameState oldState, GameState newState)
        {
            // Leaving build time drops the selection highlight, but the field keeps pointing at
            // the trap until Abort or a click clears it.
            if (oldState == GameState.BuildTime)
            {
                if (_currentTrapSelected)
                {
                    _currentTrapSelected.GetComponentInParent<TrapInfo>().Deselect();
                }
            }
            
            // Building is switched off after a builder win and back on after a runner win or once
            // running starts.
            if(oldState == GameState.BuilderWon && newState == GameState.RoundEnd)
                GameManager.Instance.InputManager.canBuild = false;
            if(oldState == GameState.RunnerWon && newState == GameState.RoundEnd)
                GameManager.Instance.InputManager.canBuild = true;
            if(newState == GameState.Running)
                GameManager.Instance.InputManager.canBuild = true;
        }

        private void Update()
        {
            // Only the local builder, while allowed to interact and build, raycasts. In every
            // other case both foci are cleared below, so tiles and traps still get their exit
            // calls.
            if (GameManager.Instance && GameManager.Instance.activePlayer && GameManager.Instance.activePlayer.IsBuilder && canInteract && GameManager.Instance.InputManager.canBuild)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
            
                // Bit masks for layers 7 and 8. The two casts are separate, so a tile and a trap
                // can be focused at the same time.
                int gridLayer = 1 << 7;
                int trapLayer = 1 << 8;
            
                if (Physics.Raycast(ray, out hit, 100.0f, gridLayer))
                {
                    ChangeGridFocus(hit.transform);
                }
                else
                {
                    ChangeGridFocus(null);
                }
            
                if (Physics.Raycast(ray, out hit, 100.0f, trapLayer))
                {
                    ChangeTrapFocus(hit.transform);
                }
                else
                {
                    ChangeTrapFocus(null);
                }
                return;
            }
            
            ChangeGridFocus(null);
            ChangeTrapFocus(null);
        }

        /// <summary>
        /// Sends exit to the old focus before enter to the new one, even when both are the same
        /// transform, so a hovered tile hides and rebuilds its preview every frame.
        /// </summary>
        public void ChangeGridFocus(Transform newFocus)
        {
            if (_currentGridFocus)
            {
                _currentGridFocus.GetComponent<TrapTile>().OnPointerExit();
            }
        
            _currentGridFocus = newFocus;
        
            if (_currentGridFocus)
            {
                _currentGridFocus.GetComponent<TrapTile>().OnPointerEnter();
            }
        }
    
        /// <summary>
        /// Uses the same exit-then-enter order for traps, which switches linked-trap highlighting
        /// through TrapInfo.
        /// </summary>
        public void ChangeTrapFocus(Transform newFocus)
        {
            if (_currentTrapFocus)
            {
                _currentTrapFocus.GetComponentInParent<TrapInfo>().OnPointerExit();
            }
        
            _currentTrapFocus = newFocus;
        
            if (_currentTrapFocus)
            {
                _currentTrapFocus.GetComponentInParent<TrapInfo>().OnPointerEnter();
            }
        }

        private void RegisterControls()
        {
            // Handlers are attached only on the first call, so later calls do not stack
            // duplicates; the action map is enabled on every call.
            if (_playerControls == null)
            {
                _playerControls = GameManager.Instance.InputManager.PlayerControls;
                _playerControls.BuilderControl.RotateTrap.performed += i => {
                    var val = i.ReadValue<Vector2>();
                    // Each input step moves _rotation by one: a negative component turns one way,
                    // a positive one the other, and a mixed-sign vector does both and nets zero.
                    if(val.y < 0 || val.x < 0)
                        _rotation--;
                    if(val.y > 0 || val.x > 0)
                        _rotation++;
                    _previewRenderer.Rotation = Rotation;
                };
            
                _playerControls.BuilderControl.Abort.performed += context => {
                    uiBuildingMenu.Deselect();
                    if (_currentTrapSelected)
                    {
                        _currentTrapSelected.GetComponentInParent<TrapInfo>().Deselect();
                        _currentTrapSelected = null;
                    }
                };
            
                // In build mode a click places a trap on the focused tile and toggles trap
                // selection: clicking the selected trap deselects it, another trap takes the
                // selection, and empty space clears it. Outside build mode it clears any selection
                // and interacts with the hovered trap if that has an IInteractable.
                _playerControls.BuilderControl.Place.performed += context => {
                    if (isBuildMode)
                    {
                        if (_currentGridFocus)
                        {
                            _currentGridFocus.GetComponentInParent<TrapTile>().OnPointerClick();
                        }
                        if (_currentTrapFocus)
                        {
                            if (_currentTrapFocus.Equals(_currentTrapSelected))
                            {
                                _currentTrapSelected.GetComponentInParent<TrapInfo>().Deselect();
                                _currentTrapSelected = null;
                            }
                            else
                            {
                                if (_currentTrapSelected)
                                {
                                    _currentTrapSelected.GetComponentInParent<TrapInfo>().Deselect();
                                }
                                _currentTrapSelected = _currentTrapFocus;
                                _currentTrapFocus.GetComponentInParent<TrapInfo>().Select();
                            }
                        }
                        else if (_currentTrapSelected)
                        {
                            _currentTrapSelected.GetComponentInParent<TrapInfo>().Deselect();
                            _currentTrapSelected = null;
                        }
                    }
                    else
                    {
                        if (_currentTrapSelected)
                        {
                            _currentTrapSelected.GetComponentInParent<TrapInfo>().Deselect();
                            _currentTrapSelected = null;
                        }
                        if (_currentTrapFocus)
                        {
                            _currentTrapFocus.GetComponentInParent<TrapInfo>()?.GetComponent<IInteractable>()?.Interact();
                        }
                    }
                };
            
                _playerControls.BuilderControl.Delete.performed += context => {
                    if (isBuildMode)
                    {
                        if (_currentTrapSelected)
                        {
                            _currentTrapSelected.GetComponentInParent<TrapInfo>().Delete();
                        }
                    }
                };
            }
            
            _playerControls.BuilderControl.Enable();
        }

        private void OnDisable()
        {
            // Disables only the action map; the handlers stay attached for RegisterControls to
            // re-enable.
            _playerControls.BuilderControl.Disable();
        }

        public void ProcessImage()
        {
            if (!mapImage)
                return;
            
            _validLocations = new List<Vector2Int>();
            for (int i = 0; i < mapImage.width; i++)
            {
                for (int j = 0; j < mapImage.height; j++)
                {
                    // Any pixel that is not fully white marks a buildable cell, e.g. a grey pixel
                    // at (3, 7) adds cell (3, 7).
                    if (mapImage.GetPixel(i, j).grayscale < 1.0f)
                    {
                        _validLocations.Add(new Vector2Int(i, j));   
                    }
                }
            }

            // Grid bounds follow the image, with width from the pixel columns and length from the
            // rows, and IsValidPosition uses them.
            width = mapImage.width;
            length = mapImage.height;
        }
        
        //For debugging during development
        private void OnDrawGizmos()
        {
            if (preview)
            {
                if (_validLocations != null && _validLocations.Count > 0)
                {
                    foreach (var valid in _validLocations)
                    {
                        Vector3 scale = transform.localScale;
                        Gizmos.DrawCube(new Vector3(valid.x * scale.x, 0, valid.y * scale.y), new Vector3(0.95f * scale.x, 0.1f * scale.y, 0.95f * scale.z));
                    }
                }
            }
        }

        public void PlaceTrap(GameObject trapPrefab, int x, int y)
        {
            if (!trapPrefab)
                return;
            
            // The footprint check and then the building menu's acceptance both gate the RPC;
            // receiving clients only bounds-check the index and tile.
            if (CheckBlocked(trapPrefab, x, y))
                return;
            
            if (uiBuildingMenu.TrapPlaced(trapPrefab))
            {
                GameManager.Instance.AudioManager.SoundEffect("placeTrap");
                // Sends the prefab's collection index and the raw _rotation, so each client
                // rebuilds the same trap and applies the same Rotation offset.
                GetComponent<PhotonView>().RPC("NetworkPlaceTrap", RpcTarget.All, trapCollection.IndexOf(trapPrefab), x, y, _rotation);
            }
        } 

        [PunRPC]
        public void NetworkPlaceTrap(int trapIndex, int x, int y, int rot)
        {
            if (trapIndex < 0 || trapIndex >= trapCollection.trapList.Count())
                return;

            TrapTile targetTile = GetTrapTile(x, y);
            if (!targetTile)
                return;

            GameObject trapPrefab = trapCollection.trapList[trapIndex].prefab;
            
            // Adopts the sender's rotation so that Rotation below matches the placing client.
            _rotation = rot;
            
            GameObject go = Instantiate(trapPrefab, transform);
            Vector3 pos = targetTile.gameObject.transform.position;
            // Snaps the trap to the tile's x and z at height zero.
            go.transform.position = new Vector3(pos.x, 0, pos.z);
            
            TrapInfo ti = go.GetComponent<TrapInfo>();
            // Turns the model a quarter turn per step of the orientation-adjusted rotation, e.g. a
            // GetRotation result of 5 gives 5 % 4 = 1, which is 90 degrees.
            go.transform.Rotate(0, 90 * (ti.GetRotation(Rotation) % 4), 0);
            ti.grid = this;
            ti.position = new Vector2Int(x, y);
            ti.prefab = trapPrefab;

            // Footprint cells and hide cells are both disabled and bound to the trap. Binding
            // subscribes each tile to onTrapDelete so that it reappears on removal, and off-grid
            // or empty cells are skipped.
            foreach (var shift in ti.GetRotatedBlockedTiles(Rotation))
            {
                if (IsValidPosition(x + shift.x, y + shift.y))
                {
                    TrapTile block = _trapTiles[x + shift.x][y + shift.y];
                    if (block)
                    {
                        block.Deactivate();
                        block.TrapObject = ti;
                    }
                }
            }
            
            foreach (var shift in ti.GetRotatedHideTiles(Rotation))
            {
                if (IsValidPosition(x + shift.x, y + shift.y))
                {
                    TrapTile block = _trapTiles[x + shift.x][y + shift.y];
                    if (block)
                    {
                        block.Deactivate();
                        block.TrapObject = ti;
                    }
                }
            }

            DynamicTrap dt = go.GetComponent<DynamicTrap>();
            if (dt != null)
            {
                // Appended in RPC arrival order, which is what keeps list indices aligned across
                // clients.
                dynamicTraps.Add(dt);
            }
        }

        public void RemoveTrap(int x, int y)
        {
            // Indexes the array directly, so x and y must be inside the grid and that tile must
            // hold a trap.
            TrapTile tt = _trapTiles[x][y];
            if (uiBuildingMenu.TrapRemoved(tt.TrapObject.prefab))
            {
                GameManager.Instance.AudioManager.SoundEffect("removeTrap");
                GetComponent<PhotonView>().RPC("NetworkRemoveTrap", RpcTarget.All, x, y);
            }
        }
        
        [PunRPC]
        public void NetworkRemoveTrap(int x, int y)
        {
            TrapTile tt = GetTrapTile(x, y);
            if (tt && tt.TrapObject)
            {
                TrapInfo to = tt.TrapObject;
                // Raising onTrapDelete reactivates every tile bound to this trap before the object
                // is destroyed.
                to.onTrapDelete.Invoke();
                Destroy(to.gameObject);
            }
        }

        public void TriggerDynamicTrap(DynamicTrap dynamicTrap)
        {
            int index = dynamicTraps.IndexOf(dynamicTrap);
            // AllViaServer routes the call through the server, so every client, the sender
            // included, runs it in the same order. A trap missing from the list gives index -1,
            // which the receiver ignores.
            GetComponent<PhotonView>().RPC("NetworkedTriggerDynamicTrap", RpcTarget.AllViaServer, index);
        }

        [PunRPC]
        public void NetworkedTriggerDynamicTrap(int index)
        {
            if (index >= 0 && index < dynamicTraps.Count)
                dynamicTraps[index].Triggered();
        }

        public void ShowPreview(GameObject trapPrefab, int x, int y)
        {
            if (!trapPrefab)
                return;
            // Indexes the array directly, unlike GetTrapTile, so x and y must name an existing
            // tile.
            Vector3 pos = _trapTiles[x][y].gameObject.transform.position;
            
            _previewRenderer.Rotation = Rotation;
            _previewRenderer.TrapPrefab = trapPrefab;
            _previewRenderer.Position = pos;

            _hasHighlight = true;
            // One verdict tints the whole preview: if any footprint cell is blocked, every
            // highlighted cell uses the blocked material.
            bool blocked = CheckBlocked(trapPrefab, x, y);
            _previewRenderer.IsValid = !blocked;
            _currentLocation = new Vector2Int(x, y);
            foreach (var shift in trapPrefab.GetComponent<TrapInfo>().GetRotatedBlockedTiles(Rotation))
            {
                if (IsValidPosition(x + shift.x, y + shift.y))
                {
                    TrapTile block = _trapTiles[x + shift.x][y + shift.y];
                    if (block)
                    {
                        block.SetHighlight(true, blocked);
                        // Highlighted tiles build up here until HidePreview resets and clears them
                        // all.
                        _highlightedTiles.Add(block);
                    }
                }
            }
        }

        public TrapTile GetTrapTile(int x, int y)
        {
            // Checks y against the first column's length, which matches every column because
            // Initialize gives them all the same length.
            if (x < 0 || y < 0 || x >= _trapTiles.Length || y >= _trapTiles[0].Length)
                return null;
            return _trapTiles[x][y];
        }

        public void HidePreview()
        {
            _previewRenderer.TrapPrefab = null;
            _hasHighlight = false;
            _highlightedTiles.ForEach(tile => { tile.SetHighlight(false); });
            _highlightedTiles.Clear();
        }

        bool IsValidPosition(int x, int y)
        {
            // Bounds come from the image size, not from tile contents, so a true result can still
            // point at a null tile.
            if (x < 0 || y < 0 || x >= width || y >= length)
                return false;
            return true;
        }

        /// <summary>
        /// A placement is blocked when any rotated footprint cell is off the grid, has no tile or
        /// already holds a trap, and a trap with an empty footprint is never blocked.
        /// </summary>
        bool CheckBlocked(GameObject trapPrefab, int x, int y)
        {
            if (!trapPrefab)
                return false;
            
            foreach (var shift in trapPrefab.GetComponent<TrapInfo>().GetRotatedBlockedTiles(Rotation))
            {
                if (!IsValidPosition(x + shift.x, y + shift.y))
                    return true;
                
                TrapTile block = _trapTiles[x + shift.x][y + shift.y];
                if (!block)
                    return true;

                if (block.TrapObject)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
