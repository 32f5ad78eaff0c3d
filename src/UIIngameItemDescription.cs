/*
 * Shows the icon, localized name and localized description of one in-game item chosen by item id.
 * The constructor maps each of the four item ids to its name and description keys, and SetIID
 * resolves those keys through LocaleManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIIngameItemDescription : MonoBehaviour {
    [SerializeField] private Image txtItemIcon;
    [SerializeField] private Text txtItemName;
    [SerializeField] private Text txtItemDesc;

    [SerializeField] private List<Sprite> icons;

    private Dictionary<int, string> itemNameGlobalKey;
    private Dictionary<int, string> itemDescGlobalKey;

    public UIIngameItemDescription()
	{
		this.icons = new List<Sprite>();

        var names = new Dictionary<int, string>();
        names.Add (Hard.IID_PUNCH, "Ingame_Item_Punch_Gun_Title");
        names.Add (Hard.IID_CROSSBOW, "Ingame_Item_Cross_Dart_Title");
        names.Add (Hard.IID_NETGUN, "Ingame_Item_Net_Gun_Title");
        names.Add (Hard.IID_DICE, "Ingame_Item_Dice_Title");

        itemNameGlobalKey = names;

        var descs = new Dictionary<int, string>();
        descs.Add (Hard.IID_PUNCH, "Ingame_Item_Punch_Gun_Explain");
        descs.Add (Hard.IID_CROSSBOW, "Ingame_Description_Cross_Dart");
        descs.Add (Hard.IID_NETGUN, "Ingame_Description_Net_Gun");
        descs.Add (Hard.IID_DICE, "Ingame_Item_Dice_Explain");

        itemDescGlobalKey = descs;
    }

    public void SetIID(int iid){
        LocaleManager.Instance.SetString(txtItemName, itemNameGlobalKey[iid]);
        LocaleManager.Instance.SetString(txtItemDesc, itemDescGlobalKey[iid]);
        // Icon index 0 belongs to item id 2, so id 3 uses icons[1]. An id missing from either map
        // makes the lookups above throw KeyNotFoundException.
        txtItemIcon.sprite = icons [iid - 2];
    }
}
