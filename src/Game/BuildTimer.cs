/*
 * Runs the build-phase countdown. The master client decrements buildTime and streams it to the
 * other clients through the observable view. Every client watches the synced value: it plays a
 * warning sound in the last three seconds, and at zero it switches to Running and hides the
 * barricade. When a round end leads into build time, the master resets the timer on all clients,
 * and the phase is shorter after a builder win.
 */
using Photon.Pun;
using UnityEngine;

namespace Deathrun.Game
{
    public class BuildTimer : MonoBehaviour, IPunObservable
    {
        public float buildTime = 20f;
        public GameObject barricade;
        private bool _timeUp = false;
        private bool builderWon;
        public AudioSource timerSound;
        private bool _timerPlaying;

        // Start is called before the first frame update
        void Start()
        {
            GameManager.Instance.onStateChanged.AddListener(OnStateChanged);
        }

        void OnStateChanged(GameState oldState, GameState newState)
        {
            if (oldState == GameState.RoundEnd && newState == GameState.BuildTime && PhotonNetwork.IsMasterClient) //round is ready to begin warmup
            {
                GetComponent<PhotonView>().RPC("ResetRound", RpcTarget.All);
            }

            // Records the winner as the state enters RoundEnd, before the RoundEnd to BuildTime
            // step whose ResetRound reads this flag.
            if (oldState == GameState.BuilderWon && newState == GameState.RoundEnd)
                builderWon = true;
            if(oldState == GameState.RunnerWon && newState == GameState.RoundEnd)
                builderWon = false;
        }

        // The manager outlives the level, so the listener goes with this timer.
        private void OnDestroy()
        {
            GameManager.Instance.onStateChanged.RemoveListener(OnStateChanged);
        }

        // Update is called once per frame
        void Update()
        {
            if (PhotonNetwork.IsMasterClient && buildTime > 0)
            {
                buildTime -= Time.deltaTime;
            }

            // _timerPlaying stops the sound restarting every frame, and clearing it at time-up
            // lets the next round play it again.
            if (!_timeUp && buildTime <= 3f && !_timerPlaying)
            {
                timerSound.Play();
                _timerPlaying = true;
            }

            if (!_timeUp && buildTime <= 0)
            {
                GameManager.Instance.ChangeState(GameState.Running);
                barricade.SetActive(false);
                _timeUp = true;
                _timerPlaying = false;
            }
        }

        [PunRPC]
        private void ResetRound()
        {
            // After BuilderWon→RoundEnd this gives 5 seconds; after a runner win it gives 25.
            buildTime = (builderWon ? 5 : 25);
            barricade.SetActive(true);
            _timeUp = false;
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // The side that writes sends its countdown, and every other client overwrites its
            // local value with it.
            if (stream.IsWriting)
            {
                stream.SendNext(buildTime);
            }
            else
            {
                buildTime = (float) stream.ReceiveNext();
            }
        }
    }
}
