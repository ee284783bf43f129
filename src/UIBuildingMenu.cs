/*
 * Runs the builder's trap menu: each trap item registers itself, hovering and clicking restyle the
 * tabs, and the selected item's prefab is pushed to the trap grid. Placing and removing traps
 * counts each item's stock down and up. An item is disabled at zero and re-enabled when stock
 * returns. The menu is hidden when a round ends after a builder win and shown again when it ends
 * after a runner win.
 */
using System.Collections.Generic;
using Deathrun.MapGrid;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Deathrun
{
    public class UIBuildingMenu : MonoBehaviour
    {
        public List<UIBuildingMenuTrapItem> menuItems;
        public TrapGrid trapGrid;
        public GameObject trapMenu;

        public GameObject menuItemPrefab;

        public Sprite buttonIdle;
        public Sprite buttonHover;
        public Sprite buttonActive;

        private UIBuildingMenuTrapItem _selectedTrap;
        /// <summary>
        /// Setting this also updates the grid's selected prefab, clearing it on null, so the grid
        /// follows the menu's selection.
        /// </summary>
        public UIBuildingMenuTrapItem SelectedTrap
        {
            get => _selectedTrap;
            set
            {
                _selectedTrap = value;
                trapGrid.selectedTrapPrefab = _selectedTrap != null ? _selectedTrap.trapPrefab : null;
            }
        }

        private void Start()
        {
            GameManager.Instance.onStateChanged.AddListener((oldState, newState) =>
            {
                if (oldState == GameState.BuilderWon && newState == GameState.RoundEnd)
                {
                    GetComponent<CanvasGroup>().alpha = 0;
                    GetComponent<CanvasGroup>().interactable = false;
                }

                if (oldState == GameState.RunnerWon && newState == GameState.RoundEnd)
                {
                    GetComponent<CanvasGroup>().alpha = 1;
                    GetComponent<CanvasGroup>().interactable = true;
                }
            });
        }

        public void Subscribe(UIBuildingMenuTrapItem trap)
        {
            // Creates the list on first use if none is assigned.
            if (menuItems == null)
            {
                menuItems = new List<UIBuildingMenuTrapItem>();
            }

            menuItems.Add(trap);
            ResetTabs();
        }

        public void OnTabEnter(UIBuildingMenuTrapItem trap)
        {
            ResetTabs();
            // The selected tab keeps its active look; any other hovered tab gets the hover sprite
            // and shows its name.
            if (SelectedTrap != null && trap == SelectedTrap)
            {
                // Do nothing
            }
            else
            {
                // Hover
                trap.buttonBackground.sprite = buttonHover;
                trap.trapName.DOFade(1, 0.2f);
            }
        }

        public void OnTabExit(UIBuildingMenuTrapItem trap)
        {
            ResetTabs();
        }

        public void OnTabSelected(UIBuildingMenuTrapItem trap)
        {
            // Clicking the selected tab again toggles it off.
            if (SelectedTrap != null && SelectedTrap == trap)
            {
                // Deselect
                SelectedTrap = null;
                ResetTabs();
            }
            else
            {
                // select
                SelectedTrap = trap;
                ResetTabs();
                trap.buttonBackground.sprite = buttonActive;
                trap.buttonBackground.SetNativeSize();
                trap.trapName.alpha = 1;
            }
        }

        /// <summary>
        /// Restores every tab except the selected one to idle: idle sprite and name faded out. The
        /// whole item shows at full opacity if its button is interactable, and is dimmed to 0.3
        /// otherwise.
        /// </summary>
        public void ResetTabs()
        {
            foreach (var menuItem in menuItems)
            {
                if (SelectedTrap != null && menuItem == SelectedTrap)
                {
                    continue;
                }

                menuItem.buttonBackground.sprite = buttonIdle;
                menuItem.trapName.DOFade(0, 0.2f);
                menuItem.buttonBackground.SetNativeSize();
                
                if (menuItem.button.interactable)
                {
                    menuItem.GetComponent<CanvasGroup>().DOFade(1, 0.2f);
                }
                else
                {
                    menuItem.GetComponent<CanvasGroup>().DOFade(0.3f, 0.2f);
                }
            }
        }

        /// <summary>
        /// Returns true only if an item for this prefab had stock left. Example: stock going from 1
        /// to 0 deselects, disables and restyles the item, yet the placement still counts. An
        /// unknown prefab or zero stock returns false and changes nothing.
        /// </summary>
        public bool TrapPlaced(GameObject prefab)
        {
            foreach (var item in menuItems)
            {
                if (item.trapPrefab == prefab)
                {
                    if (item.CurrentValue - 1 >= 0)
                    {
                        item.CurrentValue--;

                        if (item.CurrentValue == 0)
                        {
                            SelectedTrap = null;
                            item.button.interactable = false;
                            ResetTabs();
                        }

                        return true;
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Refunds one unit up to maxValue. Going from 0 to 1 re-enables the button before
        /// ResetTabs, so the item is styled at full opacity. Returns false for an unknown prefab or
        /// when stock is already at maxValue.
        /// </summary>
        public bool TrapRemoved(GameObject prefab)
        {
            foreach (var item in menuItems)
            {
                if (item.trapPrefab == prefab)
                {
                    if (item.CurrentValue + 1 <= item.maxValue)
                    {
                        if (item.CurrentValue == 0)
                        {
                            item.button.interactable = true;
                            ResetTabs();
                        }

                        item.CurrentValue++;
                        return true;
                    }

                    return false;
                }
            }

            return false;
        }

        public void Deselect()
        {
            SelectedTrap = null;
            ResetTabs();
        }
    }
}
