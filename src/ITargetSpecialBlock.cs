/// <summary>
/// An obstacle that is hit directly by a special block.
/// </summary>
public interface ITargetSpecialBlock
{
	void OnDamage(Block block);
}
