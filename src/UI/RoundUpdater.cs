/*
 * Whenever the room data reports new points, writes the score to the TMP_Text on the same object
 * as runner points, a colon, then builder points.
 */
using TMPro;
using UnityEngine;
using Deathrun.Data;
using Deathrun.Game;

namespace Deathrun.UI
{
    public class RoundUpdater : MonoBehaviour
    {
        public RoomData roomData;

        private void Awake()
        {          
            roomData.onPointsUpdated.AddListener((pointsBuilder, pointsRunner) =>
            {
                GetComponent<TMP_Text>().text = pointsRunner + ":" + pointsBuilder;
            });
        }
    }
}
