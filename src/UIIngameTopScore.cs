/*
 * Shows the running score on a slider and text, and the trophy earned from the level's three star
 * thresholds. LevelStart reads the thresholds, sizes the slider, replaces any earlier score
 * subscription and places the medal markers. Each new totalScore value then updates the text,
 * slider and trophy. The trophy setter also copies the value into
 * HomeStoryGlobalDataStorage.lastLevelTrophy.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class UIIngameTopScore : MonoBehaviour {
	[SerializeField] Slider scoreSlider;
	[SerializeField] Text txtScore;
	[SerializeField] GameObject[] medalIcons;
	[SerializeField] GameObject[] TrophyIcons;

	int _score1;
	int _score2;
	int _score3;

	int _currentScore;

	IngameDataStorage _ids;

	int _currentTrophy;

	IDisposable _scoreSubscription;

	public void LevelStart()
	{

		_ids = Singleton<IngameDataStorage>.Instance;

		_score1 = _ids.loadedLevelData.star_point_1;
		_score2 = _ids.loadedLevelData.star_point_2;
		_score3 = _ids.loadedLevelData.star_point_3;

		scoreSlider.minValue = 0f;
		// The 1.2 factor leaves headroom past the third star: a star_point_3 of 1000 gives a
		// maximum of 1200.
		scoreSlider.maxValue = _score3 * 1.2f;

		if (_scoreSubscription != null)
		{
			_scoreSubscription.Dispose();
		}
		_scoreSubscription = Singleton<ScoreManager>.Instance.totalScore.Subscribe(score => {

			UpdateDisplay(score);
		}).AddTo(this);

		ReplaceMedalIcons();
		UpdateTrophy();
	}

	void ReplaceMedalIcons()
	{
		float width;
		Rect _uiRect = scoreSlider.GetComponent<RectTransform>().rect;
		width = _uiRect.width;

		float max = scoreSlider.maxValue;
		// Markers sit at the threshold's share of the slider width: with width 600, max 1200 and
		// star_point_1 300, x is 150.
		float t1 = _score1 / max;
		float t2 = _score2 / max;
		float t3 = _score3 / max;

		Vector2 pos = medalIcons[0].GetComponent<RectTransform>().anchoredPosition;

		pos.x = width * t1;
		medalIcons[0].GetComponent<RectTransform>().anchoredPosition = pos;

		pos.x = width * t2;
		medalIcons[1].GetComponent<RectTransform>().anchoredPosition = pos;

		pos.x = width * t3;
		medalIcons[2].GetComponent<RectTransform>().anchoredPosition = pos;
	}
	void UpdateDisplay(int score)
	{
		_currentScore = score;
		txtScore.text = RalvizoUtil.StringUtil.FormatNumber(score);
		scoreSlider.value = score;
		UpdateTrophy();
	}

	void UpdateTrophy()
	{
		for (int i = 0; i < TrophyIcons.Length; i++)
		{
			GameObject obj = TrophyIcons[i];
			obj.SetActive(false);
		}

		// Only the highest reached trophy stays shown, and below star_point_1 the value is 0.
		if(_currentScore >= _score3)
		{
			TrophyIcons[2].SetActive(true);
			CurrentTrophy = 3;
		}
		else if(_currentScore >= _score2)
		{
			TrophyIcons[1].SetActive(true);
			CurrentTrophy = 2;
		}
		else if(_currentScore >= _score1)
		{
			TrophyIcons[0].SetActive(true);
			CurrentTrophy = 1;
		}
		else
		{
			CurrentTrophy = 0;
		}
	}

	public int CurrentTrophy
	{
		get{return _currentTrophy;}
		set{
			_currentTrophy = value;
			Singleton<HomeStoryGlobalDataStorage>.Instance.lastLevelTrophy = value;
		}
	}

}
