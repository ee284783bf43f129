/*
 * Sets up the in-game UI for the local player. A builder first gets a random trap selection bought
 * from a fixed budget of 110, shown as items in the building menu. Panels and cursor state are
 * then switched by player type and game state, again whenever the player's type changes and on
 * every game state change. The win and game-over states hide all in-game panels.
 */
using System;
using System.Collections.Generic;
using Deathrun.Data;
using Deathrun.Network;
using Deathrun.UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace Deathrun
{
    public class UIManager : MonoBehaviour
    {
        public TrapCollection trapCollection;
        public int availableValue;

        public GameObject runnerUI;
        public GameObject runnnerTimer;
        public GameObject runnerRound;
        public GameObject buildingUI;
        public GameObject builderUI;
        public GameObject deadPanel;
        public GameObject roundEndUI;

        public GameObject uiItemPrefab;

        /// <summary>
        /// Pool still eligible for drawing; a trap leaves it once it is drawn but costs more than
        /// the remaining budget.
        /// </summary>
        private List<TrapCollection.Trap> availableTraps;
        /// <summary>
        /// Chosen traps with how many of each were drawn.
        /// </summary>
        private Dictionary<TrapCollection.Trap, int> traps;
        
        private void Awake()
        {
            if (traps == null)
                traps = new Dictionary<TrapCollection.Trap, int>();

            
        }

        public void GenerateRandomTraps()
        {
            // Budget resets to 110 on each call.
            availableValue = 110;

            availableTraps =
                new List<TrapCollection.Trap>(trapCollection.trapList);
            traps.Clear();

            // With positive weights each pass buys one trap or drops one from the pool. E.g. a
            // 40-cost trap drawn from 110 leaves 70, then 30, and a third draw drops it since 40 >
            // 30. The loop ends when the budget is spent or the pool is empty.
            while (availableTraps.Count > 0 && availableValue > 0)
            {
                int totalPropability = 0;
                foreach (TrapCollection.Trap trap in availableTraps)
                {
                    totalPropability += trap.probability;
                }

                // rnd lies in 0..total-1; with weights 3 and 2 (total 5), rnd 0..2 gives the first
                // trap and rnd 3..4 the second.
                int rnd = UnityEngine.Random.Range(0, totalPropability);
                
                // Walks the running sum again to find the trap whose weight band contains rnd.
                totalPropability = 0;
                foreach (TrapCollection.Trap trap in availableTraps)
                {
                    totalPropability += trap.probability;

                    if (rnd < totalPropability)
                    {
                        // An unaffordable pick is not retried; it leaves the pool for the rest of
                        // this generation.
                        if (trap.value <= availableValue)
                        {
                            if (traps.ContainsKey(trap))
                            {
                                traps[trap]++;
                            }
                            else
                            {
                                traps.Add(trap, 1);
                            }

                            // The cost comes off the budget so cheaper traps can keep filling what
                            // remains.
                            availableValue -= trap.value;
                            break;
                        }
                        else
                        {
                            availableTraps.Remove(trap);
                            break;
                        }
                    }
                }
            }

            // One menu item per distinct trap, carrying its count, placed in the trap menu of the
            // first UIBuildingMenu found under buildingUI.
            Transform container = buildingUI.GetComponentInChildren<UIBuildingMenu>().trapMenu.transform;
            
            foreach (var b in traps)
            {
                GameObject instance = Instantiate(uiItemPrefab, container);
                instance.GetComponent<UIBuildingMenuTrapItem>().InitializeValues(b.Key.prefab, b.Key.icon, b.Key.name, b.Value, b.Key.active, b.Key.linkable);
            }
        }

        private void Start()
        {
            // activePlayer must be set before this Start runs; only builders get traps generated.
            if (GameManager.Instance.activePlayer.IsBuilder)
            {
                GenerateRandomTraps();
            }
            
            ConfigureUI();

            // ConfigureUI reruns whenever the local player's type changes.
            GameManager.Instance.activePlayer.onPlayerTypeChanged.AddListener((newType =>
            {
                ConfigureUI();
            }));

            // bind to state change event
            GameManager.Instance.onStateChanged.AddListener((oldState, newState) =>
            {
                // Win and game-over states hide every in-game panel; Menu does nothing, and every
                // other state rebuilds the UI for the current type and state.
                switch (newState)
                {
                    case GameState.Menu:
                        break;  
                    case GameState.RunnerWon:
                        runnerUI.SetActive(false);
                        builderUI.SetActive(false);
                        buildingUI.SetActive(false);
                        deadPanel.SetActive(false);
                        break;
                    case GameState.BuilderWon:
                        runnerUI.SetActive(false);
                        builderUI.SetActive(false);
                        buildingUI.SetActive(false);
                        deadPanel.SetActive(false);
                        break;
                    case GameState.Gameover:
                        runnerUI.SetActive(false);
                        builderUI.SetActive(false);
                        buildingUI.SetActive(false);
                        deadPanel.SetActive(false);
                       break;
                    case GameState.RoundEnd:
                        ConfigureUI();
                        break;
                    default:
                        ConfigureUI();
                        break;
                }
            });

            GameManager.Instance.activePlayer.onPlayerTypeChanged.AddListener((newType =>
            {
                ConfigureUI();
            }));
        }

        /// <summary>
        /// Reads the type and state from GameManager at call time, not from any event arguments.
        /// </summary>
        private void ConfigureUI()
        {
            Debug.Log("ConfigureUI");
            switch (GameManager.Instance.activePlayer.PlayerType)
            {
                case PlayerType.Runner:
                    CursorController.Instance.state = CursorController.CursorState.INGAME_RUNNER;
                    runnerUI.SetActive(true);
                    builderUI.SetActive(false);
                    buildingUI.SetActive(false);
                    deadPanel.SetActive(false);
                    // Runners see the timer during build time and the round display otherwise.
                    if (GameManager.Instance.GameState == GameState.BuildTime)
                    {
                        runnnerTimer.SetActive(true);
                        runnerRound.SetActive(false);
                    }
                    else
                    {
                        runnnerTimer.SetActive(false);
                        runnerRound.SetActive(true);
                    }
                    
                    break;
                case PlayerType.Builder:
                    CursorController.Instance.state = CursorController.CursorState.INGAME_BUILDER;
                    // These null checks also pass over panels that have been destroyed.
                    if (runnerUI)
                    {
                        runnerUI.SetActive(false);
                    }
                    // During build time the builder gets the building menu; outside it, the
                    // builder UI.
                    if (GameManager.Instance.GameState == GameState.BuildTime)
                    {
                        if (buildingUI)
                        {
                            buildingUI.SetActive(true);
                        }
                        if (builderUI)
                        {
                            builderUI.SetActive(false);
                        }
                    }
                    else
                    {
                        if (buildingUI)
                        {
                            buildingUI.SetActive(false);
                        }
                        if (builderUI)
                        {
                            builderUI.SetActive(true);
                        }
                    }
                    break;
                // Spectators keep the runner cursor and get the dead panel; the other panels are
                // left as they were.
                case PlayerType.Spectator:
                    CursorController.Instance.state = CursorController.CursorState.INGAME_RUNNER;
                    deadPanel.GetComponent<UIDeadPanel>().ShowPanel();
                    deadPanel.GetComponent<UIDeadPanel>().SetupPanel();
                    break;
                case PlayerType.Nothing:
                    break;
                // Any type value outside the named cases throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
