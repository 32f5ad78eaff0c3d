using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ToyParty.UI
{
	/// <summary>
	/// The widgets of LevelInfoPopup: title, goals, the three start boosters, buff marks, the play,
	/// challenge and close buttons (reported through OnPlayClicked, OnPlayChallengeClicked and
	/// OnCloseClicked), the booster tutorial and the one-clear hat.
	/// </summary>
	public class UILevelInfo : MonoBehaviour
	{
		public Text txtLevel;
		public Text txtGoalScore;
		public List<UILevelInfoGoal> listGoals = new List<UILevelInfoGoal>();
		public UILevelInfoBooster uiBoosterMove3;
		public UILevelInfoBooster uiBoosterUFO;
		public UILevelInfoBooster uiBoosterTurtle;
		public UILevelInfoAD uiAD;
		public GameObject FXTurtleBuff;
		public GameObject UFOBuff;
		public GameObject TurtleBuff;
		public Text txtUFOBuffTime;
		public Text txtTurtleBuffTime;
		public GameObject CrownLevelPivot;
		public GameObject NormalLevelPivot;
		public GameObject HardLevelPivot;
		public Button btnClose;
		public Button btnPlay;
		public Button btnChallenge;
		public GameObject goPlayButtonFX;
		public GameObject goTutorial;
		public RectTransform trTutorialArrow;
		public Text txtTutorialDesc;
		public GameObject goPivotHat;
		public GameObject[] aryHatFX;

		public Action OnCloseClicked;
		public Action OnPlayClicked;
		public Action OnPlayChallengeClicked;

		public bool IsActiveTutorial { get; private set; }

		private void Awake()
		{
			btnClose.onClick.AddListener(() => { if (OnCloseClicked != null) OnCloseClicked(); });
			btnPlay.onClick.AddListener(() => { if (OnPlayClicked != null) OnPlayClicked(); });
			if (btnChallenge != null)
				btnChallenge.onClick.AddListener(() => { if (OnPlayChallengeClicked != null) OnPlayChallengeClicked(); });
		}

		private static void Show(GameObject go, bool active)
		{
			if (go != null)
				go.SetActive(active);
		}

		public void SetLevelText(string text) { txtLevel.text = text; }
		public void SetUFOBuffTime(string time) { txtUFOBuffTime.text = time; }
		public void SetTurtleBuffTime(string time) { txtTurtleBuffTime.text = time; }
		public void PlayPlayButtonAnim() { Show(goPlayButtonFX, true); }
		public void StopPlayButtonAnim() { Show(goPlayButtonFX, false); }
		public void SetActivePivotHat(bool active) { Show(goPivotHat, active); }

		/// <summary>The challenge (crystal trophy) button shows only when the level may be challenged.</summary>
		public void SetChallengeMode(bool active, bool isHardLevel)
		{
			if (btnChallenge != null)
				btnChallenge.gameObject.SetActive(active);
		}

		/// <summary>Shows the hat of the one-clear booster at its current step instead of the play animation.</summary>
		public void SetOneClearBooster()
		{
			StopPlayButtonAnim();
			SetActivePivotHat(true);
			SetActiveHatFX(GameGlobalData.oneClearInfo.step.Value);
		}

		/// <summary>Shows the hat effect of the given step (1-based); 0 hides them all.</summary>
		public void SetActiveHatFX(int step)
		{
			if (aryHatFX == null)
				return;
			for (int i = 0; i < aryHatFX.Length; i++)
				Show(aryHatFX[i], i == step - 1);
		}

		public void SetActiveTutorial(bool active)
		{
			IsActiveTutorial = active;
			Show(goTutorial, active);
		}

		public void SetTutorialDesc(string desc) { txtTutorialDesc.text = desc; }

		public void SetArrowAnchor(Vector2 anchor) { trTutorialArrow.anchoredPosition = anchor; }
	}
}
