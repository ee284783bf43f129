/*
 * Pad that tracks one player standing in its trigger, reports entry and exit through
 * onPlayerReady, switches its status lamp, and plays a teleport effect once allReady is set from
 * outside.
 */
using System;
using Deathrun.Data;
using UnityEngine;
using UnityEngine.Events;

namespace Deathrun.Network {
public class Teleporter : MonoBehaviour
{
    
    public MeshRenderer statusLamp;
    public Material offMat;
    public Material onMat;
    public LightErrorGlitch lightErrorGlitch;

    public UnityEvent<bool, GameObject, Teleporter> onPlayerReady;

    public PlayerType willBeType;

    public AudioSource teleport;

    public Renderer teleportMat;
    
    public bool allReady;
    private float startValue = 60f;

    private Collider _playerInTeleporter;

    private void Awake()
    {
        // Replaces any event assigned in the Inspector, so listeners must be added from code after
        // Awake.
        onPlayerReady = new UnityEvent<bool, GameObject, Teleporter>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the first Player-tagged collider is tracked; others are ignored until it leaves.
        if (!_playerInTeleporter && other.CompareTag("Player"))
        {
            _playerInTeleporter = other;
            onPlayerReady.Invoke(true, other.gameObject, this);
            statusLamp.material = onMat;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (_playerInTeleporter && other.Equals(_playerInTeleporter))
        {
            _playerInTeleporter = null;
            onPlayerReady.Invoke(false, other.gameObject, this);
            statusLamp.material = offMat;
        }
        
    }

    void Start()
    {
        allReady = false;
        teleportMat.enabled = false;
        // Overrides the 60 from the field initializer, so the effect always starts from 5.
        startValue = 5f;
        teleportMat.material.SetVector("_rimPower", new Vector4(0,startValue,0,0));
    }

    void Update()
    {
        // The y value of _rimPower drops by 0.01 each frame, so from 5 it reaches zero after about
        // 500 frames and then stops changing.
        if (allReady && startValue > 0)
        {
            if (!teleportMat.enabled)
            {
                teleportMat.enabled = true;
            }
            startValue -= 0.01f;
            Teleport(startValue);
        }
    }

    public void Teleport(float newValue)
    {
        teleportMat.material.SetVector("_rimPower", new Vector4(0,newValue,0,0));
    }
}
} 
