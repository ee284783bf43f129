/*
 * Holds the builder and runner scores and keeps them identical across clients. Winning states bump
 * one side's points, but only on the master client. Its setter sends both totals by RPC to all
 * clients, and each client, the master included, stores them and raises onPointsUpdated.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

namespace Deathrun.Game
{
    public class RoomData : MonoBehaviour
    {
        public UnityEvent<int, int> onPointsUpdated = new UnityEvent<int, int>();

        private int _pointsBuilder;
        private int _pointsRunner;
    
        public int PointsBuilder
        {
            get => _pointsBuilder;
            // The setter never writes the field itself; the value only lands when the RPC arrives
            // back, and calls on a non-master client do nothing.
            set
            {
                if (PhotonNetwork.IsMasterClient)
                    UpdatePointsInRoom(value, _pointsRunner);
            }
        }

        public int PointsRunner
        {
            get => _pointsRunner;
            set
            {
                if (PhotonNetwork.IsMasterClient)
                    UpdatePointsInRoom(_pointsBuilder, value);
            }
        }

        private void UpdatePointsInRoom(int pointsBuilder, int pointsRunner)
        {
            GetComponent<PhotonView>().RPC("NetworkUpdatePoints", RpcTarget.All, pointsBuilder, pointsRunner);
        }
    
        [PunRPC]
        private void NetworkUpdatePoints(int pointsBuilder, int pointsRunner)
        {
            _pointsBuilder = pointsBuilder;
            _pointsRunner = pointsRunner;
            // Fires on every client with the new totals, so listeners need not care which client
            // is master.
            onPointsUpdated.Invoke(pointsBuilder, pointsRunner);
        }
    
        private void Start()
        {
            GameManager.Instance.onStateChanged.AddListener(OnStateChanged);
            PhotonNetwork.AddCallbackTarget(this);
        }

        private void OnStateChanged(GameState oldState, GameState newState)
        {
            switch (newState)
            {
                case GameState.BuilderWon:
                    // Reads the current total and writes it plus one, e.g. builder 2 and runner 1
                    // sends (3, 1) to everyone.
                    PointsBuilder++;
                    break;
                case GameState.RunnerWon:
                    PointsRunner++;
                    break;
            }
        }
        
        private void OnDestroy()
        {
            onPointsUpdated.RemoveAllListeners();
            GameManager.Instance.onStateChanged.RemoveListener(OnStateChanged);
        }
    }
}
