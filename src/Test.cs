/*
 * Debug handlers that place a special block on a fixed slot or leave the scene. Each Create method
 * destroys the slot's current block and connects a block from BlockFactory. It then parents the
 * block under the slot and zeroes its local position so it sits at the slot centre.
 */
using UnityEngine;
using UnityEngine.UI;

public class Test : MonoBehaviour {

    [SerializeField] private InputField inputLevel;

    private MapDataManager _mapDataManager;

    private BlockFactory _blockfactory;

    void Start () {
        _mapDataManager = MapDataManager.Instance;
        _blockfactory = BlockFactory.Instance;
    }

    public void CreateUFO()
    {
        Block blk = _blockfactory.GetBlock("u2");
        // getTileSlot returns null for an unregistered position, so these fixed coordinates need a
        // loaded board that contains them.
        var slot = _mapDataManager.getTileSlot(5,5);
        slot.DestroyBlock();
        slot.connectBlock(blk);
        blk.transform.SetParent(slot.transform);
        blk.transform.localPosition = Vector2.zero;
    }


    public void CreateRocket()
    {
        Block blk = _blockfactory.GetBlock(GameDefine.ROCKET);
        var slot = _mapDataManager.getTileSlot(4 , 5);
        slot.DestroyBlock();
        slot.connectBlock(blk);
        blk.transform.SetParent(slot.transform);
        blk.transform.localPosition = Vector2.zero;
    }


    public void CreateTNT()
    {
        Block blk = _blockfactory.GetBlock(GameDefine.TNT);
        var slot = _mapDataManager.getTileSlot(4, 6);
        slot.DestroyBlock();
        slot.connectBlock(blk);
        blk.transform.SetParent(slot.transform);
        blk.transform.localPosition = Vector2.zero;
    }


    public void LevelStart()
    {
        CustomSceneManager.ChangeScene("Lobby", "Loading");
     }

    private void LoadLevelComplete()
    {
        GameManager.Instance.levelStart();
    }


    

}
