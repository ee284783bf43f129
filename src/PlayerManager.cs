/*
 * Runs a runner character's per-frame loop: input in Update, movement in FixedUpdate and the
 * grounded animator flag in LateUpdate. Falling below local y -20 kills the player. Kill acts only
 * for the locally owned player: it shows the dead face, tells every client through an RPC, freezes
 * movement and drops any carried object. Respawn undoes that, refills fuel and places the player
 * at the spawn point matching its index in Photon's player list.
 */
using System.Collections;
using Deathrun.Network;
using Photon.Pun;
using UnityEngine;

namespace Deathrun
{
    [RequireComponent(typeof(RunnerInputManager))]
    [RequireComponent(typeof(PlayerLocomotion))]
    [RequireComponent(typeof(WorldInteraction))]
    [RequireComponent(typeof(Animator))]
    public class PlayerManager : MonoBehaviour, IKillable
    {
        private Animator animator;
        private RunnerInputManager _runnerInputManager;
        private PlayerLocomotion playerLocomotion;
        private WorldInteraction worldInteraction;
        private GameManager _gameManager;
        public bool stopMovement;
        public Transform spawnPoint;
        private PhotonView _photonView;
        // Start is called before the first frame update
        private void Start()
        {
           
        }

        /// <summary>
        /// Maps local z from 0–100 onto 0–1 and clamps it, so z = 25 gives 0.25, z = 140 gives 1
        /// and z = -5 gives 0.
        /// </summary>
        public float GetMapPosition()
        {
            return Mathf.Clamp01(map(transform.localPosition.z, 0, 100, 0, 1));
        }

        private void Awake()
        {
            animator = GetComponent<Animator>();
            _runnerInputManager = GetComponent<RunnerInputManager>();
            _photonView = GetComponent<PhotonView>();
            playerLocomotion = GetComponent<PlayerLocomotion>();
            worldInteraction = GetComponent<WorldInteraction>();
            stopMovement = false;
        }

        private void Update()
        {
            _runnerInputManager.HandleAllInputs();
            
            if (transform.localPosition.y < -20)
            {
                Kill();
            }
        }

        private void FixedUpdate()
        {
            playerLocomotion.HandleAllMovement();
        }
        private void LateUpdate()
        {
            animator.SetBool("isGrounded", playerLocomotion.isGrounded);
        }


        public bool IsAlive { get; set; }

        public void Kill()
        {
            // Update runs this fall check on every copy of the character, so only the owning
            // client goes on to send the death RPC.
            if (!GetComponentInParent<PhotonView>().IsMine)
            {
                return;
            }

            GetComponent<Faces>().ActiveFace = Faces.FaceType.Dead;
            GetComponent<Faces>().dead = true;
            GetComponentInParent<NetworkPlayer>().GetComponent<PhotonView>().RPC("NetworkedPlayerDied",RpcTarget.All);
            stopMovement = true;
            playerLocomotion.enabled = false;
            worldInteraction.ReleaseCarriedObject();
        }

        private IEnumerator KillDelay()
        {
            yield return new WaitForSeconds(0.5f);
            _photonView.RPC("NetworkedPlayerDied",RpcTarget.All);
        }

        public void Respawn()
        {
            playerLocomotion.enabled = true;
            stopMovement = false;
            GetComponent<Faces>().ActiveFace = Faces.FaceType.Neutral;
            GetComponent<Faces>().dead = false;
            
            var indexOfPlayer = 0;
            // Linear search for the local player's slot; if it is not found the index stays 0 and
            // the first spawn point is used.
            for (var i = 0; i < PhotonNetwork.PlayerList.Length; i++)
            {
                if (PhotonNetwork.PlayerList[i] == PhotonNetwork.LocalPlayer)
                {
                    indexOfPlayer = i;
                }
            }
            transform.position = GameManager.Instance.spawnPoints.spawnPoints[indexOfPlayer].position;
            playerLocomotion.currentFuel = playerLocomotion.maxFuel;
        }
        
        /// <summary>
        /// Linear remap of s from the range a1–a2 onto b1–b2 with no clamping, so values outside
        /// a1–a2 extrapolate past b1–b2.
        /// </summary>
        private float map(float s, float a1, float a2, float b1, float b2)
        {
            return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
        }
        
    }
}
