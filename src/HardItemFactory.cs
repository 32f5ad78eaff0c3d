/*
 * Creates a new instance of the prefab mapped to an item id and returns its HardItemController, or
 * null if the prefab has none.
 */
using UnityEngine;

public class HardItemFactory : Singleton<HardItemFactory> {
	[SerializeField]
	private IntGameObjectDictionary	itemPrefabs	= null;

	public HardItemController	GetItem( int iid )
	{
		GameObject	prefab	= itemPrefabs[iid];
		GameObject	go		= Instantiate( prefab );
		HardItemController	item	= go.GetComponent<HardItemController>();
		return item;
	}

}
