using UnityEngine;

namespace Dorteria.UnityEngine.UI.Ext
{
	/// <summary>Owner of a recycling scroll list: fills a reused row object with the data at index.</summary>
	public interface IEventDynamicScrollRect
	{
		GameObject GetReplaceObject(GameObject replaceObj, int index);
	}
}
