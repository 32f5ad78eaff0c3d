/// <summary>
/// An in-game controller registered through GameManager.refControllers.
/// </summary>
public interface IController
{
	void Init();
	void LevelStart();
	void LevelFinish();
}
