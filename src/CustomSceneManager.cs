using UnityEngine.SceneManagement;

/// <summary>
/// 씬 전환. 떠나는 씬 이름을 남겨서 로딩 씬이 어디서 왔는지 알 수 있게 한다.
/// </summary>
public static class CustomSceneManager
{
	public static string lastSceneName = string.Empty;

	/// <summary>loadingSceneName 이 있으면 그 씬을 거쳐 간다</summary>
	public static void ChangeScene(string sceneName, string loadingSceneName = null)
	{
		lastSceneName = SceneManager.GetActiveScene().name;
		SceneManager.LoadScene(string.IsNullOrEmpty(loadingSceneName) ? sceneName : loadingSceneName);
	}
}
