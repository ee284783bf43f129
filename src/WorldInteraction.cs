/*
 * Lets a character pick up carryable objects by touching them and throw them by holding and
 * releasing interact, drawing the predicted arc while charging. A trigger contact calls
 * ICarryable.Pickup and keeps the object as carriedObject on success; the public isInteracting
 * flag charges throw force each frame in Update, and the frame it turns false calls Drop with the
 * charged vector. Every successful drop turns pickup off for enablePickupDelay before turning it
 * back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Deathrun
{   
    public class WorldInteraction : MonoBehaviour
    {
        // Private
        [SerializeField] private Transform carryPosition = null;

        [Space]
        [SerializeField] private GameObject carryEffect = null;

        /// <summary>
        /// Set only when Pickup succeeds and cleared only when Drop succeeds, so it tracks what the
        /// carryable itself accepted.
        /// </summary>
        public ICarryable carriedObject { get; private set; }
        public bool wasInteracting = false;
        public bool isInteracting = false;
        
        [SerializeField] private float enablePickupDelay = 0.5f;
        [Space]
        [SerializeField] private float throwForceMin = 1;
        [SerializeField] private float throwForceMax = 16;
        [SerializeField] private float throwForceIncreasePerSecond = 1;
        [Space]
        [SerializeField] private float throwUpAngle = 10;

        private bool enablePickup = true;

        [Space]
        [SerializeField] private float currentThrowForce = -1;
        [SerializeField] private Vector3 currentThrow = Vector3.zero;

        private Transform cameraTransform => Camera.main.transform;
        private Coroutine enablePickupCoroutine = null;

        [Space]
        [SerializeField] private LineRenderer throwLineRenderer = null;
        [SerializeField] private float throwLineDeltaTime = 0.05f;
        [SerializeField] private int throwLineMaxPoints = 80;


        void Awake()
        {
            if (carryPosition == null) {
                Debug.Log("Carry position not set!");
            }

            UpdateThrowLine(false);
        }

        private void OnTriggerEnter(Collider other) 
        {
            if (enablePickup) {
                // GetComponentInParent also finds a carryable on any parent of the touched
                // collider, so child colliders of the object count.
                ICarryable carry = other.GetComponentInParent<ICarryable>();
                if (carry != null) {
                    if (carry.Pickup(carryPosition, this)) {
                        carriedObject = carry;
                        
                        // Activate the carry effect
                        if (carryEffect != null) {
                            carryEffect.SetActive(true);
                        }
                    }
                }
            }
        }

        void Update() {
            // wasInteracting detects the release: the first frame with isInteracting false after a
            // true one triggers the throw.
            if (isInteracting) {
                wasInteracting = true;
                 HandleInteraction();
                 UpdateThrowLine(true);
            }
            else {
                if (wasInteracting) {
                    HandleInteractionStop();
                }
                wasInteracting = false;
            }            
        }

        private void HandleInteraction() {
            if (carriedObject != null) {
                // Current Throw Force determined by player
                currentThrowForce += throwForceIncreasePerSecond * Time.deltaTime;
                // The first charging frame lifts −1 up to throwForceMin; after that the force
                // grows by 1 per second and reaches 16 after 15 s of holding.
                currentThrowForce = Mathf.Clamp(currentThrowForce, throwForceMin, throwForceMax);

                if (cameraTransform != null) {
                    Vector3 forward = cameraTransform.forward;
                    // Camera forward is flattened, then tilted up by throwUpAngle around the
                    // camera's left axis: at 10° and force 8 the throw is about 7.88 horizontal
                    // and 1.39 up.
                    currentThrow = Quaternion.AngleAxis(throwUpAngle, -cameraTransform.right) * new Vector3(forward.x, 0f, forward.z).normalized * currentThrowForce;
                }
            } else {
                currentThrowForce = -1f;
                currentThrow = Vector3.zero;
            }
        }

        private void HandleInteractionStop() {
            // If Drop refuses, the object stays carried, yet the charge is still reset below.
            if (currentThrowForce > 0 && carriedObject != null && carriedObject.Drop(currentThrow)) {
                carriedObject = null;

                enablePickup = false;

                // Deactivate the carry effect
                if (carryEffect != null) {
                    carryEffect.SetActive(false);
                }

                if (enablePickupCoroutine != null) {
                    StopCoroutine(enablePickupCoroutine);
                }
                enablePickupCoroutine = StartCoroutine(DelayEnablePickup(enablePickupDelay));
            }
            currentThrowForce = -1;
            UpdateThrowLine(false);
        }

        private void UpdateThrowLine(bool doDraw) {
            if (throwLineRenderer != null) {
                if (doDraw) {
                    if (carriedObject != null) {
                        Vector3[] points = GetThrowPredictionPoints();

                        throwLineRenderer.positionCount = points.Length;
                        throwLineRenderer.SetPositions(points);

                    }
                } else {
                    throwLineRenderer.positionCount = 0;
                }
            }
        }

        /// <summary>
        /// Steps the throw forward from the carry point with currentThrow as the first velocity,
        /// applying the body's drag and then gravity each step, and stops at the first Linecast hit
        /// or at throwLineMaxPoints. With 80 points and 0.05 s steps the line spans up to 79 steps,
        /// 3.95 s of flight; without a main rigidbody the line is empty.
        /// </summary>
        private Vector3[] GetThrowPredictionPoints() {
            var result = new Vector3[0];
            Rigidbody rb = carriedObject.GetCurrentMainRigidbody();

            if (rb != null) {

                var resultPositions = new List<Vector3>();
                resultPositions.Add(carryPosition.position);

                bool hit = false;

                Vector3 lastPosition = carryPosition.position;
                Vector3 lastSpeed = currentThrow;

                while (!hit && resultPositions.Count < throwLineMaxPoints) {

                    // Linear drag per step: drag 0.5 with a 0.05 s step scales speed by 0.975.
                    lastSpeed *= 1 - throwLineDeltaTime * rb.drag;
                    lastSpeed += Physics.gravity * throwLineDeltaTime;

                    Vector3 newPosition = lastPosition + (lastSpeed * throwLineDeltaTime);

                    if (Physics.Linecast(lastPosition, newPosition, out RaycastHit tmpHit)) {
                        hit = true;
                        newPosition = tmpHit.point;
                    }

                    resultPositions.Add(newPosition);
                    lastPosition = newPosition;
                }
                result = resultPositions.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Forced drop with no added velocity and the same cleanup and pickup delay as a throw; the
        /// charge and the throw line are left to Update.
        /// </summary>
        public void ReleaseCarriedObject() {
            if (carriedObject != null && carriedObject.Drop(Vector3.zero)) {
                carriedObject = null;
                enablePickup = false;
                if (carryEffect != null) {
                    carryEffect.SetActive(false);
                }
                if (enablePickupCoroutine != null) {
                    StopCoroutine(enablePickupCoroutine);
                }
                enablePickupCoroutine = StartCoroutine(DelayEnablePickup(enablePickupDelay));
            }
        }

        private IEnumerator DelayEnablePickup(float delayTime) {
            yield return new WaitForSeconds(delayTime);
            enablePickup = true;
        }

        // For bots
        public float GetCurrentThrowForce() {
            return currentThrowForce;
        }

        public float getMaxThrowForce() {
            return throwForceMax;
        }
    }
}
