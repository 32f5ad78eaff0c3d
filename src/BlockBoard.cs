/*
 * Pins the board at a fixed local position on Awake, passes that position to the shaker, and
 * reparents tile slots under itself.
 */
using UnityEngine;

public class BlockBoard : Singleton<BlockBoard>
{
    [SerializeField] public BoardShaker boardShaker;

    // Use this for initialization
    void Awake()
    {
        this.transform.localPosition = new Vector2(-3.072f, -4.018f);
        boardShaker.InitPos(this.transform.localPosition);
    }

    public void addTile(TileSlot tile)
    {
        tile.transform.SetParent(this.transform);
    }
}
