using Cinemachine;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Deathrun
{
    /// <summary>
    /// The builder's camera in the level. It moves along the course (world z from trackStart to
    /// trackEnd) while the builder holds the scroll input, and reports where it is as 0..1; the
    /// copy that scrolls owns the scene view and streams that place to the others' maps.
    /// </summary>
    public class BuilderCamController : MonoBehaviour, IPunObservable
    {
        public CinemachineVirtualCamera builderCam;
        public float trackStart = 0f;
        public float trackEnd = 100f;
        public float scrollSpeed = 20f;
        public float currentTrackPos;

        private float _scrollDirection;
        private PlayerControls _playerControls;

        private void Awake()
        {
            // Registered in Awake: the players set this camera's priority when the level has
            // loaded, before any Start.
            GameManager.Instance.builderCam = gameObject;
            currentTrackPos = Mathf.InverseLerp(trackStart, trackEnd, transform.position.z);
        }

        private void Start()
        {
            _playerControls = GameManager.Instance.InputManager.PlayerControls;
            _playerControls.BuilderControl.Scroll.performed += OnScroll;
            _playerControls.BuilderControl.Scroll.canceled += OnScrollReleased;
        }

        private void OnDestroy()
        {
            if (_playerControls == null)
                return;
            _playerControls.BuilderControl.Scroll.performed -= OnScroll;
            _playerControls.BuilderControl.Scroll.canceled -= OnScrollReleased;
        }

        private void OnScroll(InputAction.CallbackContext context)
        {
            // The builder's map is enabled for everyone in the level, so only a builder scrolls,
            // and not while the pause menu blocks world interaction.
            if (!GameManager.Instance.activePlayer || !GameManager.Instance.activePlayer.IsBuilder
                || !GameManager.Instance.InputManager.canInteractWithWorld)
                return;
            var view = GetComponent<PhotonView>();
            if (!view.IsMine)
                view.TransferOwnership(PhotonNetwork.LocalPlayer);
            SetScrollDirection(context.ReadValue<float>());
        }

        private void OnScrollReleased(InputAction.CallbackContext context)
        {
            SetScrollDirection(0);
        }

        public void SetScrollDirection(float direction)
        {
            _scrollDirection = direction;
        }

        private void Update()
        {
            if (_scrollDirection == 0)
                return;

            var position = transform.position;
            position.z = Mathf.Clamp(position.z + _scrollDirection * scrollSpeed * Time.deltaTime, trackStart, trackEnd);
            transform.position = position;
            currentTrackPos = Mathf.InverseLerp(trackStart, trackEnd, position.z);
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
                stream.SendNext(currentTrackPos);
            else
                currentTrackPos = (float) stream.ReceiveNext();
        }
    }
}
