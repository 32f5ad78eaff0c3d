/*
 * Pops a bubble cover when it is damaged or a special-block effect finishes. It detaches the cover
 * from its slot, counts the goal and score, then plays a pop animation; when the animation ends,
 * the block goes back to the factory pool.
 */
using UnityEngine;
using UniRx;

public class BlockBubble : BlockObstacle
{
	[SerializeField]
	Effector bubbleEffector;

	public BlockBubble()
	{

	}

    public override void ShowFromPool()
    {
		// Hides the pop effector, which is left active by a previous pop, before the block is
		// reused.
		bubbleEffector.gameObject.SetActive(false);
        base.ShowFromPool();
    }

	public override void OnDamageBy(string code)
	{
		// An unconnected bubble ignores damage. The code argument is not otherwise used.
		if(_connectedSlot == null){
			return;
		}

		ChangeState(BLOCK_STATE.ON_DAMAGE);
		_connectedSlot.disConnectBlockCover(); 
		Singleton<IngameDataStorage>.Instance.CollectGoal(this.code, true);
		Singleton<ScoreManager>.Instance.AddScore(GameDefine.COLLECT_BUBBLE);
		PlayPopEffect();
	}

	void PlayPopEffect()
	{
		HideIcon();

		bubbleEffector.gameObject.SetActive(true);
		GameObjectUtil.SetParentWithZeroPos(bubbleEffector.transform, transform);

		bubbleEffector.AddOnCompleteListener(()=>{
			bubbleEffector.RemoveListener();
			Singleton<BlockFactory>.Instance.ReturnBlock(this);
		});

		bubbleEffector.Play("BubblePop", true, 0);

		AudioManager.PlayEffect(SoundCommon.BUBBLE_POP);
	}

	public override void OnCompleteSpecialBlocksEffect()
	{
		OnDamageBy(string.Empty);
	}

    public override void OnReturnToPool()
    {
        base.OnReturnToPool();

		ChangeLayer("Block", 1);
    }
}
