/*
 * Passes pointer enter, click and exit on a trap entry's button to the owning building menu as tab
 * enter, select and exit, playing a sound and switching the hover cursor. Each event is ignored
 * while the Button is not interactable, so a disabled entry never changes the menu's state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Deathrun
{
    public class UIBuildingMenuTrapItemButton : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
    {
        public UIBuildingMenuTrapItem uiBuildingMenuTrapItem;

        public UnityEvent onTabSelected;
        public UnityEvent onTabDeselected;
        
        private Button _button;

        private void Awake()
        {
            // Expects the Button on the same GameObject; the three pointer handlers read it.
            _button = gameObject.GetComponent<Button>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_button.interactable)
            {
                GameManager.Instance.AudioManager.SoundEffect("click3");
            
                // Reaches the menu through the item, which only has it after the item's Start has
                // run.
                uiBuildingMenuTrapItem.GetUIBuildingMenu().OnTabEnter(uiBuildingMenuTrapItem);
                CursorController.Instance.Hover();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_button.interactable)
            {
                GameManager.Instance.AudioManager.SoundEffect("click2");
                uiBuildingMenuTrapItem.GetUIBuildingMenu().OnTabSelected(uiBuildingMenuTrapItem);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_button.interactable)
            {
                uiBuildingMenuTrapItem.GetUIBuildingMenu().OnTabExit(uiBuildingMenuTrapItem);
                CursorController.Instance.Default();
            }
        }
    }
}
