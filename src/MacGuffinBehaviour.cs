/*
 * Runs a networked prize that players carry, throw and damage by impacts, and whose arrival at the
 * goal or destruction ends a round. Only the owning client simulates physics and applies damage;
 * other clients keep its rigidbodies kinematic and take health and carried state from
 * OnPhotonSerializeView, which redraws the damage model and plays effects. Pickup takes ownership,
 * and Update then copies the carry point's position each frame, while Drop restores physics and
 * adds the throw velocity; WorldInteraction drives both. The change from round end to build time
 * triggers a full reset, reaching the goal broadcasts RunnerWon through an RPC, and health at zero
 * requests BuilderWon.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace Deathrun
{
    public class MacGuffinBehaviour : MonoBehaviourPunCallbacks, IPunObservable, ICarryable, IOnPhotonViewOwnerChange
    {
        // Constants
        [SerializeField] private Rigidbody forceRigidbody = null;

        [Space]
        [SerializeField] private bool takeImpactDamage = false;
        [SerializeField] private bool useFixedDamage = false;

        [Space]
        [SerializeField] private float minDamageSpeed = 1f;
        [SerializeField] private float mayTakeDamageCooldown = 1f;

        [Space]
        [SerializeField] private float maxHealth = 100;
        /// <summary>
        /// Awake overwrites this with maxHealth, so the serialized starting value has no effect at
        /// runtime.
        /// </summary>
        [SerializeField] private float currentHealth = -1;

        [Space]
        [SerializeField] private float damagePerSpeedUnit = 10;
        [SerializeField] private float damageFixed = 40;

        [Space]
        [SerializeField] private GameObject[] damageModels;
        [SerializeField] private GameObject brokenModel;
        [SerializeField] private ParticleSystem damageParticles;
        [SerializeField] private ParticleSystem breakParticles;

        [Space]
        [SerializeField] private bool resetOnDeath = false;

        // Variables
        private Transform defaultParent = null;

        private bool isEnabled = true;

        /// <summary>
        /// Captured in Awake; full resets return here, light resets do so when given no point, and
        /// pickup reuses the rotation.
        /// </summary>
        private Vector3 innitialPosition = Vector3.zero;
        private Quaternion innitialRotation = Quaternion.identity;

        /// <summary>
        /// Awake replaces this with every Rigidbody on this object and its children, so whatever
        /// the inspector holds is discarded.
        /// </summary>
        [SerializeField] private Rigidbody[] rigidbodies = null;

        /// <summary>
        /// Cleared by the post-hit cooldown, by breaking and by reaching the goal; TriggerFullReset
        /// sets it again.
        /// </summary>
        private bool mayTakeDamage = true;

        private WorldInteraction carrier = null;
        private PlayerManager carrierPlayerManager = null;

        /// <summary>
        /// Non-null while a cooldown runs, so further hits in that window neither deal damage nor
        /// start a second cooldown.
        /// </summary>
        private Coroutine mayTakeDamageCooldownCoroutine = null;

        /// <summary>
        /// The carry point that Update follows; Pickup sets it, and Drop or a loss of ownership
        /// clears it.
        /// </summary>
        private Transform newParent = null;

        // Public
        public bool isCarried = false;
        public bool inGoal = false;

        public AudioSource macGuffinHit;
        public AudioSource macGuffinPickup;
        public AudioSource macGuffinBroken;

        private void Awake()
        {
            rigidbodies = GetComponentsInChildren<Rigidbody>();

            innitialPosition = transform.position;
            innitialRotation = transform.rotation;
            
            // Only the owner simulates, so on every other client the bodies start kinematic.
            if (!photonView.IsMine) {
                foreach(Rigidbody rigidbody in rigidbodies) {
                    rigidbody.isKinematic = true;
                }
            }

            currentHealth = maxHealth;
            AdjustDamageModel();
        }

        // Make sure the MacGuffin doesn't conflict with anything during state changes like buildtime
        private void Start() {
            // The listener runs on every client, so each one resets its own flags, while
            // TriggerFullReset limits the pose and health reset to the owner.
            GameManager.Instance.onStateChanged.AddListener(
                (GameState oldState, GameState newState) => {
                    if (oldState == GameState.RoundEnd && newState == GameState.BuildTime) {
                        Debug.Log("Resetting MacGuffin");
                        TriggerFullReset();
                    }
                }
            );
        }

        // Photon Events
        private void OnEnable() 
        { 
            base.OnEnable();
            // Registering with the PhotonView is what routes OnOwnerChange here; OnDisable removes
            // the registration, so a disabled prize gets no ownership callbacks.
            photonView.AddCallbackTarget(this);
        }

        private void OnDisable()
        { 
            base.OnDisable();
            photonView.RemoveCallbackTarget(this);
        }

        // WorldInteraction

        public bool Pickup(Transform newParent, WorldInteraction newCarrier) {
            var newParentPhotonView = newParent.GetComponentInParent<PhotonView>();

            // Pickup needs an enabled, uncarried prize and a carry point under a PhotonView this
            // client owns, so only objects this client controls can take it.
            if (isEnabled && carrier == null && !isCarried && newParent != null && newCarrier != null && newParentPhotonView.IsMine) {
                // Taking ownership makes this client the one that simulates and moves the prize;
                // Drop and Update act only while photonView.IsMine holds.
                photonView.TransferOwnership(PhotonNetwork.LocalPlayer);

                // The prize isn't reparented: the old parent is kept for Drop to restore, and
                // newParent is only followed by position in Update.
                defaultParent = transform.parent;
                this.newParent = newParent;

                // Keeps the MacGuffin from rotating randomly
                transform.rotation = innitialRotation;

                // Enable Kinematic mode on MacGuffin Rigidbodies
                if(rigidbodies != null) {
                    foreach(Rigidbody rigidbody in rigidbodies) {
                        rigidbody.isKinematic = true;
                    }
                }

                carrier = newCarrier;
                macGuffinPickup.Play();
                isCarried = true;

                // Should be always not null if carrying
                carrierPlayerManager = carrier.GetComponentInParent<PlayerManager>();

                // WorldInteraction stores the prize as its carried object only when this returns
                // true.
                return true;
            }
            return false;
        }

        public bool Drop(Vector3 appliedForce) {
            // A non-owner refuses, and the caller then keeps its carried reference.
            if (!photonView.IsMine) return false;

            if (carrier != null) {
                // Reset MacGuffin parent to default
                // NOT NEEDED TO BE NETWORKED BECAUSE ONLY THE OWNER CAN DO IT !
                transform.parent = defaultParent;
                newParent = null;

                // Disable Kinematic mode on MacGuffin Rigidbodies
                if(rigidbodies != null) {
                    foreach(Rigidbody rigidbody in rigidbodies) {
                        rigidbody.isKinematic = false;
                    }
                }

                // Add momentum to the MacGuffin
                if(forceRigidbody) {
                    // VelocityChange adds appliedForce straight to the velocity and ignores mass,
                    // so a throw vector of length 8 adds 8 m/s along its direction.
                    forceRigidbody.AddForce(appliedForce, ForceMode.VelocityChange);
                }

                carrier = null;
                // Other clients receive isCarried through the next serialization.
                isCarried = false;
                carrierPlayerManager = null;

                return true;
            }
            return false;
        }

        // Better follow player while in hands
        void Update() {
            // Only position is copied, so the rotation set on pickup is kept while carried.
            if (!(photonView.IsMine && carrier != null && newParent != null)) return;

            // Follow player continuously instead of following only when changing parent
            transform.position = newParent.position;
        }

        // Resetting MacGuffin
        private void TriggerFullReset(){
            // The flags and the release run on every client, but pose, motion and health are reset
            // only on the owner; the other clients get the restored health through serialization.
            inGoal = false;
            
            mayTakeDamage = true;

            if(carrier != null) {
                // Releasing through the carrier lets WorldInteraction clear its reference and
                // start its pickup delay as well.
                carrier.ReleaseCarriedObject();
            }

            SetEnabled(true);

            if (!photonView.IsMine) return;

            transform.position = innitialPosition;
            transform.rotation = innitialRotation;

            if(rigidbodies != null) {
                foreach(Rigidbody rigidbody in rigidbodies) {
                    rigidbody.velocity = Vector3.zero;
                    rigidbody.angularVelocity = Vector3.zero;
                }
            }

            // Health is restored before AdjustDamageModel runs, so that call shows the undamaged
            // model and hides the broken one.
            currentHealth = maxHealth;
            AdjustDamageModel();

            mayTakeDamage = true;
            // Stopping the cooldown and clearing its handle lets the first hit after the reset
            // start a fresh cooldown.
            if (mayTakeDamageCooldownCoroutine != null) {
                StopCoroutine(mayTakeDamageCooldownCoroutine);
                mayTakeDamageCooldownCoroutine = null;
            }
        }

        /// <summary>
        /// Moves an enabled, uncarried prize to resetPosition, or to its start point when that is
        /// null, with zeroed motion; health, goal state and models stay as they are, and only the
        /// owner acts.
        /// </summary>
        public void TriggerLightReset(Transform resetPosition) {
            
            if (isEnabled && carrier == null) {
                if (!photonView.IsMine) return;

                if (resetPosition == null) {
                    transform.position = innitialPosition;
                } else {
                    transform.position = resetPosition.position;
                }

                transform.rotation = innitialRotation;

                if(rigidbodies != null) {
                    foreach(Rigidbody rigidbody in rigidbodies) {
                        rigidbody.velocity = Vector3.zero;
                        rigidbody.angularVelocity = Vector3.zero;
                    }
                }
            }
        }

        public void SetEnabled(bool doEnable) {
            isEnabled = doEnable;
            // Disabling while carried makes the carrier drop the prize; enabling again doesn't
            // pick it back up.
            if (!doEnable && carrier != null) {
                carrier.ReleaseCarriedObject();
            }
        }

        public bool GetInGoal() {
            return inGoal;
        }

        public void TriggerGoalReached() {
            if (photonView.IsMine) {
                // Only the owner sends, and RpcTarget.All also runs the RPC on the sender, so each
                // client runs TriggerGoalNetwork once per call.
                photonView.RPC("TriggerGoalNetwork", RpcTarget.All);
                return;
            }
        }

        [PunRPC]
        public void TriggerGoalNetwork() {
            // Every client sets these flags and requests RunnerWon itself; SetEnabled(false) also
            // releases the prize on any client whose carrier holds it.
            inGoal = true;
            mayTakeDamage = false;
            SetEnabled(false);
            GameManager.Instance.ChangeState(GameState.RunnerWon);
        }

        private void OnCollisionEnter(Collision collision) {
            // Only local MacGuffin can take damage
            if (!photonView.IsMine) return;

            // No impact damage is taken while the prize is carried, in cooldown, broken or in the
            // goal.
            if (takeImpactDamage && mayTakeDamage && carrier == null) {
                // relativeVelocity covers the motion of both bodies, so a still prize struck by
                // something moving is damaged too.
                var impactSpeed = collision.relativeVelocity.magnitude;

                if (impactSpeed >= minDamageSpeed) {
                    if (useFixedDamage) {
                        currentHealth -= damageFixed;
                    } else {
                        // For example, with minDamageSpeed 1 and damagePerSpeedUnit 10, a 3.5 m/s
                        // impact removes (3.5 − 1) × 10 = 25 health; an impact at exactly 1 m/s
                        // passes the check but removes nothing.
                        float damage = (impactSpeed - minDamageSpeed) * damagePerSpeedUnit;
                        currentHealth -= damage;
                    }

                    // At zero health this call already shows the broken model and, without
                    // resetOnDeath, requests BuilderWon before the branches below run.
                    AdjustDamageModel();

                    if (currentHealth > 0) {
                        if (mayTakeDamageCooldownCoroutine == null) {
                            // A cooldown starts only after a hit the prize survives.
                            mayTakeDamageCooldownCoroutine = StartCoroutine(StartMayTakeDamageCooldown());
                        }
                        if(damageParticles) {
                            macGuffinHit.Play();
                            damageParticles.Play();
                           }
                    } else {
                        if (resetOnDeath) {
                            // The broken model shown just above is replaced at once, because the
                            // full reset restores health and redraws the models.
                            TriggerFullReset();
                        } else {
                            // A broken prize can't be picked up and takes no more hits until a
                            // full reset.
                            SetEnabled(false);
                            mayTakeDamage = false;

                            if(breakParticles) {
                                macGuffinBroken.Play();
                                breakParticles.Play();
                           }
                        }
                    }
                }
            }
        }

        IEnumerator StartMayTakeDamageCooldown() {
            mayTakeDamage = false;
            // WaitForSeconds uses scaled time, so the cooldown lasts longer when Time.timeScale is
            // lowered.
            yield return new WaitForSeconds(mayTakeDamageCooldown);
            mayTakeDamage = true;
            mayTakeDamageCooldownCoroutine = null;
        }

        /// <summary>
        /// Picks the damage model by health band: with maxHealth 100 and four models each band is
        /// 25, so health 60 gives 60 / 25 → 2, which inverts to index 1; health 100 clamps to band
        /// 3 and shows index 0, and health 10 shows index 3.
        /// </summary>
        private void AdjustDamageModel() {
            if (currentHealth > 0) {
                if (brokenModel != null) {
                    brokenModel.SetActive(false);
                }
                if (damageModels != null && damageModels.Length > 0) {
                    float healthStep = maxHealth/damageModels.Length;

                    int invertedModelIndex = Mathf.Clamp((int)(currentHealth/healthStep), 0, damageModels.Length - 1);
                    int streightIndex = (damageModels.Length - 1) - invertedModelIndex;
                    damageModels[0].SetActive(true);
                    // Only the chosen index stays active, and null slots are skipped.
                    for (int i = 0; i < damageModels.Length; i++) {
                        if (damageModels[i] != null) {
                            if(i != streightIndex) {
                                damageModels[i].SetActive(false);
                            }
                            else {
                                damageModels[i].SetActive(true);
                            }
                        }
                    }
                }
            } else {
                // At zero health every damage model is hidden and the broken model shown. Every
                // client that reaches this branch calls BuilderWon, unless the prize resets on death.
                foreach(GameObject model in damageModels) {
                    model.SetActive(false);
                }
                if(brokenModel != null) {
                    brokenModel.SetActive(true);
                }
                if (!resetOnDeath) {
                    GameManager.Instance.ChangeState(GameState.BuilderWon);
                }
            }
        }

        // Getters for bots

        public Rigidbody GetCurrentMainRigidbody() {
            return forceRigidbody;
        }

        /// <summary>
        /// Course progress from 0 to 1: local z 0 maps to 0 and z 100 maps to 1, clamped, so z 37.5
        /// gives 0.375 and z 120 gives 1; while the prize is carried, the carrier's PlayerManager
        /// answers instead.
        /// </summary>
        public float GetMapZPosition() {
            if (carrier) {
                return carrierPlayerManager.GetMapPosition();
            }
            float posZ = transform.localPosition.z;
            return Mathf.Clamp01(Map(posZ, 0, 100, 0, 1));
        }

        public float GetMapYPosition() {
            float posY = transform.localPosition.y;
            if (carrier) {
                posY = -10f;
            }
            return posY;
        }

        /// <summary>
        /// Linear remap of s from [a1, a2] onto [b1, b2]; values outside the source range map
        /// outside the target, which is why the caller clamps.
        /// </summary>
        private float Map(float s, float a1, float a2, float b1, float b2)
        {
            return b1 + (s-a1)*(b2-b1)/(a2-a1);
        }


        // On ownership change
        public void OnOwnerChange(Player newOwner, Player previousOwner)
        {
            // Called on every client when ownership moves. A client that isn't the new owner makes
            // the bodies kinematic and forgets any carrier; only the client that both owned and
            // carried the prize asks its carrier to release it first.
            if (newOwner != PhotonNetwork.LocalPlayer)
            {
                // If the local player had the object, release it
                if (previousOwner != null && carrier != null && previousOwner == PhotonNetwork.LocalPlayer)
                {
                    carrier.ReleaseCarriedObject();
                }

                // Enable Kinematic Rigidbodies when another player owns the object
                foreach(Rigidbody rigidbody in rigidbodies) {
                    rigidbody.isKinematic = true;
                }

                carrier = null;
                newParent = null;
                carrierPlayerManager = null;
            }
            else if (carrier == null)
            {
                // Ownership came here with nobody here carrying, e.g. its owner left: this client
                // simulates the prize from now on.
                foreach(Rigidbody rigidbody in rigidbodies) {
                    rigidbody.isKinematic = false;
                }
                isCarried = false;
            }
        }

        /// <summary>
        /// The owner writes health and then the carried flag; readers take them back in the same
        /// order and types, since PhotonStream values are read by position.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if(stream.IsWriting)
            {
                stream.SendNext(currentHealth);
                stream.SendNext(isCarried);
            }
            else if(stream.IsReading)
            {
                float newHealth = (float)stream.ReceiveNext();
                // Remote clients learn the carried state only from here.
                isCarried = (bool)stream.ReceiveNext();

                // Effects play only when the received health drops, as on the owner: a hit above
                // zero, the break at zero. Unchanged updates and resets stay silent.
                if(newHealth != currentHealth) {
                    bool lost = newHealth < currentHealth;
                    currentHealth = newHealth;
                    AdjustDamageModel();
                    if (lost && currentHealth > 0 && damageParticles) {
                        macGuffinHit.Play();
                        damageParticles.Play();
                    } else if (lost && currentHealth <= 0 && breakParticles) {
                        macGuffinBroken.Play();
                        breakParticles.Play();
                    }
                }
            }
        }
    }
}
