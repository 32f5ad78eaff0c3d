/// <summary>
/// An obstacle that takes damage when a block next to it is matched.
/// </summary>
public interface IAroundMatchingObstacle
{
	void OnDamage(Block block);
}
