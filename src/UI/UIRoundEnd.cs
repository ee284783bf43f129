/*
 * Shows round results and the final game result from points broadcasts. roomData.onPointsUpdated
 * is compared with local counters: a higher builder score starts ItemDestroyed and a higher runner
 * score starts ItemSaved. Each one freezes input, then after a second fades in the round panel,
 * raises the matching counter and rolls the old number up while the new one slides in. When the
 * roll ends, ResetAfterAnimation opens the game-end panel if a side has reached neededToWin.
 * Otherwise, after three seconds it restores input, changes state to RoundEnd and fades the round
 * panel out.
 */
using System.Collections;
using DG.Tweening;
using Deathrun.Data;
using Deathrun.Game;
using Deathrun.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Deathrun.UI
{
    public class UIRoundEnd : MonoBehaviour
    {
        [Header("RoundEnd")] public GameObject roundEnd;
        public GameObject runnerNumberTop;
        public GameObject runnerNumberBottom;
        public GameObject builderNumberTop;
        public GameObject builderNumberBottom;
        public TMP_Text itemMessage;
        public int neededToWin=3;

        [Header("GameEnd")] public GameObject gameEnd;
        public GameObject runnerWin;
        public GameObject runnerWinImage;
        public GameObject builderWin;
        public GameObject builderWinImage;
        public TMP_Text finalScore;

        [Header("Sounds")] public AudioSource roundEndFadeIn;
        public AudioSource roundEndFadeOut;
        public AudioSource pointAdded;
        public AudioSource gameEndFanfare;

        /// <summary>
        /// Local tallies are raised only inside the delay coroutines, one second after the points
        /// event, so they lag the room's points until then.
        /// </summary>
        private int _runnerCounter;
        private int _builderCounter;
        
        public RoomData roomData;

        // Start is called before the first frame update
        void Start()
        {
            _runnerCounter = 0;
            _builderCounter = 0;
            gameEnd.SetActive(false);
            roundEnd.SetActive(false);
            
            // If both scores rose in one event, both sequences start.
            roomData.onPointsUpdated.AddListener((pointsBuilder, pointsRunner) =>
            {
                if(pointsBuilder > _builderCounter)
                    ItemDestroyed();

                if(pointsRunner > _runnerCounter)
                    ItemSaved();
            });
        }

        public void ItemSaved()
        {
            StopMovement();
            StartCoroutine(DelayItemSaved());
        }

        public void ItemDestroyed()
        {
            StopMovement();
            StartCoroutine(DelayItemDestroyed());
        }

        void StopMovement()
        {
            GameManager.Instance.InputManager.canBuild = false;
            // The type is read before input is set to Nothing so the right movement is halted:
            // runners stop moving, builders get a camera scroll of 0.
            PlayerType type = GameManager.Instance.InputManager.CurrentType;
            GameManager.Instance.InputManager.SetPlayerInputType(PlayerType.Nothing);

            if (type == PlayerType.Runner)
            {
                GameManager.Instance.activePlayer.GetComponentInChildren<PlayerManager>().stopMovement = true;
            }
            else if (type == PlayerType.Builder)
            {
                GameManager.Instance.builderCam.GetComponent<BuilderCamController>().SetScrollDirection(0);
            }
        }

        void ResumeMovement()
        {
            GameManager.Instance.InputManager.SetPlayerInputType(GameManager.Instance.InputManager.CurrentType);

            if (GameManager.Instance.InputManager.CurrentType == PlayerType.Runner)
            {
                GameManager.Instance.activePlayer.GetComponentInChildren<PlayerManager>().stopMovement = false;
            }
        }

        IEnumerator DelayItemSaved()
        {
            yield return new WaitForSeconds(1);

            // Alpha is zeroed before activation so the panel appears through the fade instead of
            // popping in.
            roundEnd.GetComponent<CanvasGroup>().alpha = 0;
            roundEnd.SetActive(true);

            itemMessage.text = "GESICHERT";

            // Animate text
            runnerNumberTop.GetComponent<TMP_Text>().text = _runnerCounter.ToString();
            // The top row keeps the old score and the bottom row gets the new one, e.g. 1 and 2,
            // before the roll swaps them.
            _runnerCounter++;
            runnerNumberBottom.GetComponent<TMP_Text>().text = _runnerCounter.ToString();
            roundEndFadeIn.Play();


            roundEnd.GetComponent<CanvasGroup>().DOFade(1, 0.5f).OnComplete(() =>
            {
                StartCoroutine(AnimateChange(runnerNumberTop.GetComponent<RectTransform>(),
                    runnerNumberBottom.GetComponent<RectTransform>()));
            });
        }

        IEnumerator DelayItemDestroyed()
        {
            yield return new WaitForSeconds(1);

            roundEnd.GetComponent<CanvasGroup>().alpha = 0;
            roundEnd.SetActive(true);

            itemMessage.text = "VERLOREN";

            builderNumberTop.GetComponent<TMP_Text>().text = _builderCounter.ToString();
            _builderCounter++;
            builderNumberBottom.GetComponent<TMP_Text>().text = _builderCounter.ToString();
            roundEndFadeIn.Play();
            //DOTween
            roundEnd.GetComponent<CanvasGroup>().DOFade(1, 0.5f).OnComplete(() =>
            {
                StartCoroutine(AnimateChange(builderNumberTop.GetComponent<RectTransform>(),
                    builderNumberBottom.GetComponent<RectTransform>()));
            });
        }

        IEnumerator AnimateChange(RectTransform top, RectTransform bottom)
        {
            yield return new WaitForSeconds(0.3f);

            // Both rows are put in their start slots first: top at y 0 and bottom one row lower at
            // -102.02. The tweens then lift top by 102.02 and bring bottom to 0, so the new number
            // takes the top's place.
            top.localPosition = new Vector3(top.localPosition.x, 0, top.localPosition.z);
            bottom.localPosition = new Vector3(bottom.localPosition.x, -102.02f, bottom.localPosition.z);

            pointAdded.Play();
            top.DOLocalMoveY(102.02f, 0.3f).SetEase(Ease.InOutCirc);
            bottom.DOLocalMoveY(0, 0.3f).SetEase(Ease.InOutCirc).OnComplete(() =>
            {
                ResetAfterAnimation(top, bottom);
            });
        }

        void ResetAfterAnimation(RectTransform top, RectTransform bottom)
        {
            // After the roll, the top text takes the new value and both rows snap back. The
            // visible number stays the same, and the layout is ready for the next point.
            top.GetComponent<TMP_Text>().text = bottom.GetComponent<TMP_Text>().text;

            top.localPosition = new Vector3(top.localPosition.x, 0, top.localPosition.z);
            bottom.localPosition = new Vector3(bottom.localPosition.x, -102.02f, bottom.localPosition.z);

            // Exact equality: with neededToWin at 3, a side ends the game on its third point.
            if (_runnerCounter == neededToWin || _builderCounter == neededToWin)
            {
                StartCoroutine(GameEnd());
            }
            else
            {
                StartCoroutine(NewRound());
            }
        }

        IEnumerator GameEnd()
        {
            gameEnd.GetComponent<CanvasGroup>().alpha = 0;

            finalScore.text = _runnerCounter.ToString() + ":" + _builderCounter.ToString();
            // Any game end the runners did not reach is shown as a builder win.
            bool runnerWon = _runnerCounter == neededToWin;
            runnerWin.SetActive(runnerWon);
            builderWin.SetActive(!runnerWon);
            gameEnd.SetActive(true);

            yield return new WaitForSeconds(1);
            roundEndFadeOut.Play();
            gameEndFanfare.Play();


            roundEnd.GetComponent<CanvasGroup>().DOFade(0, 0.3f);
            gameEnd.GetComponent<CanvasGroup>().DOFade(1, 0.3f);

            // Returns the cursor to its normal state while the end screen shows.
            CursorController.Instance.state = CursorController.CursorState.NORMAL;
        }

        IEnumerator NewRound()
        {
            yield return new WaitForSeconds(3);

            ResumeMovement();

            // The state changes only after input is restored and the panel has shown for three
            // seconds.
            GameManager.Instance.ChangeState(GameState.RoundEnd);

            roundEndFadeOut.Play();

            roundEnd.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() => { roundEnd.SetActive(false); });
        }

        public void LeaveRoom()
        {
            GameManager.Instance.NetworkManager.OnButtonLeaveRoom();
        }
    }
}
