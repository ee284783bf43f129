/*
 * Animator-driven trap that fires when a killable touches it. If it is interactable, it fires only
 * when Interact hands it to the parent TrapGrid's TriggerDynamicTrap. Firing cascades to linked
 * traps, plays the sound, starts the cooldown, kills everything in the inherited killables list
 * and sets the triggered trigger. FixedUpdate keeps killing during the animation, counts the
 * cooldown down and then sets cooldownOver. At Start, a trap with triggerLinkedTraps links both
 * ways with edge-adjacent grid tiles that hold a trap of the same identifier.
 */
using System;
using System.Collections.Generic;
using Deathrun.MapGrid;
using UnityEngine;
using UnityEngine.Serialization;

namespace Deathrun
{
    public class DynamicTrap : Trap, IInteractable
    {
        /// <summary>
        /// Cooldown length in seconds; at zero no countdown starts and Reset sets cooldownOver
        /// itself.
        /// </summary>
        public float cooldown = 15f;
        public AudioSource triggerSound;
        /// <summary>
        /// Seconds left, counted down in FixedUpdate and refilled to cooldown when it reaches zero.
        /// </summary>
        [SerializeField]
        private float _currentCooldown;
        [SerializeField]
        private bool inCooldown;
        [SerializeField]
        private Animator trapAnimator;
        /// <summary>
        /// Same-identifier neighbours; each link is stored in both traps' lists and removed from
        /// the neighbour's list in OnDestroy.
        /// </summary>
        [SerializeField]
        private List<DynamicTrap> _linkedTraps;
        [Tooltip("Wenn aktiv wird die verlinkte Falle auch ausgelöst (um eine Gruppierung von Fallen auszulösen)")]
        [SerializeField]
        private bool triggerLinkedTraps;
        /// <summary>
        /// True only while this trap is fanning out to its neighbours, so a neighbour that links
        /// back skips it instead of recursing.
        /// </summary>
        private bool _triggeredThisCascade;
        [Tooltip("Einstellungen für den Animator")]
        [SerializeField]
        private AnimatiorStatesAndTriggers animatiorStatesAndTriggers;
        [Tooltip("Setzt die Falle sofort nach dem auslösen zurück;")]
        [SerializeField]
        private bool resetImmediately = false;
        [Tooltip("Soll die Falle vom Builder auslösbar sein?")]
        [SerializeField]
        private bool isInteractable;
        [Tooltip("Soll die Falle nur tödlich sein wenn Sie im Tiggered State ist?")]
        [SerializeField]
        private bool killOnlyWhileInTriggeredState = false;
        
        public List<DynamicTrap> LinkedTraps => _linkedTraps;
        public bool TriggerLinkedTraps => triggerLinkedTraps;
        public bool IsInteractable => isInteractable;

        /// <summary>
        /// Created here so the list exists before this trap's or a neighbour's Start adds links to
        /// it.
        /// </summary>
        private void Awake()
        {
            _linkedTraps = new List<DynamicTrap>();
        }

        private void Start()
        {
            _currentCooldown = cooldown;

            // Checks the four edge-adjacent tiles, e.g. from (3,4) it checks (3,5), (3,3), (4,4)
            // and (2,4); diagonals are never linked.
            if (triggerLinkedTraps)
            {
                TrapInfo trapInfo = GetComponent<TrapInfo>();
                Vector2Int idx = trapInfo.position;
                TrapTile trapTile1 = trapInfo.grid.GetTrapTile(idx.x, idx.y + 1);
                TrapTile trapTile2 = trapInfo.grid.GetTrapTile(idx.x, idx.y - 1);
                TrapTile trapTile3 = trapInfo.grid.GetTrapTile(idx.x + 1, idx.y);
                TrapTile trapTile4 = trapInfo.grid.GetTrapTile(idx.x - 1, idx.y);

                // A link needs a DynamicTrap on the tile whose identifier equals this trap's.
                if (trapTile1 != null && trapTile1.TrapObject && trapTile1.TrapObject.GetComponent<DynamicTrap>())
                {
                    DynamicTrap linkedTrap = trapTile1.TrapObject.GetComponent<DynamicTrap>();
                    if (trapTile1.TrapObject.identifier == trapInfo.identifier)
                    {
                        linkedTrap._linkedTraps.Add(this);
                        _linkedTraps.Add(linkedTrap);
                    }
                }

                if (trapTile2 != null && trapTile2.TrapObject && trapTile2.TrapObject.GetComponent<DynamicTrap>())
                {
                    DynamicTrap linkedTrap = trapTile2.TrapObject.GetComponent<DynamicTrap>();
                    if (trapTile2.TrapObject.identifier == trapInfo.identifier)
                    {
                        linkedTrap._linkedTraps.Add(this);
                        _linkedTraps.Add(linkedTrap);
                    }
                }

                if (trapTile3 != null && trapTile3.TrapObject && trapTile3.TrapObject.GetComponent<DynamicTrap>())
                {
                    DynamicTrap linkedTrap = trapTile3.TrapObject.GetComponent<DynamicTrap>();
                    if (trapTile3.TrapObject.identifier == trapInfo.identifier)
                    {
                        linkedTrap._linkedTraps.Add(this);
                        _linkedTraps.Add(linkedTrap);
                    }
                }

                if (trapTile4 != null && trapTile4.TrapObject && trapTile4.TrapObject.GetComponent<DynamicTrap>())
                {
                    DynamicTrap linkedTrap = trapTile4.TrapObject.GetComponent<DynamicTrap>();
                    if (trapTile4.TrapObject.identifier == trapInfo.identifier)
                    {
                        linkedTrap._linkedTraps.Add(this);
                        _linkedTraps.Add(linkedTrap);
                    }
                }
            }
        }

        /// <summary>
        /// Interactable traps ignore contact and fire only through Interact.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (IsInteractable)
            {
                return;
            }
            
            IKillable killable = other.GetComponent<IKillable>();
            if (killable != null)
            {
                Triggered();
            }
        }

        public void Triggered()
        {
            // Fires only from the default state on animator layer 0, so triggers that arrive
            // during the animation are ignored.
            if (!trapAnimator.GetCurrentAnimatorStateInfo(0).IsName(animatiorStatesAndTriggers.defaultState))
            {
                return;
            }

            // E.g. in a chain A–B–C with linking on: A flags itself and fires B; B skips flagged A
            // and fires C; C skips flagged B. Each trap then finishes its own firing and clears
            // its flag.
            if (!_triggeredThisCascade)
            {
                if (TriggerLinkedTraps && _linkedTraps != null)
                {
                    _triggeredThisCascade = true;
                    foreach (DynamicTrap trap in _linkedTraps)
                    {
                        if (!trap._triggeredThisCascade)
                        {
                            trap.Triggered();
                        }
                    }

                    _triggeredThisCascade = false;
                }
            }

            if (triggerSound)
            {
                triggerSound.Play();
            }

            if (!cooldown.Equals(0))
            {
                inCooldown = true;
            }

            KillAllKillables();
            trapAnimator.SetTrigger(animatiorStatesAndTriggers.triggeredTrigger);
            
            if (resetImmediately)
            {
                Reset();
            }
        }

        /// <summary>
        /// Empties the killables list through the base Reset and sets the reset trigger. With zero
        /// cooldown FixedUpdate never sets cooldownOver, so it is set here.
        /// </summary>
        public void Reset()
        {
            base.Reset();
            trapAnimator.SetTrigger(animatiorStatesAndTriggers.resetTrigger);
            if (cooldown.Equals(0))
            {
                trapAnimator.SetTrigger(animatiorStatesAndTriggers.cooldownOver);
            }
        }

        /// <summary>
        /// Remaining cooldown as 0..1 for display, e.g. 6 of 15 seconds left gives 0.4; returns -1
        /// when not cooling down.
        /// </summary>
        public float GetCooldown()
        {
            if (inCooldown)
            {
                return map(_currentCooldown, 0, cooldown, 0, 1);
            }

            return -1;
        }

        /// <summary>
        /// Linear remap of s from the range a1..a2 onto b1..b2.
        /// </summary>
        private float map(float s, float a1, float a2, float b1, float b2)
        {
            return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
        }

        public void Interact()
        {
            if (isInteractable)
            {
                TriggeredNetworked();
            }
        }
        
        private void TriggeredNetworked()
        {
            GetComponentInParent<TrapGrid>().TriggerDynamicTrap(this);
        }

        /// <summary>
        /// By default anything in the zone dies whenever the animator is outside its default state;
        /// with killOnlyWhileInTriggeredState, only while it is in the triggered state.
        /// </summary>
        private void FixedUpdate()
        {
            if (!trapAnimator.GetCurrentAnimatorStateInfo(0).IsName(animatiorStatesAndTriggers.defaultState) && !killOnlyWhileInTriggeredState)
            {
                KillAllKillables();
            }

            if (trapAnimator.GetCurrentAnimatorStateInfo(0).IsName(animatiorStatesAndTriggers.triggerState) && killOnlyWhileInTriggeredState)
            {
                KillAllKillables();
            }
            
            
            if (inCooldown)
            {
                // E.g. with 0.02 s fixed steps a 15 s cooldown lasts 750 steps, then it refills
                // and signals the animator.
                _currentCooldown -= Time.fixedDeltaTime;
                if (_currentCooldown <= 0)
                {
                    inCooldown = false;
                    _currentCooldown = cooldown;
                    trapAnimator.SetTrigger(animatiorStatesAndTriggers.cooldownOver);
                }
            }
        }

        /// <summary>
        /// Unlinks from every neighbour so later cascades skip this trap, and calls OnPointerExit
        /// on each neighbour's TrapInfo when present.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var trap in _linkedTraps)
            {
                trap.GetComponent<TrapInfo>()?.OnPointerExit();
                trap._linkedTraps.Remove(this);
            }
        }

        /// <summary>
        /// These names must match the animator controller's states and triggers for the state
        /// checks and triggers above to work.
        /// </summary>
        [Serializable]
        private class AnimatiorStatesAndTriggers
        {
            public string defaultState = "Default";
            public string triggerState = "Triggered";
            public string triggeredTrigger = "Triggered";
            public string resetTrigger = "Reset";
            public string cooldownOver = "CooldownOver";
        }
    }
}
