/*
 * Binds this object's Cinemachine virtual camera to the active player's PlayerManager transform.
 * It polls each frame until the game manager exists, then removes this component so binding
 * happens once.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;

namespace Deathrun
{
    public class CamSelector : MonoBehaviour
    {

        private Transform _target;
        private void Update()
        {
            if (!_target && GameManager.Instance)
            {
                _target = GameManager.Instance.activePlayer.GetComponentInChildren<PlayerManager>().transform;
                CinemachineVirtualCamera cam = GetComponent<CinemachineVirtualCamera>();
                cam.Follow = _target;
                cam.LookAt = _target;
                
                Destroy(this);
            }
        }
    }
}
