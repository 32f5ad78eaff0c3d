/// <summary>
/// Called by GameManager every frame.
/// </summary>
public interface IUpdateController
{
	void OnUpdate();
}
