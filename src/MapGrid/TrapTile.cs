/*
 * One cell of the trap grid. During build time it swaps its material each frame between selected,
 * highlighted and default looks, and it forwards hover and click to TrapGrid for preview and
 * placement. While a trap covers it, the tile is hidden, and it comes back when that trap's delete
 * event fires. Tiles marked isVisual skip all of this.
 */
using Deathrun.Game;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Deathrun.MapGrid
{
    public class TrapTile : MonoBehaviour
    {
        public Vector2Int position;
        public MeshRenderer tileRenderer;

        public Material deselectMat;
        public Material selectMat;
        public Material highlightFreeMat;
        public Material highlightBlockMat;
    
        private TrapInfo _trapObject;
        public bool isVisual;

        public TrapInfo TrapObject
        {
            get => _trapObject;
            // Expects a non-null trap: each assignment subscribes Activate to that trap's delete
            // event, so the tile reappears when the trap is removed.
            set
            {
                //When a trap is set
                _trapObject = value;
                _trapObject.onTrapDelete.AddListener(Activate);
            }
        }
        public TrapGrid TrapGrid
        {
            get => _trapGrid;
            set => _trapGrid = value;
        }

        private bool _isSelected;
        private bool _isHighlighted;
        private Material _highlightMat;
        
        private TrapGrid _trapGrid;
    
        private GameObject _visuals;


        private void Start()
        {
            _visuals = tileRenderer.gameObject;
            _highlightMat = highlightFreeMat;
        }
        
        void Update()
        {
            if (isVisual)
            {
                return;
            }
            
            // Hover selection wins over the preview highlight, and outside build time every tile
            // shows the default material.
            if (TrapGrid.isBuildMode && _isSelected)
            {
                tileRenderer.material = selectMat;
            }
            else if (TrapGrid.isBuildMode && _isHighlighted)
            {
                tileRenderer.material = _highlightMat;
            }
            else
            {
                tileRenderer.material = deselectMat;
            }
        }

        public void Deactivate()
        {
            // Turning off the collider as well keeps grid raycasts from focusing a covered tile;
            // this relies on Start having cached _visuals.
            _visuals.SetActive(false);
            GetComponent<Collider>().enabled = false;
        }
    
        public void Activate()
        {
            _visuals.SetActive(true);
            GetComponent<Collider>().enabled = true;
        }

        public void SetHighlight(bool highlight = true, bool blocked = false)
        {
            _isHighlighted = highlight;
            // The blocked flag only picks the material, which shows once highlight is true.
            _highlightMat = blocked ? highlightBlockMat : highlightFreeMat;
        }
    
        public void OnPointerEnter()
        {
            if (isVisual)
            {
                return;
            }
            
            if (GameManager.Instance.GameState != GameState.BuildTime)
                return;

            _isSelected = true;
            // Passes the grid's currently chosen prefab, and with none chosen ShowPreview returns
            // at once.
            _trapGrid.ShowPreview(_trapGrid.selectedTrapPrefab, position.x, position.y);
        }

        public void OnPointerExit()
        {
            if (isVisual)
            {
                return;
            }
            
            // Exit is not limited to build time, so a preview always gets cleared.
            _isSelected = false;
            _trapGrid.HidePreview();
        }

        public void OnPointerClick()
        {
            if (isVisual)
            {
                return;
            }
            
            if (GameManager.Instance.GameState != GameState.BuildTime)
                return;
            
            TrapGrid.PlaceTrap(TrapGrid.selectedTrapPrefab, position.x, position.y);
        }
    }
}
