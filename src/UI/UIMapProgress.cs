/*
 * Draws a progress map with a UFO slider that follows the builder camera's track position, and one
 * runner symbol per non-builder player. GenerateMap runs in Start and again whenever GameManager
 * reports a player type change. It destroys every existing symbol before spawning new ones, so the
 * symbols match the current roles. ToggleUFOVisibility fades the UFO, and its flag makes repeated
 * calls with the same argument do nothing.
 */
using System.Collections.Generic;
using DG.Tweening;
using Deathrun.Network;
using Deathrun.UI;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Deathrun.UI
{
    public class UIMapProgress : MonoBehaviour
    {
        private GameManager _gameManager;
        private BuilderCamController bcc;

        public Slider ufo;
        public GameObject runnerParent;
        public GameObject runnerPrefab;
        private Vector3 ufoStartPosition;

        private bool _ufoVisible = true;


        private List<GameObject> _runnerSymbols;

        // Start is called before the first frame update
        private void Start()
        {
            _gameManager = GameManager.Instance;
            _runnerSymbols = new List<GameObject>();
            bcc = _gameManager.builderCam.GetComponent<BuilderCamController>();
            GenerateMap();

            _gameManager.onOnePlayerTypeChanged.AddListener(GenerateMap);
        }

        void GenerateMap()
        {
            // Removing index 0 on each pass destroys every symbol and empties the list.
            while (_runnerSymbols.Count > 0)
            {
                Destroy(_runnerSymbols[0]);
                _runnerSymbols.Remove(_runnerSymbols[0]);
            }

            foreach (var nwPlayer in _gameManager.allPlayers)
                if (!nwPlayer.IsBuilder)
                    NewMapRunner(nwPlayer);
        }

        void NewMapRunner(NetworkPlayer networkPlayer)
        {
            GameObject go = Instantiate(runnerPrefab, runnerParent.transform);
            UIMapRunner newMapRunner = go.GetComponent<UIMapRunner>();
            newMapRunner.SetNetworkPlayer(networkPlayer);
            newMapRunner.SetColor(networkPlayer.runner.GetComponentInChildren<PlayerColor>().ActiveColor);
            _runnerSymbols.Add(newMapRunner.gameObject);
        }

        void Update()
        {
            // Eases rather than jumps: each frame covers 2 times deltaTime of the remaining gap,
            // e.g. a gap of 10 at 0.016 s per frame moves 0.32.
            float speed = bcc.currentTrackPos-ufo.value;
            ufo.value += speed * Time.deltaTime * 2;
        }

        public void ToggleUFOVisibility(bool hide)
        {
            Debug.Log("UFO: toggleUFO");
            CanvasGroup symbol = ufo.GetComponent<CanvasGroup>();
            if (_ufoVisible && hide)
            {
                // Builders keep a hidden UFO faint at 0.3 alpha, while everyone else sees it fade
                // out fully.
                symbol.DOFade(_gameManager.activePlayer.IsBuilder ? 0.3f : 0, 0.5f);
                _ufoVisible = false;
            }
            else if (!_ufoVisible && !hide)
            {
                symbol.DOFade(1, 0.5f);
                _ufoVisible = true;
            }
        }
    }
}
