/*
 * Drives movement audio from animator parameters. A jump sound fades in when isJumping turns on,
 * and fades out then stops when it turns off. Meanwhile the base movement loop's pitch eases
 * toward a target: 1.7 during a jump, otherwise the Vertical parameter mapped from 0–1 onto 1–1.3.
 */
using DG.Tweening;
using UnityEngine;

namespace Deathrun
{
    public class RigidbodySound : MonoBehaviour
    {
        private Rigidbody _rigidbody;
        private Animator _animator;
        public AudioSource movementBase;
        public AudioSource movementMove;
        public AudioSource jump;
        public float jumpVolume = .7f;
        
        // Settings
        private bool _jumpPlaying;
        private bool _runPlaying;
        private float currentPitch = 1f;
        private float targetPitch = 1f;
        void Start()
        {
            _rigidbody = gameObject.GetComponent<Rigidbody>();
            _animator = GetComponent<Animator>();
        }
    
        void Update()
        {
            var roundedX = Mathf.Round(_rigidbody.velocity.x);
            var roundedY = Mathf.Round(_rigidbody.velocity.y);
            var roundedZ = Mathf.Round(_rigidbody.velocity.z);
        
            var isJumping = _animator.GetBool("isJumping");
            var verticalInput = _animator.GetFloat("Vertical");
        
            if (isJumping)
            {
                if (!_jumpPlaying)
                {
                    jump.Play();
                    targetPitch = 1.7f;
                    jump.DOFade(jumpVolume, 0.5f);
                    _jumpPlaying = true;
                }
            }
            else
            {
                if (_jumpPlaying)
                {
                    _jumpPlaying = false;
                    targetPitch = 1f;
                    jump.DOFade(0, 0.5f).OnComplete(() =>
                    {
                        jump.Stop();
                    });
                }
            }

            var runningPitch = map(verticalInput, 0, 1, 1f, 1.3f);

            // 1.7 marks a jump in progress: while it is set the running pitch must not overwrite
            // it, and only the landing branch resets it to 1.
            if (targetPitch != 1.7f) 
            {
                targetPitch = runningPitch;
            }

            var diff = targetPitch - currentPitch;
            // Closes a fraction of the remaining gap each frame; from 1 toward 1.3 at 60 fps, the
            // first frame gains 0.3 × (1/60) × 4 = 0.02.
            currentPitch += diff * Time.deltaTime * 4;
            movementBase.pitch = currentPitch;
        }
        
        private float map(float s, float a1, float a2, float b1, float b2)
        {
            return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
        }
    }
}
