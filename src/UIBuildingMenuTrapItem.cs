/*
 * One entry in the builder's trap menu. It holds the trap prefab and shows its icon, name, active
 * and linkable markers, and a remaining-over-maximum counter. On Start it registers with the
 * UIBuildingMenu found among its parents, and the button component reaches that menu through
 * GetUIBuildingMenu. Setting pleaseKillMe destroys the entry on its next Update.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Deathrun
{
    public class UIBuildingMenuTrapItem : MonoBehaviour
    {
        private UIBuildingMenu _uiBuildingMenu;
        public CanvasGroup item;

        public Button button;
        public Image buttonBackground;
        public Image icon;
        public GameObject activeIcon;
        public GameObject linkableIcon;

        public TMP_Text trapName;
        public TMP_Text counter;

        public bool pleaseKillMe;

        public GameObject trapPrefab;


        public int maxValue;

        private int _currentValue;

        /// <summary>
        /// The setter also rewrites the counter; for example 3 with maxValue 5 shows "3/5".
        /// </summary>
        public int CurrentValue
        {
            get { return _currentValue; }
            set
            {
                _currentValue = value;
                counter.text = _currentValue + "/" + maxValue;
            }
        }

        public void InitializeValues(GameObject prefab, Texture2D texture, string trapName, int amount, bool activeTrap, bool linkableTrap)
        {
            trapPrefab = prefab;
            // Builds a sprite from the whole texture with its pivot at the center.
            icon.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            this.trapName.text = trapName;

            // maxValue is set first, so the CurrentValue setter already writes the new maximum.
            maxValue = amount;
            CurrentValue = amount;

            counter.text = CurrentValue + "/" + maxValue;

            activeIcon.SetActive(activeTrap);
            linkableIcon.SetActive(linkableTrap);
        }

        private void Start()
        {
            _uiBuildingMenu = GetComponentInParent<UIBuildingMenu>();
            _uiBuildingMenu.Subscribe(this);
        }

        /// <summary>
        /// Returns null until Start has run.
        /// </summary>
        public UIBuildingMenu GetUIBuildingMenu()
        {
            return _uiBuildingMenu;
        }

        private void Update()
        {
            if (pleaseKillMe) Destroy(this.gameObject);
        }
    }
}
