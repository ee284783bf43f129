/*
 * Moves a runner's rigidbody from input: camera-relative horizontal movement, upward thrust that
 * burns fuel, extra gravity while falling, turning toward the input direction, waving and timed
 * knockback. HandleAllMovement is the entry point for each step; during a knockback it only
 * advances that timer, and otherwise it measures ground distance, updates grounded and fall state,
 * empties input when movement is stopped, applies thrust, then moves, turns and waves. Fuel and
 * the knockback timer advance by Time.fixedDeltaTime per call, so their timings assume one call
 * per physics step.
 */
using UnityEngine;

namespace Deathrun
{
    [RequireComponent(typeof(RunnerInputManager))]
    [RequireComponent(typeof(PlayerManager))]
    public class PlayerLocomotion : MonoBehaviour
    {
        RunnerInputManager _runnerInputManager;
        AnimatorManager animatorManager;
        /// <summary>
        /// Extra gravity factor while falling: 1.5 adds half of gravity again, about −4.9 m/s² on
        /// top of −9.81.
        /// </summary>
        public float fallMultiplier = 1.5f;

        Vector3 moveDirection = Vector3.zero;
        PlayerManager playerManager;
        
        public float maxGroundedAngle = 20f;
        public float maxGroundedHeight = 0.7f;

        [Header("Flying")]
        public float thrustForce = 0.5f;
        /// <summary>
        /// Measured in seconds of thrust: each thrusting call spends fixedDeltaTime, so 0.2 lasts
        /// ten calls at a 0.02 s step.
        /// </summary>
        public float maxFuel = 0.2f;
        /// <summary>
        /// Refill rate as a fraction of spending: at 0.5, an empty tank of 0.2 refills in 0.2 /
        /// (0.02 × 0.5) = 20 grounded calls.
        /// </summary>
        public float reloadSpeed = 0.5f;

        [Header("Movement Speeds")]
        public float sneakingSpeed = 2.5f;
        public float movementSpeed = 5;
        public float sprintingSpeed = 7;
        public float rotationSpeed = 15;
        public float drag = 0.87f;

        [Header("Current Values")] 
        public float currentVelocityX = 0;
        public float currentVelocityY = 0;
        public float currentVelocityZ = 0;

        /// <summary>
        /// Updated only when the downward raycast hits, and otherwise keeps its last value; below
        /// 0.6 the runner counts as grounded.
        /// </summary>
        public float distanceToGround = 1;

        public float hoverRaycastAngle = 0;
        public float groundedRaycastAngle = 0;

        Vector3 playerVelocity;
        Rigidbody playerRigidbody;
        
        public WheelCollider wheelCollider;
        public Transform wheelConstruct;
        public Transform wheel;

        // Pushback
        private float currentPushBackDuration = 0f;
        private float pushBackDuration = 1f;
        private bool pushingPlayerBack = false;
        private Faces _faces;
        
        [Header("Falling")]
        public float inAirTimer;
        public LayerMask groundLayer;
        
        public float currentFuel;
        public Transform raycaster;

        [Header("Movement Flags")]
        public bool isSprinting;
        public bool isSneaking;
        public bool isGrounded;
        public bool isJumping;
        public bool isWaving;

        public float jumpVolume = 0.7f;
        [Header("Sounds")]
        public AudioSource jump;
        public AudioSource movementBase;
        public AudioSource movementMove;

        private Transform CameraObject => Camera.main.transform;
        
        private bool _jumpFace;
        private bool _waveFace;
        
        void Awake()
        {
            _runnerInputManager = GetComponent<RunnerInputManager>();
            animatorManager = GetComponent<AnimatorManager>();
            playerManager = GetComponent<PlayerManager>();
            playerRigidbody = GetComponent<Rigidbody>();
            _faces = GetComponent<Faces>();
        }
        private void Start()
        {
            CalculateDistanceToGround();
            currentFuel = maxFuel;
        }

        public void HandleStopMovement() {
            if(playerManager.stopMovement) {
                // Clearing the input fields here means HandleJumping and the movement handlers see
                // no input this step; horizontal velocity is zeroed but vertical speed is kept, so
                // the runner still falls.
                _runnerInputManager.movementInput = Vector2.zero;
                _runnerInputManager.mouseInput = Vector2.zero;
                _runnerInputManager.ctrl_input = false;
                _runnerInputManager.space_input = false;
                _runnerInputManager.e_input = false;
                playerRigidbody.velocity = new Vector3(0, playerRigidbody.velocity.y, 0);
            }
        }

        public void HandleAllMovement()
        {
            // During knockback nothing else runs: no ground check, no fall gravity and no input,
            // so the impulse plays out.
            if (pushingPlayerBack)
            {
                HandlePushBack();
            }else
            {
                CalculateDistanceToGround();
                HandleFalling();
                HandleStopMovement();
                // Runs after HandleStopMovement, so a stopped runner gets no thrust, though fuel
                // still refills on the ground.
                HandleJumping();

                if (playerManager.stopMovement) {
                    return;
                }

                HandleMovement();
                HandleRotation();
                HandleWaving();            
            }
        }

        private void HandleMovement()
        {
            // The camera's forward includes pitch, and y is removed after normalizing, so a tilted
            // camera lowers speed: forward (0, −0.6, 0.8) with full input gives (0, 0, 0.8) × 5 =
            // 4.
            moveDirection = CameraObject.forward * _runnerInputManager.verticalInput;
            moveDirection += CameraObject.right * _runnerInputManager.horizontalInput;
            moveDirection.Normalize();
            moveDirection.y = 0;
            moveDirection *= (movementSpeed);

            if(moveDirection != Vector3.zero && playerRigidbody.velocity.x < 0.1f)
                wheelCollider.motorTorque = moveDirection.x * 0.1f;
            
            // Each call adds up to 0.2 × movementSpeed = 1 m/s of velocity, regardless of mass.
            playerRigidbody.AddForce(new Vector3(moveDirection.x,0,moveDirection.z) * 0.2f, ForceMode.VelocityChange);

            // Drag, then a clamp: a horizontal speed of 6 m/s becomes 6 × 0.87 = 5.22 and is then
            // clamped to movementSpeed 5, while vertical speed is left as it is.
            playerRigidbody.velocity = Vector3.Scale(playerRigidbody.velocity,new Vector3(drag,1,drag));
            Vector3 clampedVelocity = Vector3.ClampMagnitude(new Vector3(playerRigidbody.velocity.x, 0, playerRigidbody.velocity.z), movementSpeed);
            playerRigidbody.velocity = new Vector3(clampedVelocity.x, playerRigidbody.velocity.y, clampedVelocity.z);
            currentVelocityX = playerRigidbody.velocity.x;
            currentVelocityY = playerRigidbody.velocity.y;
            currentVelocityZ = playerRigidbody.velocity.z;
            wheelCollider.GetWorldPose(out var position, out var rotation);
            wheelConstruct.position = position;
            wheel.rotation = rotation;
        }

        private void HandleRotation()
        {
            if (_runnerInputManager.movementInput != Vector2.zero) {
                // Yaw comes from the input direction plus the camera's yaw: input (1, 0) gives
                // atan2(1, 0) = 90°, so with the camera at 30° the runner turns toward 120°.
                float desiredYaw =Mathf.Atan2(_runnerInputManager.horizontalInput, _runnerInputManager.verticalInput) * Mathf.Rad2Deg + CameraObject.eulerAngles.y;
                Quaternion desiredRotation = Quaternion.Euler(0, desiredYaw, 0);
                // Slerp moves rotationSpeed × deltaTime of the way each call, 15 × 0.02 = 0.3;
                // values above 1 are clamped, so the turn then snaps.
                Quaternion newRotation = Quaternion.Slerp(transform.rotation, desiredRotation, rotationSpeed * Time.deltaTime);
                transform.rotation = newRotation;
            }
        }

        private void HandleFalling()
        {
            isGrounded = wheelCollider.isGrounded || distanceToGround < 0.6f;

            if (isGrounded)
            {
                isJumping = false;
                inAirTimer = 0;
            }
            else
            {
                inAirTimer+= Time.deltaTime;
            }

            // Extra gravity applies only while descending, so rising thrust isn't weakened.
            if (playerRigidbody.velocity.y < 0 && !isGrounded)
            {
                playerRigidbody.velocity += Vector3.up * (Physics.gravity.y * (fallMultiplier - 1) * Time.deltaTime);
                if (_jumpFace)
                {
                    _faces.ActiveFace = Faces.FaceType.Neutral;
                    _jumpFace = false;
                }

                // The Animator jump flag ends once descent starts, while isJumping itself stays
                // set until landing.
                animatorManager.animator.SetBool("isJumping", false);
            }
        }

        private void CalculateDistanceToGround()
        {
            int layerMask = 8;
            // Inverting 8, which has only bit 3 set, gives a mask that hits every layer except
            // layer 3.
            layerMask = ~layerMask;
        
            if (Physics.Raycast(new Ray(raycaster.position, -Vector3.up), out var hit, Mathf.Infinity, layerMask)) {
                groundedRaycastAngle = Mathf.Abs(Vector3.Angle(Vector3.up, hit.normal));
                distanceToGround = hit.distance;
            }
        }

        public void HandleJumping()
        {
            // Thrust follows the runner's own up axis. The last burn can overdraw: with 0.01 left,
            // a 0.02 s step leaves −0.01, which blocks thrust until the tank refills.
            if (_runnerInputManager.space_input && currentFuel > 0)
            {
                currentFuel -= Time.fixedDeltaTime;
                playerRigidbody.AddForce(playerRigidbody.transform.up * thrustForce, ForceMode.Impulse);

                if (!isJumping && !playerManager.stopMovement) {
                    isJumping = true;
                    animatorManager.animator.SetBool("isJumping", true);
                }
                if(!_jumpFace)
                {
                    _faces.ActiveFace = Faces.FaceType.Neutral;
                    _jumpFace = true;
                }
            }
            else if (isGrounded && currentFuel < maxFuel)
            {
                currentFuel += Time.fixedDeltaTime * reloadSpeed;
            }
        }

        public void HandleWaving()
        {
            // Jumping overrides waving, and the face flags change the face only on transitions,
            // not on every call.
            if (!isJumping && isWaving)
            {
                animatorManager.animator.SetBool("isWaving", true);
                if(!_waveFace)
                {
                    _faces.ActiveFace = Faces.FaceType.Happy;
                    _waveFace = true;
                }
            }
            else
            {
                animatorManager.animator.SetBool("isWaving", false);
                if(_waveFace)
                {
                    _faces.ActiveFace = Faces.FaceType.Neutral;
                    _waveFace = false;
                }
            }
        }

        /// <summary>
        /// The elapsed time isn't reset here, so a new knockback during an active one keeps
        /// counting and only takes the new duration: 0.4 s in, a new 1 s duration ends 0.6 s later.
        /// </summary>
        public void StartPushBack(Vector3 direction,float power,float pushBackDuration)
        {
            this.pushBackDuration = pushBackDuration;
            playerRigidbody.AddForce(direction * power, ForceMode.Impulse);
            _faces.ActiveFace = Faces.FaceType.Ohno;
            pushingPlayerBack = true;
        }

        private void HandlePushBack()
        {
            currentPushBackDuration += Time.fixedDeltaTime;
            if(currentPushBackDuration >= pushBackDuration)
            {
                pushingPlayerBack = false;
                _faces.ActiveFace = Faces.FaceType.Neutral;
                currentPushBackDuration = 0;
            }
        }
    }
}
