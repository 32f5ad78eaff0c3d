/*
 * Base class for hard items applied to a tile: subclasses override Use and Cancel, call
 * CheckUseEnable to test the target, and finish with UseFail or UseSuccess, which dispatch
 * ITEM_USE_FAIL or ITEM_USE_SUCCESS to listeners.
 */
using UnityEngine;

public abstract class HardItemController : EventDispatcherGeneric<object>
{
    public static string ITEM_USE_FAIL = "item_use_fail";
    public static string ITEM_USE_SUCCESS = "item_use_success";

    [SerializeField]
    public int iid;
    [SerializeField]
    public Effector effector;

    protected TileSlot _selectedSlot;
    public virtual void Use(TileSlot slot)
    {
        
    }

    public virtual void Cancel()
    {

    }

    /// <summary>
    /// Usable only when the slot holds a block whose spec lists this item's iid in
    /// AttackEnableHardItemList; an empty slot gives false.
    /// </summary>
    protected bool CheckUseEnable(TileSlot slot)
    {
        Block block = slot.getBlock();
        if (block != null)
        {
            BlockSpec spec = block.GetSpecData();
            int[] itemNumbers = spec.AttackEnableHardItemList;
            int index = System.Array.IndexOf(itemNumbers, this.iid);
            if (index > -1)
            {
                return true;
            }
        }
        return false;
    }

    public void UseFail()
    {
        this.DispatchEvent(ITEM_USE_FAIL, null);
    }

    /// <summary>
    /// Both success overloads destroy the item's GameObject after dispatching; the string overload
    /// sends false as the payload instead of null.
    /// </summary>
    public virtual void UseSuccess()
    {
        this.DispatchEvent(ITEM_USE_SUCCESS, null);
        Destroy(this.gameObject);
    }

    public virtual void UseSuccess(string type)
    {
        this.DispatchEvent(ITEM_USE_SUCCESS, false);
        Destroy(this.gameObject);
    }

}
