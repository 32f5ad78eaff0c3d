/*
 * Keeps the running level score as a reactive value and copies every new total to
 * HomeStoryGlobalDataStorage.lastLevelLevelScore.
 */
using UnityEngine;
using UniRx;

public class ScoreManager : Singleton<ScoreManager>
{
	public ReactiveProperty<int> totalScore = new ReactiveProperty<int>(0);

	public void AddScore(int score)
	{
		totalScore.Value += score;
        HomeStoryGlobalDataStorage.Instance.lastLevelLevelScore = totalScore.Value;
	}

	public void LevelFinish()
	{
		totalScore.Dispose();
	}

	void OnDestroy()
	{
		totalScore.Dispose();
	}


}
