/*
 * Describes one placed trap: its footprint and hidden cells as offsets from its anchor tile, the
 * quarter turns it may take, and the outline shown to the builder. TrapGrid uses the rotation
 * helpers to turn its step count into rotated offsets and model turns. TrapGrid and TrapTile drive
 * the hover, selection and delete calls, and each frame the outline's colour and alpha reflect
 * cooldown, selection and linked hovering.
 */
using Deathrun.Game;
using UnityEngine;
using UnityEngine.Events;

namespace Deathrun.MapGrid
{
    public class TrapInfo : MonoBehaviour
    {
        public string identifier;
        public Vector2Int[] BlockedTiles;
        public Vector2Int[] hideTiles;
        public Vector2Int position;
        public TrapGrid grid;
        public GameObject prefab;
        public UnityEvent onTrapDelete;
        public GameObject outline;

        public enum Orientation
        {
            Horizontal,
            Vertical,
            Both,
            None,
            Quarter,
            Half,
            ThreeQuarter
        }

        public Orientation allowedOrientation = Orientation.Both;
        private bool _selected;
        private DynamicTrap _dynTrap;
        private bool _isCooldown;

        private bool _highlightedLinked;

        private void Awake()
        {
            if (onTrapDelete == null)
            {
                onTrapDelete = new UnityEvent();
            }

        }

        // Start is called before the first frame update
        void Start()
        {
            _dynTrap = GetComponent<DynamicTrap>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!outline)
                return;

            // Outlines are only drawn for a builder; for anyone else this returns before the
            // outline is touched.
            if (!GameManager.Instance.activePlayer || !GameManager.Instance.activePlayer.IsBuilder)
                return;
            
            outline.SetActive(true);

            Color color = Color.white;
            float alpha = 1.0f;
            // A cooldown of 1 gives red (1, 0, 0), 0 gives green and 0.5 an even mix, while a
            // negative value skips this branch.
            if (!_selected && _dynTrap && _dynTrap.GetCooldown() >= 0.0f)
            {
                _isCooldown = true;
                float cd = _dynTrap.GetCooldown();
                color = new Color(cd, 1.0f - cd, 0.0f, 1.0f);
            } else if (!_selected)
            {
                _isCooldown = false;
                // An idle outline stays faint at 0.2 unless a linked trap is hovered, and a trap
                // without a DynamicTrap becomes invisible outside build time.
                if(!_highlightedLinked)
                    alpha = 0.2f;
                if (!_dynTrap && GameManager.Instance.GameState != GameState.BuildTime)
                    alpha = 0.0f;
            } else if (_selected)
            {
                color = Color.cyan;
            }

            LineRenderer lineRenderer = outline.GetComponent<LineRenderer>();
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;
            lineRenderer.material.SetFloat("_alpha", alpha);
        }

        public Vector2Int[] GetRotatedBlockedTiles(int rotation)
        {
            return RotatedTiles(BlockedTiles, GetRotation(rotation));
        }
        public Vector2Int[] GetRotatedHideTiles(int rotation)
        {
            return RotatedTiles(hideTiles, GetRotation(rotation));
        }
        /// <summary>
        /// Maps the grid's rotation steps to the turns allowedOrientation permits. Horizontal
        /// doubles the steps, so they land on 0 or 2 after mod 4; Vertical doubles them and adds
        /// one, so they stay odd. The fixed options return a constant and None returns 0, e.g. step
        /// 3 under Vertical gives 7, which is three quarter turns.
        /// </summary>
        public int GetRotation(int rotation)
        {
            switch (allowedOrientation)
            {
                case Orientation.Horizontal:
                    return rotation * 2;
                case Orientation.Vertical:
                    return rotation * 2 + 1;
                case Orientation.Quarter:
                    return 1;
                case Orientation.Half:
                    return 2;
                case Orientation.ThreeQuarter:
                    return 3;
                case Orientation.Both:
                    return rotation;
                case Orientation.None:
                    return 0;
                default:
                    return rotation;
            }
        }
        

        /// <summary>
        /// Turns each offset by rotation % 4 quarter turns, e.g. (1, 0) becomes (0, -1), (-1, 0) or
        /// (0, 1) for 1, 2 or 3.
        /// </summary>
        private Vector2Int[] RotatedTiles(Vector2Int[] tiles, int rotation)
        {
            int rot = rotation % 4;
            // Builds a new array the same length as the input, so the stored offsets are never
            // changed.
            Vector2Int[] blocked = new Vector2Int[tiles.Length];
            for (int index = 0; index < tiles.Length; index++)
            {
                Vector2Int shift = tiles[index];
                switch (rot)
                {
                    case 0:
                        blocked[index] = new Vector2Int(shift.x, shift.y);
                        break;
                    case 1:
                        blocked[index] = new Vector2Int(shift.y, -shift.x);
                        break;
                    case 2:
                        blocked[index] = new Vector2Int(-shift.x, -shift.y);
                        break;
                    case 3:
                        blocked[index] = new Vector2Int(-shift.y, shift.x);
                        break;
                }
            }
            return blocked;
        }

        private void OnDrawGizmos()
        {
            // Green cubes mark footprint cells and red cubes mark hidden cells, offset by the
            // object's world scale.
            Vector3 curLoc = Vector3.zero;
            Gizmos.color = Color.green;
            foreach (var shift in BlockedTiles)
            {
                curLoc = transform.position;
                Gizmos.DrawCube(new Vector3(curLoc.x, curLoc.y, curLoc.z) + new Vector3(shift.x * transform.lossyScale.x, 0, shift.y * transform.lossyScale.z), Vector3.one * 0.5f);
            }
            
            Gizmos.color = Color.red;
            foreach (var shift in hideTiles)
            {
                curLoc = transform.position;
                Gizmos.DrawCube(new Vector3(curLoc.x, curLoc.y, curLoc.z) + new Vector3(shift.x * transform.lossyScale.x, 0, shift.y * transform.lossyScale.z), Vector3.one * 0.5f);
            }
        }

        public void OnPointerEnter()
        {
            OnLinkedActivate(true);
        }

        public void OnPointerExit()
        {
            OnLinkedActivate(false);
        }

        /// <summary>
        /// Spreads the hover flag through linked dynamic traps. Each flag is set before recursing,
        /// and only traps whose flag differs are visited, so cycles of links end.
        /// </summary>
        private void OnLinkedActivate(bool activate)
        {
            _highlightedLinked = activate;
            DynamicTrap dt = GetComponent<DynamicTrap>();
            if (dt)
            {
                foreach (var linkedDT in dt.LinkedTraps)
                {
                    TrapInfo ldt = linkedDT.GetComponent<TrapInfo>();
                    if (activate && !ldt._highlightedLinked)
                    {
                        ldt.OnLinkedActivate(true);
                    }

                    if (!activate && ldt._highlightedLinked)
                    {
                        ldt.OnLinkedActivate(false);
                    }
                }
            }
        }
        
        
        public void SetPreview()
        {
        }

        public void Select()
        {
            _selected = true;
        }

        public void Deselect()
        {
            _selected = false;
        }

        public void Delete()
        {
            // Removes the trap through the grid using the anchor position that NetworkPlaceTrap
            // stored.
            grid.RemoveTrap(position.x, position.y);
        }
    }
}
