/*
 * Drives the in-level tutorial steps for the loaded level. Check keeps only the tutorial entries
 * whose level matches both the player's current level and the loaded level and whose location is
 * UPPER. It sorts them by order and puts them in a queue. Each CheckNextTutorial call shows the
 * next step through the view. Once the queue is empty, it closes the view and dispatches COMPLETE.
 * A funnel event string is sent through INITIAL_LAUNCH_FUNNEL_M when a step advances and when the
 * last step ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace  Ingame
{
    /// <summary>
    /// Tutorial view component
    /// </summary>
	public class TutorialManager : Singleton<TutorialManager> {
        /// <summary>
        /// Keys are player game levels, not step orders. SendTutorialAppEventForNewUser looks this
        /// up with the current level, so any level that reaches that call must have an entry here,
        /// or the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, string> _appEventValues = new Dictionary<int, string>
        {
            { 1, "2match" },
            { 2, "5match" },
            { 3, "7match" },
            { 4, "10match" },
            { 5, "Rocket and UFO" },
            { 6, "Beachball 1" },
            { 10, "Bringdown" },
            { 13, "Ingame Item_PunchGun" },
            { 15, "Ingame Item_CrossDart" },
            { 16, "Popcorn" },
            { 17, "Popcorn" },
            { 18, "Ingame Item_NetGun" },
            { 20, "Ingame Item_Dice" },
            { 21, "Bubble" },
            { 26, "WoodenBlock" },
            { 31, "JackIntheBox" },
            { 46, "ColorBalloon" },
        };
        [SerializeField]
        UITutorial tutorialView;

        /// <summary>
        /// Null until Check runs, so CheckNextTutorial must not be called before Check.
        /// </summary>
        Queue<TutorialInfo_Json> _tutorialQueue;

        public TutorialInfo_Json currentTutorial;

        /// <summary>
        /// True once a step from the current queue has been shown, so the empty-queue branch sends
        /// the final event only when some step was actually shown.
        /// </summary>
        public bool IsTutorial = false;

        private void Awake()
        {
        }

        public void Check()
        {
            CheckHasTutorial();
        }
        /// <summary>
        /// 튜토리얼이 있는지 체크
        /// </summary>
        private void CheckHasTutorial()
        {
            int myLevel = NetworkManager.Instance.userInfo.game_level;
            List<TutorialInfo_Json> tList = NetworkManager.Instance.tutorialList;
            int loadLevel = IngameDataStorage.Instance.loadedLevelData.gid;

            // Because myLevel must also equal gid, replaying an earlier level gives an empty
            // queue, and CheckNextTutorial then completes at once and dispatches COMPLETE without
            // showing anything.
            Queue<TutorialInfo_Json> tmpList = CollectionUtil.ListToQueue<TutorialInfo_Json>(
                tList
                .Where(t => myLevel == t.gid && t.gid == loadLevel && t.location == TUTORIAL_LOCATION.UPPER) //현재 레벨과 튜토리얼의 레벨이 일치하고, location이 top인것
                .OrderBy(t => t.order)
                .ToList()
            );
            _tutorialQueue = tmpList;
            CheckNextTutorial();
        }

        private void ShowTutorial()
        {
            TutorialInfo_Json t = _tutorialQueue.Dequeue();
            tutorialView.Show(t);
            currentTutorial = t;
        }

        public void CheckNextTutorial()
        {
            if (_tutorialQueue.Count > 0)
            {
                IsTutorial = true;
                ShowTutorial();

                // Reports the step before the one just shown: showing order 3 sends 2, while
                // showing order 1 sends nothing because 0 fails the check.
                int order = currentTutorial.order - 1;
                
                if(order > 0) {
                    SendTutorialAppEventForNewUser(order);
                }

            }
            else
            {                
                // currentTutorial still holds the last shown step, so its own order is sent as the
                // final finished step.
                if(IsTutorial) {
                    SendTutorialAppEventForNewUser(currentTutorial.order);
                }
                IsTutorial = false;
                CompleteTutorial();
            }
        }

        private void SendTutorialAppEventForNewUser(int order)
        {
            var gameLevel = NetworkManager.Instance.userInfo.game_level;
            // Ingmae Tutorial FB Event Send
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(gameLevel);
            sb.Append(" ");
            sb.Append("Level");
            sb.Append(" ");
            // Example: game level 3 with order 2 builds "3 Level 7match 2".
            sb.Append(_appEventValues[gameLevel]);
            sb.Append(" ");
            sb.Append(order);
            FacebookManager.Instance.INITIAL_LAUNCH_FUNNEL_M(sb.ToString());
        }        

        private void CompleteTutorial()
        {
            tutorialView.CompleteOneStopTutorial();
            tutorialView.FinishTutorial();
            tutorialView.gameObject.SetActive(false);
            DispatchEvent(EventDispatcher.COMPLETE);
        }
	}
}
